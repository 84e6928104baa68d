// Stands in for the game's ShipItem (Assembly-CSharp), the look ray part. A plain stand-in written from the mod's calls.
using UnityEngine;

public partial class ShipItem : PickupableItem
{
    public bool nailed;
    public bool unclickable;

    // The boat the item is on and that boat's walk collider copy.
    public Transform currentActualBoat;
    public Transform currentWalkCol;

    // Whether the held item may be used on the button looked at.
    public virtual bool AllowOnItemClick(GoPointerButton lookedAtButton)
    {
        return false;
    }
}
