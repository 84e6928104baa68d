// Plain stand-in for the game's ShipItemLampHook (Assembly-CSharp): a hook items hang on. Its object
// also carries the hook's Collider.
using UnityEngine;

public partial class ShipItemLampHook : ShipItem
{
    // True while an item hangs on the hook.
    public bool occupied;
}
