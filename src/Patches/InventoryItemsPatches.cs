/*
 * Keeps inventory items saved by reporting two moments to InventoryItems. One is the item a
 * WorldItemSpawner holds, reported before each of the spawner's updates. The other is the ShipItem
 * of any ItemRigidbody that has just entered an inventory slot. Exceptions from either hook go to
 * FixGuard.Stop with the inventory setting.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Items in the inventory vanishing with the boat: a world spawner that slipped its item's
    /// teardown leaves the item with no spawner, so it is never saved and never returns.
    /// Skipped if the game was updated and what the fix leans on changed shape - the rest of
    /// ZenraVo keeps working.
    /// </summary>
    [HarmonyPatch]
    internal static class InventoryItemsPatches
    {
        // The game's spawner members, named once where the preflight check and the patch
        // both reach them.
        private const string SpawnerUpdate = "Update";
        /// <summary>
        /// BeforeSpawnerUpdate receives this field as ___item, so the name checked here and that
        /// parameter name must agree.
        /// </summary>
        private const string SpawnedItem = "item";

        private static bool Prepare()
        {
            var item = AccessTools.Field(typeof(WorldItemSpawner), SpawnedItem);
            // The field's type must be exactly ShipItem, because Harmony binds it to the hook's
            // ShipItem parameter.
            var supported = item != null && item.FieldType == typeof(ShipItem)
                && AccessTools.Method(typeof(WorldItemSpawner), SpawnerUpdate) != null
                && AccessTools.Method(typeof(ItemRigidbody), "EnterInventorySlot") != null
                && AccessTools.Method(typeof(ItemRigidbody), "GetShipItem") != null;
            if (!supported)
                Plugin.Log.LogWarning(@"Could not find the item spawner or inventory members - the game may have updated. Items in the inventory may still vanish when you sail away.");
            return supported;
        }

        /// <summary>
        /// Before each frame of a spawner.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(WorldItemSpawner), SpawnerUpdate)]
        private static void BeforeSpawnerUpdate(ShipItem ___item)
        {
            try
            {
                InventoryItems.BeforeSpawnerUpdate(___item);
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixInventoryItemsVanishing, e);
            }
        }

        /// <summary>
        /// An item just moved into an inventory slot.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(ItemRigidbody), "EnterInventorySlot")]
        private static void AfterEnterInventorySlot(ItemRigidbody __instance)
        {
            try
            {
                // The rigidbody is turned into its ShipItem here, so InventoryItems only ever
                // deals with items.
                InventoryItems.OnEnteredInventory(__instance.GetShipItem());
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixInventoryItemsVanishing, e);
            }
        }
    }
}
