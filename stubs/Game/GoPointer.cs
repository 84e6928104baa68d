// Stands in for the game's GoPointer (Assembly-CSharp). A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class GoPointer : MonoBehaviour
{
    // The player's hand pointer goes by several names in the mod; they are one value here.
    public enum PointerType { HAND = 0, Mouse = 0, Move = 0, Interact = 0, Other = 1 }

    public PointerType type;

    private PickupableItem heldItem;
    private GoPointerButton clickedButton;
    private GoPointerButton pointedAtButton;

    public PickupableItem GetHeldItem()
    {
        return heldItem;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PickUpItem(PickupableItem item)
    {
        heldItem = item;
        item.held = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropItem()
    {
        if (heldItem == null) return;
        heldItem.held = null;
        heldItem = null;
    }

    // Clicks: a press on the pointed button clicks it; on release the click ends, and a release
    // that points at nothing while holding an item drops the item. While a cursor menu is open
    // the pointer does nothing, so a release there is missed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdate()
    {
        if (GameState.inCursorMenu) return;

        if (GameInput.GetKeyDown(InputName.A) && pointedAtButton != null)
        {
            clickedButton = pointedAtButton;
            clickedButton.OnActivate(this);
        }

        if (GameInput.GetKeyUp(InputName.A))
        {
            if (heldItem != null && pointedAtButton == null)
            {
                DropItem();
            }
            if (clickedButton != null)
            {
                clickedButton.OnUnactivate();
                clickedButton.OnUnactivate(this);
                clickedButton.Unclick();
                clickedButton = null;
            }
        }
    }
}
