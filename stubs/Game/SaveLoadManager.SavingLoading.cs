// Plain stand-in for the game's SaveLoadManager (Assembly-CSharp): keeps the scene's saved objects
// and the registered items, writes them into a SaveContainer (a mooring line with its tie and length,
// a boat with its customization) and builds them back from one.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class SaveLoadManager : MonoBehaviour
{
    public static SaveLoadManager instance;

    // The saved game ("the file"): DoSaveGame writes it, LoadGame reads it.
    public SaveContainer savedGame;

    private bool busy;
    private SaveContainer loading;
    private readonly List<SaveableObject> currentObjects = new List<SaveableObject>();
    private readonly List<SaveablePrefab> currentPrefabs = new List<SaveablePrefab>();

    private void Awake()
    {
        instance = this;
    }

    public List<SaveablePrefab> GetCurrentPrefabs()
    {
        return currentPrefabs;
    }

    public SaveableObject[] GetCurrentObjects()
    {
        return currentObjects.ToArray();
    }

    public SaveableObject GetObject(int sceneIndex)
    {
        return currentObjects[sceneIndex];
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddObject(SaveableObject obj)
    {
        obj.sceneIndex = currentObjects.Count;
        currentObjects.Add(obj);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveGame()
    {
        if (busy)
        {
            return;
        }
        StartCoroutine(DoSaveGame());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private IEnumerator DoSaveGame()
    {
        busy = true;
        yield return null;
        var save = new SaveContainer();
        foreach (SaveableObject saved in currentObjects)
        {
            var data = new SaveObjectData { sceneIndex = saved.sceneIndex, position = saved.transform.position };
            PickupableBoatMooringRope line = saved.GetComponent<PickupableBoatMooringRope>();
            if (line != null)
            {
                data.extraSetting = line.IsMoored();
                data.extraValue = Mathf.Sqrt(line.currentRopeLengthSquared);
            }
            data.customization = saved.GetComponent<SaveableBoatCustomization>();
            save.savedObjects.Add(data);
        }
        foreach (SaveablePrefab prefab in currentPrefabs)
        {
            save.savedPrefabs.Add(prefab.PrepareSaveData());
        }
        SaveModData();
        save.modData = GameState.modData;
        savedGame = save;
        busy = false;
    }

    // Reads the saved game: needs first, then mod data, then the objects and items are built from
    // the container. Loading ends a little later.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadGame()
    {
        GameState.currentlyLoading = true;
        GameState.playing = false;
        SaveContainer save = savedGame;
        LoadNeeds(save);
        LoadModData();
        foreach (SaveObjectData data in save.savedObjects)
        {
            GetObject(data.sceneIndex).Load(data);
        }
        foreach (SavePrefabData data in save.savedPrefabs)
        {
            BoatLocalItems localItems = data.itemParentObject > 0 ? GetObject(data.itemParentObject).localItems : null;
            if (localItems != null && !localItems.ItemsLoaded)
            {
                localItems.AddCachedItemFromSaveData(data);
                continue;
            }
            GameObject item = Instantiate(PrefabsDirectory.instance.directory[data.prefabIndex], data.position, Quaternion.identity);
            item.GetComponent<SaveablePrefab>().Load(data);
        }
        StartCoroutine(EndLoading());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadNeeds(SaveContainer save)
    {
        loading = save;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LoadModData()
    {
        GameState.modData = loading.modData;
    }

    private IEnumerator EndLoading()
    {
        yield return new WaitForSecondsRealtime(0.5f);
        GameState.currentlyLoading = false;
        GameState.playing = true;
        GameState.justStarted = false;
    }
}
