/*
 * Lets an item's save step fail without ending the save. A Harmony finalizer on
 * SaveablePrefab.PrepareSaveData logs the exception and swallows it whenever the step still
 * produced save data.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    /// <summary>
    /// An item whose save step fails in a mod is saved without that mod's data, instead of
    /// the exception stopping the save.
    /// </summary>
    [HarmonyPatch(typeof(SaveablePrefab), "PrepareSaveData")]
    internal static class ItemSaveDataPatch
    {
        /// <summary>
        /// Skipped if the game was updated and the save step changed shape - the rest of
        /// ZenraVo keeps working.
        /// </summary>
        private static bool Prepare()
        {
            var supported = AccessTools.Method(typeof(SaveablePrefab), "PrepareSaveData") != null;
            if (!supported)
                Plugin.Log.LogWarning(@"Could not find the item save data step - the game may have updated. A mod failing to save an item may still stop saving.");
            return supported;
        }

        /// <summary>
        /// Runs however the save step ended: with a result at hand, the exception is logged
        /// and swallowed.
        /// </summary>
        private static Exception Finalizer(Exception __exception, SavePrefabData __result,
            SaveablePrefab __instance)
        {
            // Without a result there is nothing to save, so the exception is passed on. The same
            // happens when there was no exception or the setting is off.
            if (__exception == null || __result == null
                || !FixGuard.IsOn(ModConfig.FixFailedSavesAndLoads))
                return __exception;

            try
            {
                Plugin.Log.LogError(
                    $"A mod failed to save {__instance.name}; it is saved without that mod's data: {__exception}");
                // Null tells Harmony the exception is handled, so the caller receives __result as
                // it stood.
                return null;
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixFailedSavesAndLoads, e);
                // If logging itself fails, FixGuard.Stop is called for the setting and the
                // original exception goes on.
                return __exception;
            }
        }
    }
}
