/*
 * Keeps loaded items on their hooks by reporting each stage of a load to HungItemRehang. Every
 * SaveablePrefab.Load passes the item and its saved data. The ends of
 * BoatLocalItems.SpawnCachedItems and of SaveLoadManager.LoadGame each mark a finished batch. Each
 * HangableItem.FixedUpdate is reported before it runs, ahead of that physics step. Separately,
 * OnTriggerEnter is skipped for items already hanging, so a trigger cannot drop them.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Makes sure items hanging on hooks stay on the hook they were hung from when a save
    /// loads, rather than falling. Skipped if a game update renamed what the fix leans on;
    /// the other fixes keep working.
    /// </summary>
    [HarmonyPatch]
    internal static class HungItemRehangPatches
    {
        private static bool Prepare()
        {
            // The load, spawn and hook methods are checked by name only, since none of these hooks
            // injects a private field. HungItemRehang checks its own requirements through
            // IsSupported.
            var supported = HungItemRehang.IsSupported
                && AccessTools.Method(typeof(SaveablePrefab), "Load") != null
                && AccessTools.Method(typeof(BoatLocalItems), "SpawnCachedItems") != null
                && AccessTools.Method(typeof(SaveLoadManager), "LoadGame") != null
                && AccessTools.Method(typeof(HangableItem), "FixedUpdate") != null
                && AccessTools.Method(typeof(HangableItem), "OnTriggerEnter") != null;
            if (!supported)
                Plugin.Log.LogWarning(@"Could not find the item loading or hook members - the game may have updated. Items may still fall from hooks after loading.");
            return supported;
        }

        /// <summary>
        /// Once an item's save data has been applied.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveablePrefab), "Load")]
        private static void AfterLoad(SaveablePrefab __instance, SavePrefabData data)
        {
            try
            {
                HungItemRehang.OnLoaded(__instance, data);
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixHungItemsFalling, e);
            }
        }

        /// <summary>
        /// After a boat's cached items have been spawned.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(BoatLocalItems), "SpawnCachedItems")]
        private static void AfterSpawnCachedItems()
        {
            try
            {
                // The same batch step runs here and again after LoadGame. So it runs at the end of
                // each cached-item spawn and once more when the whole load is done.
                HungItemRehang.AfterBatch();
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixHungItemsFalling, e);
            }
        }

        /// <summary>
        /// After a saved game has been loaded.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveLoadManager), "LoadGame")]
        private static void AfterLoadGame()
        {
            try
            {
                HungItemRehang.AfterBatch();
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixHungItemsFalling, e);
            }
        }

        /// <summary>
        /// Before a hung item's physics step.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(HangableItem), "FixedUpdate")]
        private static void BeforeFixedUpdate(HangableItem __instance)
        {
            try
            {
                HungItemRehang.BeforeFirstPhysicsStep(__instance);
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixHungItemsFalling, e);
            }
        }

        /// <summary>
        /// Keeps triggers from dropping an item while it is hung.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(HangableItem), "OnTriggerEnter")]
        private static bool BeforeTriggerEnter(HangableItem __instance)
        {
            // Returning false skips the game's OnTriggerEnter. That happens only while the item is
            // hanging and the setting is on; every other case runs the original unchanged.
            return !__instance.IsHanging() || !FixGuard.IsOn(ModConfig.FixHungItemsFalling);
        }
    }
}
