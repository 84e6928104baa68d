// Plain stand-in for the game's ShipItem (Assembly-CSharp): an item of the ship.
using UnityEngine;

public partial class ShipItem : PickupableItem
{
}
