// Stands in for the game's SaveLoadManager (Assembly-CSharp), the boats' part. A plain stand-in written from the mod's calls.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class SaveLoadManager : MonoBehaviour
{
	public static SaveLoadManager instance;

	// The scene's saveable objects, indexed by sceneIndex.
	public SaveableObject[] currentObjects = new SaveableObject[0];
	// The save that LoadGame loads.
	public SaveContainer loadedSave;

	public SaveableObject[] GetCurrentObjects()
	{
		return currentObjects;
	}

	// Loads every saved object, then the save's mod data.
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void LoadGame()
	{
		foreach (SaveObjectData data in loadedSave.savedObjects)
		{
			currentObjects[data.sceneIndex].Load(data);
		}
		GameState.modData = loadedSave.modData != null ? new Dictionary<string, string>(loadedSave.modData) : null;
	}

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
