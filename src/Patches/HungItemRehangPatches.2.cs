/*
 * Connects the game's load and hook events to HungItemRehang. Each loaded SaveablePrefab is passed
 * to OnLoaded with its save data. BoatLocalItems.SpawnCachedItems and SaveLoadManager.LoadGame
 * both end by calling AfterBatch, so both load routes finish the same way. Each HangableItem's
 * FixedUpdate first calls BeforeFirstPhysicsStep. OnTriggerEnter is skipped for items that already
 * hang.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    // Patches item loading and the hooks' triggers so hung items stay on their hooks
    // after loading.
    [HarmonyPatch]
    static class HungItemRehangPatches
    {
        static bool Prepare()
        {
            // HungItemRehang.IsSupported is checked together with the five methods, so the whole
            // class is skipped if any of them is missing.
            var found = HungItemRehang.IsSupported
                     && AccessTools.Method(typeof(SaveablePrefab), "Load") != null
                     && AccessTools.Method(typeof(BoatLocalItems), "SpawnCachedItems") != null
                     && AccessTools.Method(typeof(SaveLoadManager), "LoadGame") != null
                     && AccessTools.Method(typeof(HangableItem), "FixedUpdate") != null
                     && AccessTools.Method(typeof(HangableItem), "OnTriggerEnter") != null;
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the item loading or hook members - the game may have updated. " +
                    "Items may still fall from hooks after loading.");
            }
            return found;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveablePrefab), "Load")]
        static void AfterLoad(SaveablePrefab __instance, SavePrefabData data)
        {
            HungItemRehang.OnLoaded(__instance, data);
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(BoatLocalItems), "SpawnCachedItems")]
        static void AfterSpawnCachedItems()
        {
            HungItemRehang.AfterBatch();
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveLoadManager), "LoadGame")]
        static void AfterLoadGame()
        {
            HungItemRehang.AfterBatch();
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(HangableItem), "FixedUpdate")]
        static void BeforeFixedUpdate(HangableItem __instance)
        {
            HungItemRehang.BeforeFirstPhysicsStep(__instance);
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(HangableItem), "OnTriggerEnter")]
        static bool BeforeTriggerEnter(HangableItem __instance)
        {
            // Returns false, which skips the game's OnTriggerEnter, only when the item already
            // hangs and the setting is on. In every other case the original runs.
            return !__instance.IsHanging() || !ModConfig.FixHungItemsFalling.Value;
        }
    }
}
