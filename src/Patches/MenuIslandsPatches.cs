/*
 * Tells MenuIslands when a save has been applied, and lets it have some IslandHorizon objects run
 * their LateUpdate as if they were not starting islands. The prefix asks MenuIslands.ShouldRelease
 * about the island. If the answer is yes, it clears startingIsland for that single call and
 * records in __state that it did so. The finalizer then sets the flag back to true, so it is
 * changed only while the game's LateUpdate runs.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    [HarmonyPatch]
    internal static class MenuIslandsPatches
    {
        private static bool Prepare()
        {
            var found = MenuIslands.IsSupported &&
                        AccessTools.Method(typeof(SaveLoadManager), nameof(SaveLoadManager.LoadGame)) != null &&
                        AccessTools.Method(typeof(IslandHorizon), "LateUpdate") != null &&
                        AccessTools.Field(typeof(IslandHorizon), "startingIsland") != null &&
                        AccessTools.Field(typeof(IslandHorizon), "islandIndex") != null;

            if (!found)
                Plugin.Log.LogWarning("Could not find the island loading members - the game may have updated. " +
                                      "The main menu's islands may still stay loaded while a save loads.");

            return found;
        }

        /// <summary>
        /// As a postfix this runs only when LoadGame returns without throwing.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch(typeof(SaveLoadManager), nameof(SaveLoadManager.LoadGame))]
        private static void AfterLoadGame()
        {
            try
            {
                MenuIslands.OnSaveApplied();
            }
            catch (Exception exception)
            {
                FixGuard.Stop(ModConfig.FixMenuIslandsStayingLoaded, exception);
            }
        }

        [HarmonyPrefix, HarmonyPatch(typeof(IslandHorizon), "LateUpdate")]
        private static void BeforeLateUpdate(IslandHorizon __instance, out bool __state)
        {
            // __state starts false, so if ShouldRelease throws, the finalizer leaves
            // startingIsland as it is.
            __state = false;

            try
            {
                __state = MenuIslands.ShouldRelease(__instance);
                if (__state)
                    __instance.startingIsland = false;
            }
            catch (Exception exception)
            {
                FixGuard.Stop(ModConfig.FixMenuIslandsStayingLoaded, exception);
            }
        }

        /// <summary>
        /// As a finalizer this runs even when LateUpdate throws, so startingIsland is always
        /// restored. The exception is returned unchanged and still propagates.
        /// </summary>
        [HarmonyFinalizer, HarmonyPatch(typeof(IslandHorizon), "LateUpdate")]
        private static Exception AfterLateUpdate(IslandHorizon __instance, bool __state, Exception __exception)
        {
            if (__state)
                __instance.startingIsland = true;

            return __exception;
        }
    }
}
