// Plain stand-in for the game's PickupableItem (Assembly-CSharp): an item a pointer can hold.
public partial class PickupableItem : GoPointerButton
{
	public GoPointer held;
}
