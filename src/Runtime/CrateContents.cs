/*
 * Works on crate contents in two places. RepairSave indexes the saved records by instanceId, then
 * handles each record with a positive crateId: it clears that id when no record has it, or copies
 * the crate's parent and position onto the item. At runtime, MatchCrateParents gives every crate's
 * contents the crate's parent. FollowCrate moves only the contents still recorded under a crate's
 * previous parent. ParentOfFilledCrate returns zero for an empty or unsaved crate, and FollowCrate
 * treats zero as nothing to follow.
 */
using System.Collections.Generic;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    // Keeps items that a save records inside a crate together with that crate. On load, a stored
    // item takes its crate's parent and position, and a reference to a crate missing from the save
    // is dropped. At runtime, the contents follow the parent of the crate they are in.
    internal static class CrateContents
    {
        // Parents below this are special states that are left alone.
        private const int LooseParent = -1;

        public static void RepairSave(List<SavePrefabData> savedItems)
        {
            if (savedItems == null || !FixGuard.IsOn(ModConfig.FixItemsFallingOutOfCrates))
            {
                return;
            }

            Dictionary<int, SavePrefabData> byInstanceId = IndexByInstanceId(savedItems);
            int restored = 0;
            int released = 0;
            foreach (SavePrefabData item in savedItems)
            {
                if (item == null || item.crateId <= 0)
                {
                    continue;
                }

                SavePrefabData crate;
                // Crate ids are matched against instanceId. A missing crate is reported through
                // SaveRepair and the item's id is set to zero, which later checks skip.
                if (!byInstanceId.TryGetValue(item.crateId, out crate))
                {
                    SaveRepair.ReportTakenOutOfCrate(item);
                    item.crateId = 0;
                    released++;
                }
                else if (item.itemParentObject != crate.itemParentObject)
                {
                    // Counted as restored only when the parent differs. The position is copied
                    // too, so the item lands at the crate's saved position.
                    JoinCrate(item, crate);
                    restored++;
                }
            }

            // Logged only when something changed, so a save with nothing to repair adds no line.
            if (restored > 0 || released > 0)
            {
                Plugin.Log.LogInfo("Put " + restored + " stored item(s) back with their crate and took " + released
                    + " out of crates missing from the save.");
            }
        }

        // Gives a saved item its crate's parent and position.
        public static void JoinCrate(SavePrefabData item, SavePrefabData crate)
        {
            if (!FixGuard.IsOn(ModConfig.FixItemsFallingOutOfCrates))
            {
                return;
            }
            item.itemParentObject = crate.itemParentObject;
            item.position = crate.position;
        }

        // Gives the contents of every crate that is not in a special state the crate's parent.
        public static void MatchCrateParents()
        {
            if (!FixGuard.IsOn(ModConfig.FixItemsFallingOutOfCrates) || SaveLoadManager.instance == null)
            {
                return;
            }

            foreach (SaveablePrefab prefab in SaveLoadManager.instance.GetCurrentPrefabs())
            {
                if (prefab == null || prefab.GetParentObject() < LooseParent)
                {
                    continue;
                }
                CrateInventory crate = prefab.GetComponent<CrateInventory>();
                if (crate != null)
                {
                    // Contents in a special state are kept there by GiveParent.
                    GiveParent(crate.containedItems, prefab.GetParentObject());
                }
            }
        }

        // Moves the contents still recorded under the crate's previous parent to its current one.
        // Nothing changes when the previous parent was not above zero, or when the crate's parent
        // is unchanged or in a special state.
        public static void FollowCrate(ShipItem crate, int previousParent)
        {
            if (previousParent <= 0 || !FixGuard.IsOn(ModConfig.FixItemsFallingOutOfCrates))
            {
                return;
            }
            CrateInventory inventory = crate.GetComponent<CrateInventory>();
            SaveablePrefab prefab = crate.GetComponent<SaveablePrefab>();
            if (inventory == null || prefab == null)
            {
                return;
            }

            int parent = prefab.GetParentObject();
            // With an unchanged parent there is nothing to move. If a crate goes from parent 3 to
            // parent 5, items recorded under 3 move to 5, and items under any other parent stay
            // put.
            if (parent == previousParent || parent < LooseParent)
            {
                return;
            }
            foreach (ShipItem item in inventory.containedItems)
            {
                if (item == null)
                {
                    continue;
                }
                SaveablePrefab stored = item.GetComponent<SaveablePrefab>();
                if (stored != null && stored.GetParentObject() == previousParent)
                {
                    stored.SetParentObject(parent);
                }
            }
        }

        public static int ParentOfFilledCrate(ShipItem crate)
        {
            CrateInventory inventory = crate.GetComponent<CrateInventory>();
            if (inventory == null || inventory.containedItems.Count == 0)
            {
                return 0;
            }
            SaveablePrefab prefab = crate.GetComponent<SaveablePrefab>();
            // Zero, from an empty crate or a missing SaveablePrefab, is ignored by FollowCrate,
            // which needs a previous parent above zero.
            return prefab == null ? 0 : prefab.GetParentObject();
        }

        private static void GiveParent(List<ShipItem> storedItems, int parent)
        {
            foreach (ShipItem item in storedItems)
            {
                if (item == null)
                {
                    continue;
                }
                SaveablePrefab prefab = item.GetComponent<SaveablePrefab>();
                // Items at LooseParent itself are reassigned; only parents of -2 and below stay as
                // they are.
                if (prefab != null && prefab.GetParentObject() >= LooseParent)
                {
                    prefab.SetParentObject(parent);
                }
            }
        }

        private static Dictionary<int, SavePrefabData> IndexByInstanceId(List<SavePrefabData> savedItems)
        {
            Dictionary<int, SavePrefabData> byInstanceId = new Dictionary<int, SavePrefabData>();
            foreach (SavePrefabData item in savedItems)
            {
                // The first record with a given instanceId wins and later duplicates are not
                // indexed, so a crate id always maps to the earliest record.
                if (item != null && !byInstanceId.ContainsKey(item.instanceId))
                {
                    byInstanceId.Add(item.instanceId, item);
                }
            }
            return byInstanceId;
        }
    }
}
