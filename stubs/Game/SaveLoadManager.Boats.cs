// Stands in for the game's SaveLoadManager (Assembly-CSharp), the boats' part. A plain stand-in written from the mod's calls.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class SaveLoadManager : MonoBehaviour
{
	// Mods add their entries to GameState.modData here; the save writes modData after this returns.
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SaveModData()
	{
		if (GameState.modData == null)
		{
			GameState.modData = new Dictionary<string, string>();
		}
	}
}
