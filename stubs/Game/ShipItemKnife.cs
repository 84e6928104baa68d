// Plain stand-in for the game's ShipItemKnife (Assembly-CSharp): a knife that cuts what its holder points at.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ShipItemKnife : ShipItem
{
	// Cuts the item the holder points at into its pieces. The pieces come out in one heap 5 m to the
	// item's right, away from the item (the fault the piece placement fix mends).
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnAltActivate()
	{
		ShipItem target = held != null ? held.GetPointedAtItem() : null;
		if (target == null) return;
		target.SpawnPieces(target.transform.position + target.transform.right * 5f, false);
	}
}
