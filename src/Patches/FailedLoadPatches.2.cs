/*
 * Keeps a save loading when parts of it are broken. After LoadNeeds reads a save, a repair
 * coroutine is started on the manager. Before a boat spawns its cached items, the private cache
 * list is repaired. A finalizer on SaveablePrefab.Load swallows that item's exception and passes
 * it to SaveRepair.OnLoadFailed. Prepare checks the private fields' exact types so that Harmony's
 * field injection matches.
 */
using System.Collections.Generic;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    /// <summary>
    /// A broken item or boat in a save stops the load at that point.
    /// </summary>
    [HarmonyPatch]
    internal static class FailedLoadPatches
    {
        private const string ReadSaveMethod = nameof(SaveLoadManager.LoadNeeds);
        private const string SpawnCacheMethod = nameof(BoatLocalItems.SpawnCachedItems);

        private static bool Prepare()
        {
            // itemsLoaded is only checked for existence and type; none of these patches injects
            // it.
            System.Reflection.FieldInfo entriesField =
                AccessTools.Field(typeof(BoatLocalItems), "cachedItems");
            System.Reflection.FieldInfo receivedField =
                AccessTools.Field(typeof(BoatLocalItems), "itemsLoaded");
            bool exists = AccessTools.Method(typeof(SaveLoadManager), ReadSaveMethod,
                              new[] { typeof(SaveContainer) }) != null
                && AccessTools.Method(typeof(BoatLocalItems), SpawnCacheMethod) != null
                && entriesField != null && entriesField.FieldType == typeof(List<SavePrefabData>)
                && receivedField != null && receivedField.FieldType == typeof(bool)
                && AccessTools.Method(typeof(SaveablePrefab), nameof(SaveablePrefab.Load)) != null;
            if (!exists)
            {
                Plugin.Log.LogWarning("Could not find the save loading members - the game may have " +
                                      "updated. A broken item or boat in a save may still stop it " +
                                      "from loading.");
            }

            return exists;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveLoadManager), ReadSaveMethod)]
        [HarmonyPriority(Priority.High)]
        private static void AfterSaveRead(SaveLoadManager __instance, SaveContainer save)
        {
            try
            {
                // RepairSave(save) is evaluated as an argument before StartCoroutine is called.
                // Running on the manager ties the coroutine to that MonoBehaviour.
                __instance.StartCoroutine(SaveRepair.FinishLoad(SaveRepair.RepairSave(save)));
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixFailedSavesAndLoads, e);
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(BoatLocalItems), SpawnCacheMethod)]
        private static void BeforeSpawnCache(BoatLocalItems __instance,
            List<SavePrefabData> ___cachedItems)
        {
            try
            {
                SaveRepair.RepairCache(__instance, ___cachedItems);
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixFailedSavesAndLoads, e);
            }
        }

        [HarmonyFinalizer]
        [HarmonyPatch(typeof(SaveablePrefab), nameof(SaveablePrefab.Load))]
        private static System.Exception AfterLoad(SaveablePrefab __instance, System.Exception __exception)
        {
            // With no exception, or with the fix off, the original exception (or none) is passed
            // through unchanged and Harmony rethrows it.
            if (__exception == null || !FixGuard.IsOn(ModConfig.FixFailedSavesAndLoads))
            {
                return __exception;
            }

            try
            {
                SaveRepair.OnLoadFailed(__instance, __exception);
                // Returning null tells Harmony the exception is handled, so callers see Load
                // return normally.
                return null;
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixFailedSavesAndLoads, e);
                // If the handler itself fails, the fix is stopped and the item's original
                // exception is rethrown.
                return __exception;
            }
        }
    }
}
