/*
 * Keeps crate contents consistent. After a save is read, CrateContents.RepairSave works on the
 * list of saved prefabs. Before the game saves, caches a boat's items, or caches them on sinking,
 * MatchCrateParents runs, so the stored items' parent data is brought in line at each point where
 * item state is written out. Any failure stops the crate fix.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    [HarmonyPatch]
    internal static class CrateContentsPatches
    {
        private const string ReadSaveMethod = nameof(SaveLoadManager.LoadNeeds);
        private const string CacheMethod = nameof(BoatLocalItems.CacheCurrentItems);

        private static bool Prepare()
        {
            // LoadNeeds is looked up here without parameter types, while FailedLoadPatches pins
            // the SaveContainer overload.
            bool exists = AccessTools.Method(typeof(SaveLoadManager), ReadSaveMethod) != null
                && AccessTools.Method(typeof(SaveLoadManager), nameof(SaveLoadManager.SaveGame)) != null
                && AccessTools.Method(typeof(BoatLocalItems), CacheMethod) != null
                && AccessTools.Method(typeof(BoatLocalItems), nameof(BoatLocalItems.CacheItemsOnSinking)) != null;
            if (!exists)
            {
                Plugin.Log.LogWarning("Could not find the save loading or boat caching members - the " +
                                      "game may have updated. Items stored in crates may still fall " +
                                      "out of them after loading.");
            }

            return exists;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveLoadManager), ReadSaveMethod)]
        private static void AfterSaveRead(SaveContainer save)
        {
            try
            {
                CrateContents.RepairSave(save.savedPrefabs);
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixItemsFallingOutOfCrates, e);
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(SaveLoadManager), nameof(SaveLoadManager.SaveGame))]
        private static void BeforeSaving()
        {
            try
            {
                CrateContents.MatchCrateParents();
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixItemsFallingOutOfCrates, e);
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(BoatLocalItems), CacheMethod)]
        private static void BeforeCaching()
        {
            try
            {
                CrateContents.MatchCrateParents();
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixItemsFallingOutOfCrates, e);
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(BoatLocalItems), nameof(BoatLocalItems.CacheItemsOnSinking))]
        private static void BeforeSinking()
        {
            try
            {
                CrateContents.MatchCrateParents();
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixItemsFallingOutOfCrates, e);
            }
        }
    }
}
