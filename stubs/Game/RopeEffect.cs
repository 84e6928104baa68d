// Stands in for the game's RopeEffect (Assembly-CSharp). A plain stand-in written from the mod's calls.
using UnityEngine;

public partial class RopeEffect : MonoBehaviour
{
	private float distanceCheckTimer;
}
