// Stands in for the game's SaveContainer (Assembly-CSharp), the boats' part. A plain stand-in written from the mod's calls.
using System.Collections.Generic;

public partial class SaveContainer
{
	public List<SaveObjectData> savedObjects = new List<SaveObjectData>();
	public Dictionary<string, string> modData;
}
