// Plain stand-in for the game's ItemRigidbody (Assembly-CSharp): the body an item moves with.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ItemRigidbody : MonoBehaviour
{
	public List<Collider> subcolliders = new List<Collider>();

	// Turns off the body's own colliders. The subcolliders keep their own layer, so they still
	// touch the boat (the fault the boat shaking fix mends).
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void DisableColliders()
	{
		foreach (Collider collider in GetComponents<Collider>()) collider.enabled = false;
	}
}
