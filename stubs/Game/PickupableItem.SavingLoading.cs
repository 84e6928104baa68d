// Plain stand-in for the game's PickupableItem (Assembly-CSharp): an item the player can pick up.
using UnityEngine;

public partial class PickupableItem : GoPointerButton
{
}
