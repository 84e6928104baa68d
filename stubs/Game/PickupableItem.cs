// Plain stand-in for the game's PickupableItem (Assembly-CSharp): only the members the mod calls, with simple working bodies.
public partial class PickupableItem : GoPointerButton
{
    public GoPointer held;
}
