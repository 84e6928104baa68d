/*
 * Skips the bilge pump's update on frames where game time does not advance while the pump is
 * sticky-clicked, so a held handle is not moved then. Prepare warns and drops the patch if the
 * update method is missing.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Patches
{
    [HarmonyPatch(typeof(BilgePump), "Update")]
    internal static class BilgePumpPausePatch
    {
        private static bool Prepare()
        {
            var found = AccessTools.Method(typeof(BilgePump), "Update") != null;
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the bilge pump update - the game may have updated."
                    + " Pausing while holding a pump handle may still knock it off its axis."
                );
            }

            return found;
        }

        private static bool Prefix(BilgePump __instance)
        {
            // Returning true runs the game's update. It is skipped only when all three hold: zero
            // delta time, the pump is sticky-clicked and the fix is on.
            return Time.deltaTime != 0f || !__instance.IsStickyClicked() || !FixGuard.IsOn(ModConfig.FixBilgePumpHandle);
        }
    }
}
