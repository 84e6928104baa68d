// Stands in for the game's Refs (Assembly-CSharp), the boats' part. A plain stand-in written from the mod's calls.
using UnityEngine;

public static partial class Refs
{
	public static Transform shiftingWorld;
}
