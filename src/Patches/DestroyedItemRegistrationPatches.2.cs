/*
 * Lets DestroyedItemRegistration see two events: an item being unregistered from saving, and an
 * item's OnDestroy. Prepare turns the whole class off when the runtime reports no support or any
 * member it relies on is missing. Both hooks are postfixes, so the game's own code has already
 * run. Any exception turns off the failed-saves fix through FixGuard instead of reaching the game.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    [HarmonyPatch]
    internal static class DestroyedItemRegistrationPatches
    {
        /// <summary>
        /// Used both by Prepare and by the patch attribute, so the member that is checked and the
        /// member that is patched are always the same.
        /// </summary>
        private const string DestroyMethod = "OnDestroy";

        private static bool Prepare()
        {
            // Getsaveable is only checked here and not patched; if it is missing, both patches are
            // still disabled.
            bool exists = DestroyedItemRegistration.IsSupported
                && AccessTools.Method(typeof(SaveablePrefab), nameof(SaveablePrefab.Unregister)) != null
                && AccessTools.Method(typeof(ShipItem), DestroyMethod) != null
                && AccessTools.Method(typeof(ShipItem), nameof(ShipItem.Getsaveable)) != null;
            if (!exists)
            {
                Plugin.Log.LogWarning("Could not find the item registration members - the game may " +
                                      "have updated. An item destroyed without being removed may still " +
                                      "stop saving.");
            }

            return exists;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveablePrefab), nameof(SaveablePrefab.Unregister))]
        private static void AfterUnregister(SaveablePrefab __instance)
        {
            try
            {
                // Runs after every Unregister call, so OnUnregistered sees the prefab once the
                // game has finished removing it.
                DestroyedItemRegistration.OnUnregistered(__instance);
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixFailedSavesAndLoads, e);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(ShipItem), DestroyMethod)]
        private static void AfterDestroy(ShipItem __instance)
        {
            try
            {
                DestroyedItemRegistration.OnDestroyed(__instance);
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixFailedSavesAndLoads, e);
            }
        }
    }
}
