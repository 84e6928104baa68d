// Stands in for the game's ShipItem (Assembly-CSharp), the look ray part. A plain stand-in written from the mod's calls.
using UnityEngine;

public partial class ShipItem : PickupableItem
{
    public bool unclickable;


    // Whether the held item may be used on the button looked at.
    public virtual bool AllowOnItemClick(GoPointerButton lookedAtButton)
    {
        return false;
    }
}
