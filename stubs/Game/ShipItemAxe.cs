// Plain stand-in for the game's ShipItemAxe (Assembly-CSharp): a hatchet that chops items into firewood.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ShipItemAxe : ShipItem
{
	// Chops the item into firewood logs. The logs come out 3 m below the item, under the deck it
	// stands on (the fault the piece placement fix mends).
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ChopItem(ShipItem item)
	{
		if (item == null) return;
		item.SpawnPieces(item.transform.position - Vector3.up * 3f, true);
	}
}
