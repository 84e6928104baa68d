// Plain stand-in for the game's SaveablePrefab (Assembly-CSharp): an item that registers itself on
// the manager's save list when it is loaded.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class SaveablePrefab : MonoBehaviour
{
    public int instanceId;
    public int prefabIndex;
    private bool registered;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(SavePrefabData data)
    {
        instanceId = data.instanceId;
        prefabIndex = data.prefabIndex;
        transform.position = data.position;
        Register();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RegisterToSave()
    {
        registered = true;
    }

    public void Register()
    {
        registered = true;
        if (!SaveLoadManager.instance.GetCurrentPrefabs().Contains(this))
        {
            SaveLoadManager.instance.GetCurrentPrefabs().Add(this);
        }
    }

    // Takes the item off the save list; the registered flag stays as it was.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Unregister()
    {
        SaveLoadManager.instance.GetCurrentPrefabs().Remove(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public SavePrefabData PrepareSaveData()
    {
        return new SavePrefabData { instanceId = instanceId, prefabIndex = prefabIndex, position = transform.position,
            itemParentObject = GetParentObject(), crateId = currentCrateId };
    }
}
