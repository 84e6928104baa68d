// Plain stand-in for the game's PickupableItem (Assembly-CSharp): the hold state of an item the
// player can pick up. Big items are held in the pointer's big hold; heldRotationOffset is the turn
// in hand, in degrees about the holder's x axis.
using UnityEngine;

public partial class PickupableItem : GoPointerButton
{
    public bool big;
    public float heldRotationOffset;
    public PickupableItemCollisionChecker colChecker;
}
