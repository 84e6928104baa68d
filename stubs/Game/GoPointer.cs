// Plain stand-in for the game's GoPointer (Assembly-CSharp): only the members the mod calls, with simple working bodies.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class GoPointer : MonoBehaviour
{
    // The hand pointer goes by four names in the mod; Other is a pointer that is not the hand.
    public enum PointerType { HAND = 0, Mouse = 0, Move = 0, Interact = 0, Other = 1 }

    public PointerType type;
    public GoPointerTargeter targeter;
    private PickupableItem heldItem;
    private GoPointerButton clickedButton;
    private GoPointerButton pointedAtButton;
    private GoPointerButton stickyClickedButton;

    public PickupableItem GetHeldItem() { return heldItem; }

    public GoPointerTargeter GetTargeter() { return targeter; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PickUpItem(PickupableItem item)
    {
        heldItem = item;
        item.held = this;
        bigItemLocalPos = BigHoldPos;
        decolLocalPos = BigHoldPos;
        bigItemLocalRot = Quaternion.identity;
    }

    // Refuses an obstructed item unless its checker allows it; OnDrop runs while the item is still held.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropItem()
    {
        if (heldItem == null) return;
        ShipItem item = heldItem as ShipItem;
        if (item != null && item.colChecker != null && item.colChecker.obstructed && !item.colChecker.allowObstructedDropping)
        {
            return;
        }
        if (item != null)
        {
            item.OnDrop();
        }
        heldItem.held = null;
        heldItem = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FixedUpdate()
    {
        DoRaycast();
    }

    // The wheel turns the held item; a wall fitting's preview shows at its attach point, and any
    // other held item is placed in the hand, menu or not. Clicks: a press on the pointed button
    // clicks it; on release the click ends, and a release (or a throw) that points at nothing while
    // holding an item drops the item. While a cursor menu is open the pointer takes no clicks, so a
    // release there is missed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdate()
    {
        if (heldItem != null)
        {
            heldItem.heldRotationOffset += GameInput.GetScrollAxis() * 10f;
            ShipItem fitting = heldItem as ShipItem;
            if (fitting != null && fitting.wallAttachment && fitting.inRangeOfWall && targeter != null && targeter.targeter != null)
            {
                targeter.targeter.transform.SetPositionAndRotation(fitting.GetAttachPos(), fitting.GetAttachRot());
            }
            else
            {
                PlaceHeldItem();
            }
        }

        if (GameState.inCursorMenu) return;

        if (GameInput.GetKeyDown(InputName.A) && pointedAtButton != null)
        {
            clickedButton = pointedAtButton;
            clickedButton.OnActivate(this);
        }

        if ((GameInput.GetKeyUp(InputName.A) || GameInput.GetKeyUp(InputName.Throw)) && heldItem != null && pointedAtButton == null)
        {
            DropItem();
        }
        if (GameInput.GetKeyUp(InputName.A) && clickedButton != null)
        {
            clickedButton.OnUnactivate();
            clickedButton.OnUnactivate(this);
            clickedButton.Unclick();
            clickedButton = null;
        }
    }
}
