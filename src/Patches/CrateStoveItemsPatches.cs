/*
 * Two prefixes keep stoves from reacting to items stored in a crate, judged by a positive
 * currentCrateId on the item's SaveablePrefab. One skips the cook trigger's OnTriggerEnter while
 * the trigger holds no food; the other skips InsertFuel for a stored item. On any failure both
 * return true, so the game's method runs as usual.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Stoves no longer take food and firewood that is stored in a crate.
    /// </summary>
    [HarmonyPatch]
    internal static class CrateStoveItemsPatches
    {
        /// <summary>
        /// Both triggers and the crate id field must be found, or the patch is left out.
        /// </summary>
        private static bool Prepare()
        {
            bool found = AccessTools.Method(typeof(StoveCookTrigger), "OnTriggerEnter") != null
                && AccessTools.Method(typeof(StoveFuelTrigger), "InsertFuel") != null
                && AccessTools.Field(typeof(SaveablePrefab), "currentCrateId") != null;
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the stove cook and fuel triggers - the game may have updated. Stoves "
                    + "may still take food and firewood from an open crate.");
            }
            return found;
        }

        /// <summary>
        /// While the trigger holds no food, a stored item entering it is ignored.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(StoveCookTrigger), "OnTriggerEnter")]
        private static bool BeforeCookTriggerEnter(StoveCookTrigger __instance, Collider other)
        {
            // With food already in the trigger, the game's handler runs for whatever entered.
            if (__instance.currentFood != null)
            {
                return true;
            }
            try
            {
                // Returning false skips the game's OnTriggerEnter; a collider with no
                // SaveablePrefab counts as not stored.
                return !IsStored(other.GetComponent<SaveablePrefab>());
            }
            catch (Exception failure)
            {
                FixGuard.Stop(ModConfig.FixStovesTakingCrateItems, failure);
                return true;
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(StoveFuelTrigger), "InsertFuel")]
        private static bool BeforeInsertFuel(ShipItem item)
        {
            try
            {
                // A null item goes through to the game's InsertFuel unchanged.
                return item == null || !IsStored(item.GetComponent<SaveablePrefab>());
            }
            catch (Exception failure)
            {
                FixGuard.Stop(ModConfig.FixStovesTakingCrateItems, failure);
                return true;
            }
        }

        private static bool IsStored(SaveablePrefab saveable)
        {
            // A crate id of 0 or below counts as not stored, and the setting is read last, only
            // for a stored item. For example, currentCrateId 3 with the setting on gives true, and
            // the prefix returns false so the stove skips the item.
            return saveable != null
                && saveable.currentCrateId > 0
                && FixGuard.IsOn(ModConfig.FixStovesTakingCrateItems);
        }
    }
}
