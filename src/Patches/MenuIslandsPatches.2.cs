/*
 * Releases the main menu's islands from streaming once a save is in. After
 * SaveLoadManager.LoadGame, MenuIslands is told the save is applied. Then, on each
 * IslandHorizon.LateUpdate, MenuIslands decides whether that island is due for release; if it is,
 * the island's startingIsland flag is cleared for that one update. The prefix records its decision
 * in Harmony's __state, which the finalizer receives, so only islands whose flag was cleared get
 * it set back.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Frees the main menu's islands from island streaming while loading. Skipped if a
    /// game update renamed what the fix leans on; the other fixes keep working.
    /// </summary>
    [HarmonyPatch]
    internal static class MenuIslandsPatches
    {
        private static bool Prepare()
        {
            // MenuIslands reports its own requirements through IsSupported. The two IslandHorizon
            // fields are checked here by name only.
            var supported = MenuIslands.IsSupported
                && AccessTools.Method(typeof(SaveLoadManager), "LoadGame") != null
                && AccessTools.Method(typeof(IslandHorizon), "LateUpdate") != null
                && AccessTools.Field(typeof(IslandHorizon), "startingIsland") != null
                && AccessTools.Field(typeof(IslandHorizon), "islandIndex") != null;
            if (!supported)
                Plugin.Log.LogWarning(@"Could not find the island loading members - the game may have updated. The main menu's islands may still stay loaded while a save loads.");
            return supported;
        }

        /// <summary>
        /// After a save has been applied: tells the fix the save is in.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveLoadManager), "LoadGame")]
        private static void AfterLoadGame()
        {
            try
            {
                MenuIslands.OnSaveApplied();
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixMenuIslandsStayingLoaded, e);
            }
        }

        /// <summary>
        /// Frees an island that is due for release: its starting flag is off for this update
        /// only and put back by the finalizer right after it.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(IslandHorizon), "LateUpdate")]
        private static void BeforeLateUpdate(IslandHorizon __instance, out bool __state)
        {
            // This is set before the try, so a throw in ShouldRelease leaves it false and the
            // finalizer does not touch a flag that was never cleared.
            __state = false;
            try
            {
                __state = MenuIslands.ShouldRelease(__instance);
                if (__state)
                    __instance.startingIsland = false;
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixMenuIslandsStayingLoaded, e);
            }
        }

        /// <summary>
        /// Puts the flag back however the update ended, so a failure cannot leave islands
        /// unstreamed.
        /// </summary>
        [HarmonyFinalizer]
        [HarmonyPatch(typeof(IslandHorizon), "LateUpdate")]
        private static Exception AfterLateUpdate(IslandHorizon __instance, bool __state,
            Exception __exception)
        {
            if (__state)
                __instance.startingIsland = true;
            // Returning the incoming exception keeps the update's outcome as it was: null when it
            // ran cleanly, the same error otherwise.
            return __exception;
        }
    }
}
