// Stands in for the game's IslandMarketWarehouseArea (Assembly-CSharp), a market's warehouse yard: a trigger
// that lists the goods lying in it and counts them in the market. A plain stand-in written from the mod's calls.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class IslandMarketWarehouseArea : MonoBehaviour
{
	public float maxDistance = 10f;

	private List<Good> goodsInArea = new List<Good>();
	private IslandMarket market;

	private void Awake()
	{
		market = GetComponentInParent<IslandMarket>();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnTriggerEnter(Collider other)
	{
		Good good = other.GetComponent<Good>();
		if (good != null && !goodsInArea.Contains(good))
		{
			goodsInArea.Add(good);
			Count(good, 1);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnTriggerExit(Collider other)
	{
		Good good = other.GetComponent<Good>();
		if (good != null && goodsInArea.Remove(good))
		{
			Count(good, -1);
		}
	}

	// Drops the goods that are too far away to sell; destroyed goods and goods taken into a slot stay listed.
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ValidateList()
	{
		for (int i = goodsInArea.Count - 1; i >= 0; i--)
		{
			Good good = goodsInArea[i];
			if (good != null && !IsGoodValid(good))
			{
				goodsInArea.RemoveAt(i);
				Count(good, -1);
			}
		}
	}

	// Measures from the middle of the yard, whatever the yard's shape.
	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool IsGoodValid(Good good)
	{
		return Vector3.Distance(transform.position, good.transform.position) < maxDistance;
	}

	private void Count(Good good, int change)
	{
		int index = PrefabsDirectory.ItemToGoodIndex(good.GetComponent<SaveablePrefab>().prefabIndex);
		market.currentPlayerGoods[index] += change;
	}
}
