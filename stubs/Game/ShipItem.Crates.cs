// Plain stand-in for the game's ShipItem (Assembly-CSharp), the crates' part: an item leaving a house
// or a boat takes a new saved parent. A crate's stored items keep theirs (the fault
// FixItemsFallingOutOfCrates mends).
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ShipItem : PickupableItem
{
    // Out of the house: the item belongs to the boat it is on, or to none.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ExitHouse(Collider house)
    {
        SaveableObject boat = currentActualBoat != null ? currentActualBoat.GetComponent<SaveableObject>() : null;
        GetComponent<SaveablePrefab>().SetParentObject(boat != null ? boat.sceneIndex : -1);
    }

    // Off the boat: the item belongs to none.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ExitBoat()
    {
        currentActualBoat = null;
        GetComponent<SaveablePrefab>().SetParentObject(-1);
    }
}
