/*
 * Two postfixes follow saved items. After SaveablePrefab.Unregister the prefab goes to
 * DestroyedItemRegistration.OnUnregistered, and after ShipItem.OnDestroy the item goes to
 * OnDestroyed. Failures in either are handed to FixGuard.Stop under the failed saves setting
 * instead of reaching the game.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    /// <summary>
    /// An item destroyed without being removed from the save registration could stop the game
    /// from saving; unregistering and destruction of items are followed so this is handled.
    /// </summary>
    [HarmonyPatch]
    internal static class DestroyedItemRegistrationPatches
    {
        private const string DestroyMethod = "OnDestroy";

        /// <summary>
        /// Missing any member, the patch is left out rather than failing to load.
        /// </summary>
        private static bool Prepare()
        {
            // DestroyedItemRegistration.IsSupported is read first; Getsaveable is not patched here
            // but must also exist, or both patches are left out.
            bool found = DestroyedItemRegistration.IsSupported
                && AccessTools.Method(typeof(SaveablePrefab), "Unregister") != null
                && AccessTools.Method(typeof(ShipItem), DestroyMethod) != null
                && AccessTools.Method(typeof(ShipItem), "Getsaveable") != null;
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the item registration members - the game may have updated. An item "
                    + "destroyed without being removed may still stop saving.");
            }
            return found;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveablePrefab), "Unregister")]
        private static void AfterUnregister(SaveablePrefab __instance)
        {
            try
            {
                // Runs after every Unregister, whether or not the item is being destroyed.
                DestroyedItemRegistration.OnUnregistered(__instance);
            }
            catch (Exception failure)
            {
                FixGuard.Stop(ModConfig.FixFailedSaves, failure);
            }
        }

        /// <summary>
        /// AFTER the game's own destruction.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(ShipItem), DestroyMethod)]
        private static void AfterDestroy(ShipItem __instance)
        {
            try
            {
                // Running after OnDestroy, the game's own OnDestroy for the item has finished when
                // OnDestroyed is called.
                DestroyedItemRegistration.OnDestroyed(__instance);
            }
            catch (Exception failure)
            {
                FixGuard.Stop(ModConfig.FixFailedSaves, failure);
            }
        }
    }
}
