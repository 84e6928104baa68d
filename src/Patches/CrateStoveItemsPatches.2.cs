/*
 * Stops stoves from taking items stored in a crate. Prefixes on the stove's cook trigger and on
 * its fuel insert return false to skip the game's code when the item's currentCrateId is above 0
 * and the fix is on. Any failure stops the fix and lets the stove run as usual.
 */
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    /// <summary>
    /// A stored item is parented under the crate without being able to move from there, so the
    /// proximity triggers keep reading it as part of the game world.
    /// </summary>
    [HarmonyPatch]
    internal static class CrateStoveItemsPatches
    {
        private static bool Prepare()
        {
            bool exists = AccessTools.Method(typeof(StoveCookTrigger), "OnTriggerEnter") != null
                && AccessTools.Method(typeof(StoveFuelTrigger), nameof(StoveFuelTrigger.InsertFuel)) != null
                && AccessTools.Field(typeof(SaveablePrefab), nameof(SaveablePrefab.currentCrateId)) != null;
            if (!exists)
            {
                Plugin.Log.LogWarning("Could not find the stove cook and fuel triggers - the game may " +
                                      "have updated. Stoves may still take food and firewood from an " +
                                      "open crate.");
            }

            return exists;
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(StoveCookTrigger), "OnTriggerEnter")]
        private static bool BeforeCookTriggerEnter(StoveCookTrigger __instance,
            UnityEngine.Collider other)
        {
            // With food already on the stove, the game's trigger runs unchanged and no crate
            // lookup happens.
            if (__instance.currentFood != null)
            {
                return true;
            }

            try
            {
                // A collider with no SaveablePrefab counts as not stored, so the stove handles it
                // as usual.
                return !IsStored(other.GetComponent<SaveablePrefab>());
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixStovesTakingCrateItems, e);
                return true;
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(StoveFuelTrigger), nameof(StoveFuelTrigger.InsertFuel))]
        private static bool BeforeInsertFuel(ShipItem item)
        {
            try
            {
                // A null item passes through to the game's own handling.
                return item == null || !IsStored(item.GetComponent<SaveablePrefab>());
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixStovesTakingCrateItems, e);
                return true;
            }
        }

        private static bool IsStored(SaveablePrefab saveable)
        {
            // The switch is checked last, so a crate id of 0 or below never reaches it. For
            // example, id 3 with the fix on returns true, and the prefix then skips the stove.
            return saveable != null && saveable.currentCrateId > 0 &&
                   FixGuard.IsOn(ModConfig.FixStovesTakingCrateItems);
        }
    }
}
