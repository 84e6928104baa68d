// Stands in for the game's SaveObjectData (Assembly-CSharp), the boats' part. A plain stand-in written from the mod's calls.
using UnityEngine;

public partial class SaveObjectData
{
	public int sceneIndex;
	public Vector3 position;
	// For a mooring line: whether it was tied, and its length.
	public bool extraSetting;
	public float extraValue;
}
