// Plain stand-in for the game's BoatLocalItems (Assembly-CSharp), the crates' part: a boat or house
// that unloads (or sinks) takes the items whose saved parent is its own scene index into its cache.
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class BoatLocalItems : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CacheCurrentItems()
    {
        CacheOwnItems();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CacheItemsOnSinking()
    {
        CacheOwnItems();
    }

    // Each item of this owner goes into the cache as saved data and leaves the scene.
    private void CacheOwnItems()
    {
        int owner = GetComponent<SaveableObject>().sceneIndex;
        foreach (SaveablePrefab prefab in SaveLoadManager.instance.GetCurrentPrefabs().ToArray())
        {
            if (prefab == null || prefab.GetParentObject() != owner)
            {
                continue;
            }
            SavePrefabData data = prefab.PrepareSaveData();
            data.itemParentObject = owner;
            cachedItems.Add(data);
            prefab.Unregister();
            Object.Destroy(prefab.gameObject);
        }
        itemsLoaded = false;
    }
}
