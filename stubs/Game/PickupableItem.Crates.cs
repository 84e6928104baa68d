// Plain stand-in for the game's PickupableItem (Assembly-CSharp), the crates' and hooks' part.
using UnityEngine;

public partial class PickupableItem : GoPointerButton
{
    // The pointer holding the item; null while it is not held.
    public GoPointer held;
}
