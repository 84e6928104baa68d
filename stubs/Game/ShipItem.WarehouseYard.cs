// Stands in for the game's ShipItem (Assembly-CSharp), the warehouse yard's part. A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ShipItem
{
	// The item goes into the cart with its collider off, so physics never reports it leaving a trigger.
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void InsertIntoCargoCarrier(Transform carrier)
	{
		GetComponent<Collider>().enabled = false;
		transform.parent = carrier;
	}
}
