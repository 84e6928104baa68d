/*
 * Keeps hangable items on their hooks across a load, and keeps stoves from taking hanging pots and
 * kettles. After each SaveablePrefab.Load, HungItemRehang.OnLoaded receives the item and its save
 * data. When BoatLocalItems.SpawnCachedItems or SaveLoadManager.LoadGame finishes,
 * HungItemRehang.AfterBatch runs. Each HangableItem then passes through
 * HungItemRehang.BeforeFirstPhysicsStep before its FixedUpdate. A hanging item's trigger entries
 * are cancelled, and a stove with no food ignores colliders whose HangableItem is hanging. Every
 * hook passes its exceptions to FixGuard.Stop together with its setting.
 */
using System;
using System.Reflection.Emit;
using BepInEx.Configuration;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    [HarmonyPatch]
    internal static class HungItemRehangPatches
    {
        /// <summary>
        /// Harmony calls this before patching the class, and returning false skips every patch in
        /// it. HungItemRehang.IsSupported and all five target methods must therefore be present, or
        /// none of the hooks apply.
        /// </summary>
        private static bool Prepare()
        {
            bool supported = HungItemRehang.IsSupported
                && AccessTools.Method(typeof(SaveablePrefab), "Load") != null
                && AccessTools.Method(typeof(BoatLocalItems), "SpawnCachedItems") != null
                && AccessTools.Method(typeof(SaveLoadManager), "LoadGame") != null
                && AccessTools.Method(typeof(HangableItem), "FixedUpdate") != null
                && AccessTools.Method(typeof(HangableItem), "OnTriggerEnter") != null;
            if (!supported)
            {
                Plugin.Log.LogWarning("Could not find the item loading or hook members - the game may have updated. "
                    + "Items may still fall from hooks after loading.");
            }
            return supported;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveablePrefab), nameof(SaveablePrefab.Load))]
        private static void AfterLoad(SaveablePrefab __instance, SavePrefabData data)
        {
            try { HungItemRehang.OnLoaded(__instance, data); }
            catch (Exception e) { FixGuard.Stop(ModConfig.FixHungItemsFalling, e); }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(BoatLocalItems), nameof(BoatLocalItems.SpawnCachedItems))]
        private static void AfterSpawnCachedItems()
        {
            // Runs after every cached boat item has been spawned, so it follows the Load postfix
            // calls for that whole batch.
            try { HungItemRehang.AfterBatch(); }
            catch (Exception e) { FixGuard.Stop(ModConfig.FixHungItemsFalling, e); }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveLoadManager), nameof(SaveLoadManager.LoadGame))]
        private static void AfterLoadGame()
        {
            // A game load is a second place where a batch of items finishes loading, so AfterBatch
            // runs here as well.
            try { HungItemRehang.AfterBatch(); }
            catch (Exception e) { FixGuard.Stop(ModConfig.FixHungItemsFalling, e); }
        }

        // Before the item does its first falling step.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(HangableItem), nameof(HangableItem.FixedUpdate))]
        private static void BeforeFixedUpdate(HangableItem __instance)
        {
            try { HungItemRehang.BeforeFirstPhysicsStep(__instance); }
            catch (Exception e) { FixGuard.Stop(ModConfig.FixHungItemsFalling, e); }
        }

        // The vanilla drop-off starts from here. Returning false keeps the item on its
        // hook; switching the fix off restores the vanilla drop-off at once.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(HangableItem), nameof(HangableItem.OnTriggerEnter))]
        private static bool BeforeTriggerEnter(HangableItem __instance)
        {
            // The game's method is skipped only for a hanging item with the setting on. For
            // example, a hanging item with the setting off gives !true || !false = true, so the
            // game's drop-off still runs.
            return !__instance.IsHanging() || !FixGuard.IsOn(ModConfig.FixHungItemsFalling);
        }
    }

    // A stove takes pots and kettles hanging above it. Vanilla continues when the
    // stove already holds food.
    [HarmonyPatch(typeof(StoveCookTrigger), nameof(StoveCookTrigger.OnTriggerEnter))]
    internal static class HungStoveItemsPatch
    {
        private static bool Prepare()
        {
            // IsHanging is required here because the prefix calls it on every HangableItem that
            // enters the stove trigger.
            bool supported = AccessTools.Method(typeof(StoveCookTrigger), nameof(StoveCookTrigger.OnTriggerEnter)) != null
                && AccessTools.Method(typeof(HangableItem), nameof(HangableItem.IsHanging)) != null;
            if (!supported)
            {
                Plugin.Log.LogWarning("Could not find the stove cook trigger or hung items - the game may have updated. "
                    + "Stoves may still take pots and kettles hanging above them.");
            }
            return supported;
        }

        private static bool Prefix(StoveCookTrigger __instance, Collider other)
        {
            // If the stove already holds food, or the setting is off, the game's method runs
            // unchanged.
            if (__instance.currentFood != null || !FixGuard.IsOn(ModConfig.FixStovesTakingHungItems))
            {
                return true;
            }
            try
            {
                HangableItem item = other.GetComponent<HangableItem>();
                // Returning false skips the game's method, so a hanging pot is not taken. A
                // collider with no HangableItem, or one that is not hanging, goes through.
                return item == null || !item.IsHanging();
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixStovesTakingHungItems, e);
                // If anything fails, the game's method still runs, so the stove keeps taking food.
                return true;
            }
        }
    }
}
