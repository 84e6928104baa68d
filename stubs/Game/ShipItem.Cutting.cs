// Plain stand-in for the game's ShipItem (Assembly-CSharp): the members the cutting fixes use.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ShipItem : PickupableItem
{

	// Stand-in only: the box sizes of the pieces a cut or a chop turns this item into.
	public Vector3[] pieceSizes = new Vector3[0];
	// Stand-in only: set when the item went while its body still touched the boat (the thud).
	public bool shookBoat;

	// Makes the pieces at one spot, each with a box collider, registered to save; firewood
	// pieces also burn in a stove.
	public void SpawnPieces(Vector3 at, bool firewood)
	{
		foreach (Vector3 size in pieceSizes)
		{
			var piece = new GameObject(name + " piece");
			piece.transform.position = at;
			piece.AddComponent<BoxCollider>().size = size;
			if (firewood) piece.AddComponent<ShipItemStoveFuel>();
			piece.AddComponent<SaveablePrefab>().RegisterToSave();
		}
	}

	// Removes the item and its body. A body still active as the item goes knocks the boat.
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void DestroyItem()
	{
		if (itemRigidbodyC != null && itemRigidbodyC.gameObject.activeSelf) shookBoat = true;
		if (itemRigidbodyC != null) Object.Destroy(itemRigidbodyC.gameObject);
		Object.Destroy(gameObject);
	}
}
