// Plain stand-in for the game's LookUI (Assembly-CSharp): the 3D text shown for a looked-at
// button or a held item, put at the thing's pivot.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class LookUI : MonoBehaviour
{
    public TextMesh controlsText;

    // Only an item has a controls hint to write; other buttons leave the text as it was.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowLookText(GoPointerButton button)
    {
        transform.position = button.transform.position;
        if (button is PickupableItem && controlsText != null)
        {
            controlsText.text = "hint of " + button.name;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowHoldText(PickupableItem item)
    {
        transform.position = item.transform.position;
    }
}
