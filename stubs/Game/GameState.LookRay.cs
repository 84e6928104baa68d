// Stands in for the game's GameState (Assembly-CSharp), the look ray part. A plain stand-in written from the mod's calls.
using UnityEngine;

public static partial class GameState
{
    public static bool sleeping;
    public static bool inBed;

    // The hull of the boat the player is on, or null.
    public static Transform currentBoat;
}
