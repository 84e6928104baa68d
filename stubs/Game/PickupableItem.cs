// Stand-in for the game's PickupableItem (host: the game, Assembly-CSharp). A plain stand-in written from the mod's calls.
using UnityEngine;

public partial class PickupableItem : GoPointerButton
{
    public GoPointer held;
    public float heldRotationOffset;
}
