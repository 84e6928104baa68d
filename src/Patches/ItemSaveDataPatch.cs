/*
 * Lets a save go on when SaveablePrefab.PrepareSaveData ends in an exception but has still
 * produced data. The finalizer logs the error and swallows it, so the item is saved with the data
 * that was built.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    [HarmonyPatch(typeof(SaveablePrefab), nameof(SaveablePrefab.PrepareSaveData))]
    internal static class ItemSaveDataPatch
    {
        private static bool Prepare()
        {
            bool supported = AccessTools.Method(typeof(SaveablePrefab), nameof(SaveablePrefab.PrepareSaveData)) != null;
            if (!supported)
            {
                Plugin.Log.LogWarning("Could not find the item save data step - the game may have updated. "
                    + "A mod failing to save an item may still stop saving.");
            }
            return supported;
        }

        /// <summary>
        /// In a Harmony finalizer, returning null suppresses the exception and returning
        /// __exception rethrows it. With no exception, no result, or the setting off, the exception
        /// is passed on unchanged.
        /// </summary>
        private static Exception Finalizer(Exception __exception, SavePrefabData __result, SaveablePrefab __instance)
        {
            if (__exception == null || __result == null || !FixGuard.IsOn(ModConfig.FixFailedSaves))
            {
                return __exception;
            }

            try
            {
                Plugin.Log.LogError($"A mod failed to save {__instance.name}; it is saved without that mod's data: "
                    + $"{__exception}");
                return null;
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixFailedSaves, e);
                // If logging itself fails, the first exception is rethrown, so the save fails as
                // it would have without this patch.
                return __exception;
            }
        }
    }
}
