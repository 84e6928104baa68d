// Stands in for the game's EconomyUI (Assembly-CSharp), the trade book. A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class EconomyUI : MonoBehaviour
{
	public IslandMarket currentMarket;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OpenUI(IslandMarket islandMarket)
	{
		currentMarket = islandMarket;
	}
}
