/*
 * A prefix on the bilge pump's Update skips the game's update for a frame when time is paused, the
 * pump answers IsStickyClicked, and the bilge pump handle setting is on. Prepare leaves the patch
 * out, with a warning, when Update cannot be found, so the pump keeps the game's behaviour.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// WHILE YOU HOLD THE HANDLE - During a pause (Time.deltaTime == 0) with the handle held, the
    /// pump's update is skipped so the handle is not knocked off its axis.
    /// Only while the fix is ON - toggle it off and the game does what it always did
    /// </summary>
    [HarmonyPatch(typeof(BilgePump), "Update")]
    internal static class BilgePumpPausePatch
    {
        /// Checked when the game patches it: missing it, the game keeps its behaviour rather than
        /// the patch breaking startup
        private static bool Prepare()
        {
            bool found = AccessTools.Method(typeof(BilgePump), "Update") != null;
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the bilge pump update - the game may have updated. Pausing while "
                    + "holding a pump handle may still knock it off its axis.");
            }
            return found;
        }

        /// <summary>
        /// Returning false tells Harmony to skip the original Update, and the setting is read last,
        /// only in a paused frame with the handle clicked. A deltaTime of exactly 0 is required, so
        /// a slowed but running game still updates the pump.
        /// </summary>
        private static bool Prefix(BilgePump __instance)
        {
            // Skip the real update only during a real pause AND while YOU hold the handle
            return !(Time.deltaTime == 0f && __instance.IsStickyClicked()
                && FixGuard.IsOn(ModConfig.FixBilgePumpHandle));
        }
    }
}
