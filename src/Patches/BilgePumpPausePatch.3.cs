using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Skips the bilge pump's update while the game is paused and its handle is held, so the
    /// handle is not knocked off its axis.
    /// </summary>
    [HarmonyPatch(typeof(BilgePump), "Update")]
    internal static class BilgePumpPausePatch
    {
        private static bool Prepare()
        {
            var found = AccessTools.Method(typeof(BilgePump), "Update") != null;
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the bilge pump update - the game may have updated. " +
                    "Pausing while holding a pump handle may still knock it off its axis.");
            }

            return found;
        }

        private static bool Prefix(BilgePump __instance)
        {
            return Time.deltaTime != 0f || !__instance.IsStickyClicked() || !ModConfig.FixBilgePumpHandle.Value;
        }
    }
}
