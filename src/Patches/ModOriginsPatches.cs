/*
 * Records which prefabs are the game's own and which objects are added later, so ModOrigins can
 * name the mod behind a setup that fails.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    // Where each mod's prefabs come from, so one that fails its setup is blamed by name.
    [HarmonyPatch]
    internal static class ModOriginsPatches
    {
        // Before the game's own items take their place in the directory.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(PrefabsDirectory), nameof(PrefabsDirectory.Start))]
        [HarmonyPriority(Priority.First)]
        private static void BeforeDirectoryStart(PrefabsDirectory __instance)
        {
            // Priority.First reads the directory before any other Start prefix runs, so entries
            // those prefixes add are not counted as the game's own.
            ModOrigins.RememberGameItems(__instance.directory);
        }

        // Right after a prefab is cloned, while its mod is still running.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(SaveLoadManager), nameof(SaveLoadManager.AddObject))]
        private static void BeforeObjectAdded(SaveableObject obj)
        {
            // Objects are recorded only while ModConfig.FixFailedLoads is on. Objects added while
            // it is off are not recorded.
            if (FixGuard.IsOn(ModConfig.FixFailedLoads))
            {
                ModOrigins.OnObjectAdded(obj);
            }
        }
    }
}
