// Plain stand-in for the game's ShipItemFishingRod (Assembly-CSharp): a fishing rod, with its
// animated model and the point its line is tied to.
using UnityEngine;

public partial class ShipItemFishingRod : ShipItem
{
    public Animator anim;
    public Transform ropeAtt;
}
