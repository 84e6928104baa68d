// Stands in for the game's IslandMarket (Assembly-CSharp), the warehouse yard's part. A plain stand-in written from the mod's calls.
using UnityEngine;

public partial class IslandMarket : MonoBehaviour
{
	// How many of each good the player has in the warehouse yard.
	public int[] currentPlayerGoods;

	public IslandMarketWarehouseArea GetWarehouseArea()
	{
		return GetComponentInChildren<IslandMarketWarehouseArea>();
	}
}
