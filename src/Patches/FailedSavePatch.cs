/*
 * DoSaveGame is a coroutine, so the patch targets the MoveNext method of the enumerator it
 * returns. Each resume of the save therefore runs under the finalizer. When a step throws, the
 * finalizer writes false into the private busy flag through a cached field reference, logs, and
 * rethrows, so the next save can start.
 */
using System;
using System.Reflection;
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    /// <summary>
    /// An exception inside the save routine leaves the busy flag set, which stops every later save.
    /// </summary>
    [HarmonyPatch]
    internal static class FailedSavePatch
    {
        private const string SaveRoutine = "DoSaveGame";

        /// <summary>
        /// This static initializer runs before Prepare. It yields null if busy is missing or is not
        /// a bool, and Prepare then reports that.
        /// </summary>
        private static readonly AccessTools.FieldRef<SaveLoadManager, bool> Saving = FindSaving();

        private static bool Prepare()
        {
            bool exists = Saving != null && TargetMethod() != null;
            if (!exists)
            {
                Plugin.Log.LogWarning("Could not find the save routine - the game may have updated. " +
                                      "A failed save may still stop every later save.");
            }

            return exists;
        }

        private static MethodBase TargetMethod()
        {
            MethodInfo saveGame = AccessTools.Method(typeof(SaveLoadManager), SaveRoutine);
            // EnumeratorMoveNext finds the MoveNext of the iterator that DoSaveGame returns, which
            // is where the save's code actually runs.
            return saveGame != null ? AccessTools.EnumeratorMoveNext(saveGame) : null;
        }

        private static Exception Finalizer(Exception __exception)
        {
            // Unity's bool conversion also treats a destroyed manager as missing, so the flag is
            // only reset on a live instance.
            if (__exception == null || !SaveLoadManager.instance || !FixGuard.IsOn(ModConfig.FixFailedSavesAndLoads))
            {
                return __exception;
            }

            // The FieldRef hands back a reference to the field, so this assignment writes busy
            // directly on the manager.
            Saving.Invoke(SaveLoadManager.instance) = false;

            // The exception still reaches the BepInEx console, stack trace and all.
            Plugin.Log.LogError("Saving failed; the next save will try again.");
            return __exception;
        }

        private static AccessTools.FieldRef<SaveLoadManager, bool> FindSaving()
        {
            FieldInfo field = AccessTools.Field(typeof(SaveLoadManager), "busy");
            return field != null && field.FieldType == typeof(bool)
                ? AccessTools.FieldRefAccess<SaveLoadManager, bool>(field)
                : null;
        }
    }
}
