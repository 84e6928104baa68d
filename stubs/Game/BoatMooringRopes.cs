// Stands in for the game's BoatMooringRopes (Assembly-CSharp). A plain stand-in written from the mod's calls.
using UnityEngine;

public partial class BoatMooringRopes : MonoBehaviour
{
	public PickupableBoatMooringRope[] ropes;
}
