// Stands in for the game's BilgePump (Assembly-CSharp). A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class BilgePump : MonoBehaviour
{
	public bool stickyClicked;
	public float pull = 1f;
	public float handleAngle;

	public bool IsStickyClicked()
	{
		return stickyClicked;
	}

	// The handle moves by the pull per second, so a paused frame (deltaTime 0) throws it to infinity.
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void Update()
	{
		if (stickyClicked)
		{
			handleAngle += pull / Time.deltaTime;
		}
	}
}
