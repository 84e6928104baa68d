// Plain stand-in for the game's PickupableBoatMooringRope (Assembly-CSharp): a boat's mooring line.
using UnityEngine;

public partial class PickupableBoatMooringRope : PickupableItem
{
    public Rigidbody boatRigidbody;

    public Rigidbody GetBoatRigidbody()
    {
        return boatRigidbody;
    }
}
