// Plain stand-in for the game's SavePrefabData (Assembly-CSharp): the saved state of one item.
using UnityEngine;

public partial class SavePrefabData
{
    public int instanceId;
    public int prefabIndex;
    public int itemParentObject;
    public int itemMissionIndex = -1;
    public int crateId;
    public int inventorySlot = -1;
    public Vector3 position;
}
