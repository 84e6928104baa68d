// Stands in for the game's SaveableObject (Assembly-CSharp), the boats' part. A plain stand-in written from the mod's calls.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class SaveableObject : MonoBehaviour
{
	public int sceneIndex;

	// Puts the object back into the shifting world where it was saved. A mooring line saved as tied is not
	// tied again: it stays loose there.
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Load(SaveObjectData data)
	{
		transform.parent = Refs.shiftingWorld;
		transform.position = data.position;
	}
}
