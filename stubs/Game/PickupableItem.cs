// Stands in for the game's PickupableItem (Assembly-CSharp). A plain stand-in written from the mod's calls.
public partial class PickupableItem : GoPointerButton
{
    public GoPointer held;
}
