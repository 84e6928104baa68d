// Stands in for the game's PickupableItem (Assembly-CSharp): a plain stand-in, written from the mod's calls.
using UnityEngine;

public partial class PickupableItem : GoPointerButton
{
    // The pointer that holds the item, or null.
    public GoPointer held;
}
