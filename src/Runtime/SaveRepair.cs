/*
 * Repairs a loaded save container before the game builds anything from it, then finishes the
 * leftover work once play starts. RepairSave resets the shared report and held-item list, then
 * edits the save's lists in place. It drops saved objects with no scene object, removes duplicate
 * items, takes goods off missions beyond the saved mission count, and holds back or removes items
 * that cannot be created. FinishLoad waits until loading is over, loads or removes the held items
 * and shows the report. RepairCache and OnLoadFailed add to the same report during later load
 * steps, so their entries land in a report only after RepairSave has run; a boat's cached items
 * spawned once loading is over get a report of their own, which FinishCache shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    internal static class SaveRepair
    {
        /// <summary>
        /// Written into itemMissionIndex to detach a good from its mission.
        /// </summary>
        private const int NoMission = -1;
        /// <summary>
        /// Counted in real time, so the wait after play starts does not depend on the game's time
        /// scale.
        /// </summary>
        private const float LateItemSeconds = 1f;
        /// <summary>
        /// Reads BoatLocalItems' private itemsLoaded flag. LoadLate uses it to decide whether a
        /// boat still takes cached items or the item must be spawned directly.
        /// </summary>
        private static readonly AccessTools.FieldRef<BoatLocalItems, bool> ItemsLoaded = AccessTools.FieldRefAccess<
            BoatLocalItems,
            bool
        >("itemsLoaded");
        /// <summary>
        /// Stays null until the first RepairSave; before that, AddToReport and
        /// ReportRepairedMarkets do nothing.
        /// </summary>
        private static SaveRepairReport loadReport;
        /// <summary>
        /// The report of a cache spawn after loading, from RepairCache to FinishCache; null otherwise.
        /// </summary>
        private static SaveRepairReport cacheReport;
        /// <summary>
        /// Items whose boat exists but whose prefab is missing. They are already taken out of the
        /// save and are retried once by FinishLoad.
        /// </summary>
        private static List<SavePrefabData> heldItems = new List<SavePrefabData>();

        /// <summary>
        /// Returns an empty report when the fix is off. Duplicates are removed before the other
        /// item checks, so a repeated entry is counted only as a duplicate and not again as an
        /// item.
        /// </summary>
        public static SaveRepairReport RepairSave(SaveContainer save)
        {
            // These are replaced on every load, so entries and held items from an earlier load never
            // carry over.
            loadReport = new SaveRepairReport();
            cacheReport = null;
            heldItems = new List<SavePrefabData>();
            if (!FixGuard.IsOn(ModConfig.FixFailedLoads))
            {
                return loadReport;
            }

            ModOrigins.Update();
            if (save.savedObjects != null)
            {
                RemoveMissingObjects(save.savedObjects);
            }

            if (save.savedPrefabs != null)
            {
                RemoveDuplicates(save.savedPrefabs);
                // A missing mission array counts as zero missions, so then every good with a
                // mission index of 0 or more is detached. With 3 missions, indexes 3 and up are
                // detached and -1 is left alone.
                TakeOffMissingMissions(save.savedPrefabs, save.savedMissions != null ? save.savedMissions.Length : 0);
                HoldOrRemoveUncreatableItems(save.savedPrefabs);
            }

            return loadReport;
        }

        /// <summary>
        /// Runs as a coroutine. It waits while the game is loading, not yet playing or just
        /// started, then waits one more real second. If loading the held items throws, FixGuard
        /// stops the save fix, but the notice is still shown.
        /// </summary>
        public static IEnumerator FinishLoad(SaveRepairReport report)
        {
            while (GameState.currentlyLoading || !GameState.playing || GameState.justStarted)
            {
                yield return null;
            }

            yield return new WaitForSecondsRealtime(LateItemSeconds);

            try
            {
                // Runs before the notice so that items removed here are included, provided the
                // report passed in is the one RepairSave returned.
                LoadOrRemoveHeldItems();
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixFailedLoads, e);
            }

            yield return SaveRepairNotice.Show(report);
        }

        /// <summary>
        /// Strips a boat's cached item list of entries that cannot be created or that match a
        /// prefab already in the game, so no second copy is spawned.
        /// </summary>
        public static void RepairCache(BoatLocalItems owner, List<SavePrefabData> cachedItems)
        {
            if (cachedItems == null || !FixGuard.IsOn(ModConfig.FixFailedLoads))
            {
                return;
            }

            cacheReport = GameState.currentlyLoading ? null : new SaveRepairReport();
            // Identities of every loaded prefab. Instance id 0 is skipped here and in the check
            // below, so items without an id are never treated as already loaded.
            var loaded = new HashSet<long>(
                SaveLoadManager.instance.GetCurrentPrefabs()
                    .Where(saveable => saveable != null && saveable.instanceId != 0)
                    .Select(saveable => Identity(saveable.instanceId, saveable.prefabIndex))
            );
            // Runs first and also removes null entries, so the next filter can read
            // item.instanceId without a null check.
            var uncreatable = Extract(cachedItems, item => item == null || !HasPrefab(item));
            var alreadyLoaded = Extract(cachedItems, item => item.instanceId != 0 && loaded.Contains(Identity(item)));
            if (uncreatable.Count == 0 && alreadyLoaded.Count == 0)
            {
                return;
            }

            // Uncreatable entries count as removed items and already-loaded ones as duplicates.
            AddToReport(uncreatable, alreadyLoaded.Count, false);
            Plugin.Log.LogWarning(
                string.Format(
                    "{0}: skipped {1} cached item(s) missing from the game ({2}) and {3} already loaded ({4}).",
                    owner.name,
                    uncreatable.Count,
                    DescribePrefabs(uncreatable),
                    alreadyLoaded.Count,
                    DescribePrefabs(alreadyLoaded)
                )
            );
        }

        /// <summary>
        /// Shows what RepairCache and failed loads removed while the owner spawned its cached items
        /// after the save had loaded.
        /// </summary>
        public static void FinishCache(BoatLocalItems owner)
        {
            var report = cacheReport;
            cacheReport = null;
            if (report != null && !report.IsEmpty)
            {
                owner.StartCoroutine(SaveRepairNotice.ShowLate(report, owner.GetComponentInParent<SaveableObject>()));
            }
        }

        /// <summary>
        /// If the game already lists the prefab as current, it is left in place and only logged.
        /// Otherwise its object is destroyed and its saved data is reported as a removed item.
        /// </summary>
        public static void OnLoadFailed(SaveablePrefab saveable, SavePrefabData data, Exception error)
        {
            if (SaveLoadManager.instance.GetCurrentPrefabs().Contains(saveable))
            {
                Plugin.Log.LogError(
                    "Could not finish loading " + saveable.name + "; it stays in the game: " + error
                );
                return;
            }

            UnityEngine.Object.Destroy(saveable.gameObject);
            AddToReport(new[] { data }, 0, true);
            Plugin.Log.LogError("Could not load " + saveable.name + "; removed it: " + error);
        }

        /// <summary>
        /// An entry dangles when it is null or its scene index is out of range or points at a null
        /// object. Only entries with customization data count as boats in the report. Null entries
        /// are counted in the log total but left out of the index list.
        /// </summary>
        private static void RemoveMissingObjects(List<SaveObjectData> savedObjects)
        {
            var dangling = Extract(savedObjects, saved => saved == null || !HasObject(saved.sceneIndex));
            if (dangling.Count == 0)
            {
                return;
            }

            var boats = dangling.Where(saved => saved != null && saved.customization != null).ToList();
            foreach (var saved in dangling.Where(saved => saved != null))
            {
                var origin = ModOrigins.Object(saved.sceneIndex);
                if (saved.customization != null)
                    loadReport.AddBoat(new RemovedBoat(saved.sceneIndex, saved.position, saved.owned, origin));
                else
                    loadReport.AddObject(new RemovedObject(saved.sceneIndex, saved.position, origin));
            }
            Plugin.Log.LogWarning(
                "Removed "
                    + dangling.Count
                    + " saved object(s) missing from the game, "
                    + boats.Count
                    + " of them boats: scene index "
                    + string.Join(", ", dangling.Where(saved => saved != null).Select(saved => saved.sceneIndex.ToString()).ToArray())
                    + "."
            );
        }

        private static void HoldOrRemoveUncreatableItems(List<SavePrefabData> savedItems)
        {
            // Null entries also land here. The next line moves items with a valid place, meaning
            // their prefab is the missing part, into the held list, so only the rest are counted
            // as removed.
            var uncreatable = Extract(savedItems, item => item == null || !CanCreate(item));
            heldItems = Extract(uncreatable, item => item != null && HasPlace(item));
            if (uncreatable.Count == 0)
            {
                return;
            }

            AddToReport(uncreatable, 0, false);
            Plugin.Log.LogWarning(
                string.Format(
                    "Removed {0} saved item(s) whose boat is missing from the game: {1}.",
                    uncreatable.Count,
                    DescribePrefabs(uncreatable)
                )
            );
        }

        /// <summary>
        /// Takes the held list and clears the field first, so a second call retries nothing. Items
        /// that still cannot be created after the wait are removed and counted. The rest are
        /// loaded.
        /// </summary>
        private static void LoadOrRemoveHeldItems()
        {
            var held = heldItems;
            heldItems = new List<SavePrefabData>();
            var uncreatable = Extract(held, item => !CanCreate(item));
            foreach (var item in held)
            {
                LoadLate(item);
            }

            if (held.Count > 0)
            {
                Plugin.Log.LogInfo(
                    "Loaded "
                        + held.Count
                        + " saved item(s) whose item appeared after the save loaded: "
                        + DescribePrefabs(held)
                        + "."
                );
            }

            if (uncreatable.Count == 0)
            {
                return;
            }

            AddToReport(uncreatable, 0, false);
            Plugin.Log.LogWarning(
                "Removed "
                    + uncreatable.Count
                    + " saved item(s) whose item is missing from the game: "
                    + DescribePrefabs(uncreatable)
                    + "."
            );
        }

        /// <summary>
        /// A parent index above 0 names a boat. If that boat's local items have not loaded yet, the
        /// item joins its cache, which RepairCache checks later. Otherwise the item is spawned at
        /// the origin with no rotation and given its saved data through SaveablePrefab.Load.
        /// </summary>
        private static void LoadLate(SavePrefabData item)
        {
            if (item.itemParentObject > 0)
            {
                var localItems = SaveLoadManager.instance.GetObject(item.itemParentObject).localItems;
                if (!ItemsLoaded(localItems))
                {
                    localItems.AddCachedItemFromSaveData(item);
                    return;
                }
            }

            var itemToLoad = UnityEngine.Object.Instantiate(
                PrefabsDirectory.instance.directory[item.prefabIndex],
                Vector3.zero,
                Quaternion.identity
            );
            itemToLoad.GetComponent<SaveablePrefab>().Load(item);
        }

        /// <summary>
        /// Keeps the first entry for each (instanceId, prefabIndex) pair, because HashSet.Add
        /// returns false on a repeat. Entries (5, 12), (5, 12), (5, 13) lose only the second.
        /// Instance id 0 is never treated as a duplicate; null entries are left for
        /// HoldOrRemoveUncreatableItems, which removes them.
        /// </summary>
        private static void RemoveDuplicates(List<SavePrefabData> savedItems)
        {
            var seen = new HashSet<long>();
            var duplicates = Extract(savedItems, item => item != null && item.instanceId != 0 && !seen.Add(Identity(item)));
            if (duplicates.Count == 0)
            {
                return;
            }

            AddToReport(Enumerable.Empty<SavePrefabData>(), duplicates.Count, false);
            Plugin.Log.LogWarning(
                string.Format(
                    "Removed {0} duplicated saved item(s): {1}.",
                    duplicates.Count,
                    DescribePrefabs(duplicates)
                )
            );
        }

        /// <summary>
        /// Detached goods are logged but not counted in the report.
        /// </summary>
        private static void TakeOffMissingMissions(List<SavePrefabData> savedItems, int missionCount)
        {
            var orphans = savedItems.Where(item => item != null && item.itemMissionIndex >= missionCount).ToList();
            if (orphans.Count == 0)
            {
                return;
            }

            foreach (var item in orphans)
            {
                item.itemMissionIndex = NoMission;
            }

            Plugin.Log.LogWarning(
                string.Format(
                    "Took {0} saved good(s) off missions missing from the save: {1}.",
                    orphans.Count,
                    DescribePrefabs(orphans)
                )
            );
        }

        private static bool CanCreate(SavePrefabData item)
        {
            return HasPrefab(item.prefabIndex) && HasPlace(item);
        }

        /// <summary>
        /// A parent index of 0 or below means the item needs no boat.
        /// </summary>
        private static bool HasPlace(SavePrefabData item)
        {
            return item.itemParentObject <= 0 || HasLocalItems(item.itemParentObject);
        }

        private static bool HasPrefab(SavePrefabData item)
        {
            return HasPrefab(item.prefabIndex);
        }

        private static bool HasPrefab(int prefabIndex)
        {
            var directory = PrefabsDirectory.instance.directory;
            // Requires the index to be in range and the directory slot to be non-null.
            return prefabIndex >= 0 && prefabIndex < directory.Length && directory[prefabIndex] != null;
        }

        private static bool HasObject(int sceneIndex)
        {
            var objects = SaveLoadManager.instance.GetCurrentObjects();
            return sceneIndex >= 0 && sceneIndex < objects.Length && objects[sceneIndex] != null;
        }

        private static bool HasLocalItems(int sceneIndex)
        {
            return HasObject(sceneIndex) && SaveLoadManager.instance.GetObject(sceneIndex).localItems != null;
        }

        /// <summary>
        /// Splits entries by the predicate and keeps both parts in their original order. The
        /// caller's list is rewritten to the kept entries only when something matched. The matched
        /// entries are returned.
        /// </summary>
        private static List<T> Extract<T>(List<T> entries, Func<T, bool> match)
        {
            var matched = new List<T>();
            var kept = new List<T>(entries.Count);
            foreach (var entry in entries)
            {
                (match(entry) ? matched : kept).Add(entry);
            }

            if (matched.Count > 0)
            {
                entries.Clear();
                entries.AddRange(kept);
            }

            return matched;
        }

        /// <summary>
        /// Ignored until RepairSave has created a report.
        /// </summary>
        public static void ReportRepairedMarkets(int count)
        {
            if (loadReport != null)
            {
                loadReport.Markets += count;
            }
        }

        /// <summary>
        /// Ignored until RepairSave has created a report. Called before the item's crate id is
        /// cleared, so the entry still names its crate.
        /// </summary>
        public static void ReportTakenOutOfCrate(SavePrefabData item)
        {
            if (loadReport != null)
            {
                loadReport.TakenOut.Add(Saved(item, false));
            }
        }

        private static void AddToReport(IEnumerable<SavePrefabData> items, int duplicates, bool loadFailed)
        {
            var report = cacheReport ?? loadReport;
            if (report == null)
            {
                return;
            }

            foreach (var item in items.Where(item => item != null))
            {
                report.AddItem(Saved(item, loadFailed));
            }
            report.Duplicates += duplicates;
        }

        // The report's entry for a saved item: named after its prefab while the game has it, with
        // the mod ModOrigins noted for its prefab index.
        private static SavedItem Saved(SavePrefabData item, bool loadFailed)
        {
            var prefab = HasPrefab(item.prefabIndex) ? PrefabsDirectory.instance.directory[item.prefabIndex].GetComponent<ShipItem>() : null;
            var place = item.inventorySlot > -1 ? SavedItemPlace.Inventory : item.itemParentObject > 0 ? SavedItemPlace.Object : SavedItemPlace.World;
            return new SavedItem(item.prefabIndex, prefab != null ? prefab.name : null, ModOrigins.ItemMod(item.prefabIndex), place,
                item.itemParentObject, item.position, item.crateId > 0 ? "crate " + item.crateId : null, loadFailed);
        }

        private static long Identity(SavePrefabData item)
        {
            return Identity(item.instanceId, item.prefabIndex);
        }

        private static long Identity(int instanceId, int prefabIndex)
        {
            // Puts instanceId in the upper 32 bits. Casting prefabIndex to uint stops its sign
            // from filling the upper half: instanceId 1 with prefabIndex -1 gives
            // 0x00000001FFFFFFFF rather than -1.
            return ((long)instanceId << 32) | (uint)prefabIndex;
        }

        private static string DescribePrefabs(IEnumerable<SavePrefabData> items)
        {
            // Groups entries by prefab in order of first appearance and adds a count for repeats.
            // Three entries of a prefab 7 named Crate give "Crate (prefab 7) x3".
            return string.Join(
                ", ",
                items.Where(item => item != null)
                    .GroupBy(item => item.prefabIndex)
                    .Select(group =>
                        group.Count() == 1
                            ? DescribePrefab(group.Key)
                            : string.Format("{0} x{1}", DescribePrefab(group.Key), group.Count())
                    )
                    .ToArray()
            );
        }

        private static string DescribePrefab(int prefabIndex)
        {
            // Falls back to the bare index when the prefab is missing, has no ShipItem or has an
            // empty name.
            var item = HasPrefab(prefabIndex) ? PrefabsDirectory.instance.directory[prefabIndex].GetComponent<ShipItem>() : null;
            if (item == null || string.IsNullOrEmpty(item.name))
            {
                return "prefab " + prefabIndex;
            }

            return string.Format("{0} (prefab {1})", item.name, prefabIndex);
        }
    }
}
