// Plain stand-in for the game's ShipItem (Assembly-CSharp): an item of the ship.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ShipItem : PickupableItem
{
    // The game's own clean-up when the item is destroyed. It does not take the item off the save
    // list (the fault FixFailedSaves mends).
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDestroy()
    {
    }
}
