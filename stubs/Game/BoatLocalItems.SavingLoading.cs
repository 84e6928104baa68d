// Plain stand-in for the game's BoatLocalItems (Assembly-CSharp): the items of a boat or house,
// kept as saved data until they are spawned.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class BoatLocalItems : MonoBehaviour
{
    private List<SavePrefabData> cachedItems = new List<SavePrefabData>();
    private bool itemsLoaded;

    public bool ItemsLoaded => itemsLoaded;

    public void AddCachedItemFromSaveData(SavePrefabData data)
    {
        cachedItems.Add(data);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnCachedItems()
    {
        foreach (SavePrefabData data in cachedItems)
        {
            GameObject item = Object.Instantiate(PrefabsDirectory.instance.directory[data.prefabIndex], data.position, Quaternion.identity);
            item.GetComponent<SaveablePrefab>().Load(data);
        }
        cachedItems.Clear();
        itemsLoaded = true;
    }
}
