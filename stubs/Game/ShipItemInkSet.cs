// Stands in for the game's ShipItemInkSet, the charting kit (Assembly-CSharp). A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ShipItemInkSet : ShipItem
{
    // The kit goes on buttons that are not items; furniture is an item, so it is refused.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool AllowOnItemClick(GoPointerButton lookedAtButton)
    {
        return lookedAtButton != null && !(lookedAtButton is ShipItem);
    }
}
