// Stands in for the game's GPButtonInventorySlot (Assembly-CSharp). A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;

public partial class GPButtonInventorySlot : GoPointerButton
{
    public PickupableItem currentItem;

    // The slot takes any item it is offered.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool OnItemClick(PickupableItem heldItem)
    {
        currentItem = heldItem;
        return true;
    }
}
