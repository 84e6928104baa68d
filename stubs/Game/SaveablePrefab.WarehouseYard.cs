// Stands in for the game's SaveablePrefab (Assembly-CSharp), the warehouse yard's part. A plain stand-in written from the mod's calls.
using UnityEngine;

public partial class SaveablePrefab : MonoBehaviour
{
	public int prefabIndex;
}
