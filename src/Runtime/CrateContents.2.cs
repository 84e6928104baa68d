/*
 * Keeps items stored in a crate under the same parent object as the crate, both in saved records
 * and in live objects. RepairSave corrects a list of saved records in place. MatchCrateParents
 * copies each crate's parent to the items it holds. FollowCrate moves stored items along when a
 * crate's parent changes, and it expects the crate's earlier parent as ParentOfFilledCrate returns
 * it. Every step does nothing while the crate setting is off.
 */
using System.Collections.Generic;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    internal static class CrateContents
    {
        /// <summary>
        /// Parent values at or above this are rewritten to follow a crate; lower values are left
        /// alone throughout.
        /// </summary>
        private const int LooseParent = -1;

        public static void RepairSave(List<SavePrefabData> savedItems)
        {
            if (savedItems == null || !FixGuard.IsOn(ModConfig.FixItemsFallingOutOfCrates))
            {
                return;
            }

            // Duplicate instance ids keep their first record, so a later duplicate is never picked
            // as a crate.
            Dictionary<int, SavePrefabData> byId = IndexByInstanceId(savedItems);
            int restored = 0;
            int released = 0;

            foreach (SavePrefabData data in savedItems)
            {
                // Only records with a positive crateId claim a crate.
                if (data == null || data.crateId <= 0)
                {
                    continue;
                }

                SavePrefabData crate;
                if (!byId.TryGetValue(data.crateId, out crate))
                {
                    // An item whose crate is missing from the save is taken out of it by setting
                    // crateId to 0.
                    data.crateId = 0;
                    released++;
                }
                else if (data.itemParentObject != crate.itemParentObject)
                {
                    // The item takes the crate's parent and position, so it is placed with the
                    // crate rather than where it was saved.
                    data.itemParentObject = crate.itemParentObject;
                    data.position = crate.position;
                    restored++;
                }
            }

            if (restored > 0 || released > 0)
            {
                Plugin.Log.LogInfo($"Put {restored} stored item(s) back with their crate and took {released} out of crates missing from the save.");
            }
        }

        public static void MatchCrateParents()
        {
            if (!FixGuard.IsOn(ModConfig.FixItemsFallingOutOfCrates)
                || SaveLoadManager.instance == null)
            {
                return;
            }

            foreach (SaveablePrefab saveable in SaveLoadManager.instance.GetCurrentPrefabs())
            {
                // Crates whose own parent is below LooseParent do not pass it on.
                if (saveable == null || saveable.GetParentObject() < LooseParent)
                {
                    continue;
                }

                var crate = saveable.GetComponent<CrateInventory>();
                if (crate != null)
                {
                    GiveParent(crate.containedItems, saveable.GetParentObject());
                }
            }
        }

        public static void FollowCrate(ShipItem crate, int previousParent)
        {
            // A previous parent of 0 or less means there is nothing to move; ParentOfFilledCrate
            // returns 0 for empty crates and crates without save data.
            if (previousParent <= 0 || !FixGuard.IsOn(ModConfig.FixItemsFallingOutOfCrates))
            {
                return;
            }

            var inventory = crate.GetComponent<CrateInventory>();
            var prefab = crate.GetComponent<SaveablePrefab>();
            if (inventory == null || prefab == null)
            {
                return;
            }

            int newParent = prefab.GetParentObject();
            if (newParent == previousParent || newParent < LooseParent)
            {
                return;
            }

            foreach (ShipItem stored in inventory.containedItems)
            {
                if (stored == null)
                {
                    continue;
                }
                SaveablePrefab storedPrefab = stored.GetComponent<SaveablePrefab>();
                // Only stored items still on the crate's old parent follow it; items already given
                // another parent keep it.
                if (storedPrefab != null && storedPrefab.GetParentObject() == previousParent)
                {
                    storedPrefab.SetParentObject(newParent);
                }
            }
        }

        public static int ParentOfFilledCrate(ShipItem crate)
        {
            var inventory = crate.GetComponent<CrateInventory>();
            if (inventory == null || inventory.containedItems.Count == 0)
            {
                // 0 triggers FollowCrate's early return.
                return 0;
            }
            var prefab = crate.GetComponent<SaveablePrefab>();
            return prefab != null ? prefab.GetParentObject() : 0;
        }

        private static void GiveParent(List<ShipItem> storedItems, int parent)
        {
            foreach (ShipItem stored in storedItems)
            {
                if (stored == null)
                {
                    continue;
                }
                SaveablePrefab storedPrefab = stored.GetComponent<SaveablePrefab>();
                // Stored items whose parent is below LooseParent are left as they are.
                if (storedPrefab != null && storedPrefab.GetParentObject() >= LooseParent)
                {
                    storedPrefab.SetParentObject(parent);
                }
            }
        }

        private static Dictionary<int, SavePrefabData> IndexByInstanceId(List<SavePrefabData> savedItems)
        {
            var byId = new Dictionary<int, SavePrefabData>();
            foreach (SavePrefabData data in savedItems)
            {
                if (data != null && !byId.ContainsKey(data.instanceId))
                {
                    byId.Add(data.instanceId, data);
                }
            }
            return byId;
        }
    }
}
