// Plain stand-in for the game's LookUI (Assembly-CSharp): only the members the mod calls, with simple working bodies.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class LookUI : MonoBehaviour
{
    public TextMesh controlsText;

    // Only an item has a controls hint to write; other buttons leave the text as it was.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowLookText(GoPointerButton button)
    {
        if (button is PickupableItem && controlsText != null)
        {
            controlsText.text = "hint of " + button.name;
        }
    }
}
