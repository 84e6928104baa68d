// Stands in for the game's GPButtonDockMooring (Assembly-CSharp), a cleat. A plain stand-in written from the mod's calls.
using UnityEngine;

public partial class GPButtonDockMooring : MonoBehaviour
{
	public SpringJoint spring;
}
