/*
 * BeforeSpawnerUpdate moves a held spawned item back to the world before the spawner's update.
 * OnEnteredInventory clears the saved parent of an item entering an inventory and moves it back as
 * well. Moving to the world means parenting to the floating origin's transform. Both paths do
 * nothing while the option is off, and MoveToWorld does nothing when there is no floating origin.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    // Keeps items that pass through an inventory from being saved as
    // children of objects the save can't restore them to: they are moved
    // back into the world and given no saved parent.
    internal static class InventoryItems
    {
        // The saved parent of an item that has none.
        private const int LooseParent = -1;

        /// <summary>
        /// Called before the item spawner's update.
        /// </summary>
        public static void BeforeSpawnerUpdate(ShipItem spawnedItem)
        {
            // Only a spawned item that is currently held is moved.
            if (spawnedItem != null && spawnedItem.held != null
                && FixGuard.IsOn(ModConfig.FixInventoryItemsVanishing))
            {
                MoveToWorld(spawnedItem);
            }
        }

        /// <summary>
        /// Called when an item enters an inventory: an item that still has a
        /// saved parent is made loose and moved back into the world.
        /// </summary>
        public static void OnEnteredInventory(ShipItem item)
        {
            if (item == null || !FixGuard.IsOn(ModConfig.FixInventoryItemsVanishing)) return;

            // This falls back to the component when Getsaveable returns null.
            var prefab = item.Getsaveable() ?? item.GetComponent<SaveablePrefab>();
            // A saved parent of zero or less counts as none, so only items with a positive parent
            // are changed.
            if (prefab == null || prefab.GetParentObject() <= 0) return;

            prefab.SetParentObject(LooseParent);
            MoveToWorld(item);
        }

        private static void MoveToWorld(ShipItem item)
        {
            // Without a floating origin, the item keeps its current parent.
            var floatingOrigin = FloatingOriginManager.instance != null
                ? FloatingOriginManager.instance.transform
                : null;
            // The parent is assigned only when it would change.
            if (floatingOrigin != null && item.transform.parent != floatingOrigin)
            {
                item.transform.parent = floatingOrigin;
            }
        }
    }
}
