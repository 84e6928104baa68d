/*
 * Four patches tie crate contents to the save cycle. After the game reads a save, its saved prefab
 * list goes to CrateContents.RepairSave. Before a save is written, before a boat caches its
 * current items and before a sinking boat caches them, CrateContents.MatchCrateParents runs. Every
 * patch catches its own failure and hands it to FixGuard.Stop under the crate setting, so the
 * exception does not reach the game's method.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    /// <summary>
    /// PROBLEM - Items stored in crates may fall out of them after loading.
    /// Method: the saved items are repaired after the save is read, and the items' crate parents
    /// are matched before the game is saved and before a boat caches its items.
    /// </summary>
    [HarmonyPatch]
    internal static class CrateContentsPatches
    {
        /// Where the save is read
        private const string ReadSaveMethod = "LoadNeeds";
        /// Where a boat caches the items it holds
        private const string CacheMethod = "CacheCurrentItems";

        /// <summary>
        /// All four methods must exist; with any one missing, none of the patches is applied, since
        /// Prepare answers for the whole class.
        /// </summary>
        private static bool Prepare()
        {
            bool found = AccessTools.Method(typeof(SaveLoadManager), ReadSaveMethod) != null
                && AccessTools.Method(typeof(SaveLoadManager), "SaveGame") != null
                && AccessTools.Method(typeof(BoatLocalItems), CacheMethod) != null
                && AccessTools.Method(typeof(BoatLocalItems), "CacheItemsOnSinking") != null;
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the save loading or boat caching members - the game may have updated. "
                    + "Items stored in crates may still fall out of them after loading.");
            }
            return found;
        }

        /// After the save is read
        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveLoadManager), ReadSaveMethod)]
        private static void AfterSaveRead(SaveContainer save)
        {
            try
            {
                // save is bound by name to LoadNeeds's parameter, and this runs after LoadNeeds,
                // so the repair works on the list the game just read.
                CrateContents.RepairSave(save.savedPrefabs);
            }
            catch (Exception failure)
            {
                FixGuard.Stop(ModConfig.FixItemsFallingOutOfCrates, failure);
            }
        }

        /// <summary>
        /// Before the game is saved
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(SaveLoadManager), "SaveGame")]
        private static void BeforeSaving()
        {
            try
            {
                // Matching parents before SaveGame means the save is written from matched parents.
                CrateContents.MatchCrateParents();
            }
            catch (Exception failure)
            {
                FixGuard.Stop(ModConfig.FixItemsFallingOutOfCrates, failure);
            }
        }

        /// <summary>
        /// Before a boat caches its current items
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(BoatLocalItems), CacheMethod)]
        private static void BeforeCaching()
        {
            try
            {
                // The same matching runs before caching, so the boat's cache is taken from matched
                // parents as well.
                CrateContents.MatchCrateParents();
            }
            catch (Exception failure)
            {
                FixGuard.Stop(ModConfig.FixItemsFallingOutOfCrates, failure);
            }
        }

        /// Before a sinking boat caches its items
        [HarmonyPrefix]
        [HarmonyPatch(typeof(BoatLocalItems), "CacheItemsOnSinking")]
        private static void BeforeSinking()
        {
            try
            {
                // Sinking takes its own caching method, so it needs its own prefix to get the same
                // matching.
                CrateContents.MatchCrateParents();
            }
            catch (Exception failure)
            {
                FixGuard.Stop(ModConfig.FixItemsFallingOutOfCrates, failure);
            }
        }
    }
}
