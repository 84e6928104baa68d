// Stands in for the game's MouseButtonPointer (Assembly-CSharp). A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class MouseButtonPointer : MonoBehaviour
{
    public GoPointer pointer;
    public GoPointerButton hovered;

    // A left click on the hovered menu button: with an item in hand the button is offered the item
    // and the item is dropped whatever the button answers; with an empty hand the button is clicked.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdate()
    {
        if (Input.GetMouseButtonDown(0) && hovered != null)
        {
            PickupableItem held = pointer.GetHeldItem();
            if (held != null)
            {
                hovered.OnItemClick(held);
                pointer.DropItem();
            }
            else
            {
                hovered.OnActivate(pointer);
            }
        }
    }
}
