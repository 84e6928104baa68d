// Plain stand-in for the game's SaveContainer (Assembly-CSharp): one saved game.
using System.Collections.Generic;

public partial class SaveContainer
{
    public List<SaveObjectData> savedObjects = new List<SaveObjectData>();
    public List<SavePrefabData> savedPrefabs = new List<SavePrefabData>();
    public int[] savedMissions;
    public Dictionary<string, string> modData;
}
