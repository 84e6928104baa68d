/*
 * Stops items in the inventory from vanishing, and stops the hand from dropping an item that a
 * slot refuses. Before each WorldItemSpawner.Update, the spawner's item field is passed to
 * InventoryItems.BeforeSpawnerUpdate. When an ItemRigidbody enters an inventory slot, its ShipItem
 * is passed to InventoryItems.OnEnteredInventory. A separate prefix on
 * GPButtonInventorySlot.OnItemClick refuses big items, and items with no ShipItem, by reporting
 * false to the caller. Errors go to FixGuard.Stop under the matching setting.
 */
using System;
using System.Reflection.Emit;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    [HarmonyPatch]
    internal static class InventoryItemsPatches
    {
        /// <summary>
        /// Kept as a string because both the patch attribute and Prepare refer to the method by
        /// this name.
        /// </summary>
        private const string SpawnerUpdate = "Update";
        /// <summary>
        /// Harmony injects this field into BeforeSpawnerUpdate as ___item. Prepare therefore checks
        /// that the field exists and is typed ShipItem.
        /// </summary>
        private const string SpawnedItem = "item";

        // Warns at start when a referenced member is missing.
        private static bool Prepare()
        {
            var itemField = AccessTools.Field(typeof(WorldItemSpawner), SpawnedItem);
            bool supported = itemField != null
                && itemField.FieldType == typeof(ShipItem)
                && AccessTools.Method(typeof(WorldItemSpawner), SpawnerUpdate) != null
                && AccessTools.Method(typeof(ItemRigidbody), nameof(ItemRigidbody.EnterInventorySlot)) != null
                && AccessTools.Method(typeof(ItemRigidbody), nameof(ItemRigidbody.GetShipItem)) != null;
            if (!supported)
            {
                Plugin.Log.LogWarning("Could not find the item spawner or inventory members - the game may have updated. "
                    + "Items in the inventory may still vanish when you sail away.");
            }
            return supported;
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(WorldItemSpawner), SpawnerUpdate)]
        private static void BeforeSpawnerUpdate(ShipItem ___item)
        {
            try { InventoryItems.BeforeSpawnerUpdate(___item); }
            catch (Exception e) { FixGuard.Stop(ModConfig.FixInventoryItemsVanishing, e); }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(ItemRigidbody), nameof(ItemRigidbody.EnterInventorySlot))]
        private static void AfterEnterInventorySlot(ItemRigidbody __instance)
        {
            try { InventoryItems.OnEnteredInventory(__instance.GetShipItem()); }
            catch (Exception e) { FixGuard.Stop(ModConfig.FixInventoryItemsVanishing, e); }
        }
    }

    // Putting an item from the hand into an inventory slot. A big item, or one that
    // is no ship item, is refused and stays in the hand.
    [HarmonyPatch(typeof(GPButtonInventorySlot), nameof(GPButtonInventorySlot.OnItemClick))]
    internal static class InventorySlotRefusalPatch
    {
        /// <summary>
        /// Passed to FixGuard together with ModConfig.FixDroppingInMenus. MenuClickDropPatch passes
        /// the same setting with its own part name.
        /// </summary>
        private const string Part = "inventory slots";

        private static bool Prepare()
        {
            // Prepare checks the OnItemClick overload that takes a PickupableItem, which matches
            // the prefix's heldItem argument.
            bool supported = AccessTools.Method(typeof(GPButtonInventorySlot), nameof(GPButtonInventorySlot.OnItemClick),
                new[] { typeof(PickupableItem) }) != null;
            if (!supported)
            {
                Plugin.Log.LogWarning("Could not find the inventory slot item click - the game may have updated. "
                    + "Putting a big item into an inventory slot may still drop it.");
            }
            return supported;
        }

        [HarmonyPrefix]
        private static bool BeforeItemClick(PickupableItem heldItem, ref bool __result)
        {
            try
            {
                ShipItem shipItem = heldItem.GetComponent<ShipItem>();
                // && binds tighter than ||, so this reads (shipItem != null && !shipItem.big) || setting
                // off. A small ShipItem, or the setting being off, lets the game's method run. A
                // big item, or one with no ShipItem, falls through to the refusal.
                if (shipItem != null && !shipItem.big || !FixGuard.IsOn(ModConfig.FixDroppingInMenus, Part))
                {
                    return true;
                }

                // __result is set to false and the game's method is skipped. The caller then sees
                // that the slot took nothing, and the item stays in the hand.
                __result = false;
                return false;
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixDroppingInMenus, Part, e);
                // On error, the game's method runs as usual.
                return true;
            }
        }
    }
}
