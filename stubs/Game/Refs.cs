// Stands in for the game's Refs (Assembly-CSharp). A plain stand-in written from the mod's calls.
using UnityEngine;

public partial class Refs
{
    public static Component charController;
    public static Component observerMirror;
    public static Transform shiftingWorld;
}
