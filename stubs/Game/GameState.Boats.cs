// Stands in for the game's GameState (Assembly-CSharp), the boats' part. A plain stand-in written from the mod's calls.
using System.Collections.Generic;

public static partial class GameState
{
	public static Dictionary<string, string> modData;
}
