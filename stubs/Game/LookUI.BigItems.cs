// Plain stand-in for the game's LookUI (Assembly-CSharp): the 3D text shown for a looked-at
// button or a held item, put at the thing's pivot.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class LookUI : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowLookText(GoPointerButton button)
    {
        transform.position = button.transform.position;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowHoldText(PickupableItem item)
    {
        transform.position = item.transform.position;
    }
}
