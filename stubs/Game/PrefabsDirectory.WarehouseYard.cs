// Stands in for the game's PrefabsDirectory (Assembly-CSharp), the warehouse yard's part. A plain stand-in written from the mod's calls.
using System;
using UnityEngine;

public partial class PrefabsDirectory : MonoBehaviour
{
	// The prefab index of each good, in good order.
	public static int[] goodPrefabs = new int[0];

	// The good's index for an item's prefab, or -1 when the item is no good.
	public static int ItemToGoodIndex(int prefabIndex)
	{
		return Array.IndexOf(goodPrefabs, prefabIndex);
	}
}
