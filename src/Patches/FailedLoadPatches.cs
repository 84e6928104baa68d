/*
 * Keeps a faulty save entry or a thrown error from halting loading or saving, by hooking the
 * game's save reading, cached boat item spawning, single prefab loading and the save routine.
 * After LoadNeeds reads a SaveContainer, the save is repaired and a finishing routine is started.
 * SpawnCachedItems gets its cached list repaired before it runs and a finishing step after it. Any
 * exception from SaveablePrefab.Load is handed to SaveRepair and swallowed, and FailedSavePatch
 * clears the manager's busy flag when the save routine throws. Each hook hands its own exceptions
 * to FixGuard.Stop with the matching setting instead of letting them reach the game.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    [HarmonyPatch]
    internal static class FailedLoadPatches
    {
        private const string ReadSaveMethod = "LoadNeeds";
        private const string SpawnCacheMethod = "SpawnCachedItems";

        /// <summary>
        /// Harmony skips every patch in this class when this returns false, so all five members
        /// must exist. The field types are checked too, because cachedItems is injected into the
        /// prefix as a List&lt;SavePrefabData&gt;.
        /// </summary>
        private static bool Prepare()
        {
            var cachedItems = AccessTools.Field(typeof(BoatLocalItems), "cachedItems");
            var itemsLoaded = AccessTools.Field(typeof(BoatLocalItems), "itemsLoaded");

            var found = AccessTools.Method(typeof(SaveLoadManager), ReadSaveMethod, new[] { typeof(SaveContainer) }) != null
                && AccessTools.Method(typeof(BoatLocalItems), SpawnCacheMethod) != null
                && cachedItems != null && cachedItems.FieldType == typeof(List<SavePrefabData>)
                && itemsLoaded != null && itemsLoaded.FieldType == typeof(bool)
                && AccessTools.Method(typeof(SaveablePrefab), nameof(SaveablePrefab.Load)) != null;

            if (!found)
                Plugin.Log.LogWarning("Could not find the save loading members - the game may have updated. " +
                                      "A broken item or boat in a save may still stop it from loading.");

            return found;
        }

        /// <summary>
        /// Priority.High runs this ahead of normal priority postfixes on LoadNeeds. RepairSave runs
        /// at once, inside the postfix; its result goes to FinishLoad, whose routine Unity then
        /// drives as a coroutine owned by this SaveLoadManager.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch(typeof(SaveLoadManager), ReadSaveMethod)]
        [HarmonyPriority(Priority.High)]
        private static void AfterSaveRead(SaveLoadManager __instance, SaveContainer save)
        {
            try
            {
                __instance.StartCoroutine(SaveRepair.FinishLoad(SaveRepair.RepairSave(save)));
            }
            catch (Exception exception)
            {
                FixGuard.Stop(ModConfig.FixFailedLoads, exception);
            }
        }

        /// <summary>
        /// Runs before SpawnCachedItems reads the cache, so any change RepairCache makes to the
        /// list through the injected private field is what the spawn sees.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(typeof(BoatLocalItems), SpawnCacheMethod)]
        private static void BeforeSpawnCache(BoatLocalItems __instance, List<SavePrefabData> ___cachedItems)
        {
            try
            {
                SaveRepair.RepairCache(__instance, ___cachedItems);
            }
            catch (Exception exception)
            {
                FixGuard.Stop(ModConfig.FixFailedLoads, exception);
            }
        }

        /// <summary>
        /// As a postfix this runs only when SpawnCachedItems returned without throwing.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch(typeof(BoatLocalItems), SpawnCacheMethod)]
        private static void AfterSpawnCache(BoatLocalItems __instance)
        {
            try
            {
                SaveRepair.FinishCache(__instance);
            }
            catch (Exception exception)
            {
                FixGuard.Stop(ModConfig.FixFailedLoads, exception);
            }
        }

        /// <summary>
        /// Harmony runs this finalizer after every Load call, whether or not it threw. Returning
        /// null swallows the exception, so Load returns normally to its caller. Returning
        /// __exception rethrows it, which happens when nothing failed, when the fix is off, or when
        /// OnLoadFailed itself throws.
        /// </summary>
        [HarmonyFinalizer, HarmonyPatch(typeof(SaveablePrefab), nameof(SaveablePrefab.Load))]
        private static Exception AfterLoad(SaveablePrefab __instance, SavePrefabData data, Exception __exception)
        {
            if (__exception == null || !FixGuard.IsOn(ModConfig.FixFailedLoads))
                return __exception;

            try
            {
                SaveRepair.OnLoadFailed(__instance, data, __exception);
                return null;
            }
            catch (Exception exception)
            {
                FixGuard.Stop(ModConfig.FixFailedLoads, exception);
                return __exception;
            }
        }
    }

    [HarmonyPatch]
    internal static class FailedSavePatch
    {
        private const string SaveRoutine = "DoSaveGame";

        /// <summary>
        /// This is the accessor for the private busy flag, or null when the field is missing or is
        /// not a bool; in that case Prepare turns the patch off.
        /// </summary>
        private static readonly AccessTools.FieldRef<SaveLoadManager, bool> Saving = FindSaving();

        private static bool Prepare()
        {
            var found = Saving != null && TargetMethod() != null;

            if (!found)
                Plugin.Log.LogWarning("Could not find the save routine - the game may have updated. " +
                                      "A failed save may still stop every later save.");

            return found;
        }

        /// <summary>
        /// The save routine is a coroutine, so its body runs in the MoveNext of the enumerator that
        /// DoSaveGame returns. That MoveNext is patched, not DoSaveGame itself, and a null is
        /// returned when DoSaveGame is missing.
        /// </summary>
        private static MethodBase TargetMethod()
        {
            var enumerator = AccessTools.Method(typeof(SaveLoadManager), SaveRoutine);
            return enumerator == null ? null : AccessTools.EnumeratorMoveNext(enumerator);
        }

        /// <summary>
        /// Runs after each MoveNext step. On a thrown exception, with an existing manager and the
        /// fix on, busy is set back to false. The exception is still returned, so it propagates as
        /// it would without the patch.
        /// </summary>
        private static Exception Finalizer(Exception __exception)
        {
            if (__exception == null || SaveLoadManager.instance == null || !FixGuard.IsOn(ModConfig.FixFailedSaves))
                return __exception;

            Saving(SaveLoadManager.instance) = false;
            Plugin.Log.LogError("Saving failed; the next save will try again.");

            return __exception;
        }

        private static AccessTools.FieldRef<SaveLoadManager, bool> FindSaving()
        {
            var field = AccessTools.Field(typeof(SaveLoadManager), "busy");
            return field != null && field.FieldType == typeof(bool) ? AccessTools.FieldRefAccess<SaveLoadManager, bool>(field) : null;
        }
    }
}
