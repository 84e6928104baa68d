/*
 * Two postfixes on the look UI hand each shown look text or hold text to BigItemHint, which places
 * it again. Prepare leaves both patches out, with a warning, when either text method or the
 * pointer's lookUI field is missing; the field is not touched here but is checked with them, since
 * Prepare answers for the whole class.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    /// <summary>
    /// THE NAME AND THE CONTROLS ARE PUT WHERE THE ITEM IS - The name and the controls hint of
    /// big items are placed again after the look UI has shown them, instead of at their base or edge.
    /// </summary>
    [HarmonyPatch]
    internal static class BigItemHintPatches
    {
        private static bool Prepare()
        {
            bool found =
                AccessTools.Method(typeof(LookUI), "ShowLookText") != null &&
                AccessTools.Method(typeof(LookUI), "ShowHoldText") != null &&
                AccessTools.Field(typeof(GoPointer), "lookUI") != null;
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the look text members - the game may have updated. The name "
                    + "and controls hint of big items may still show at their base or edge.");
            }
            return found;
        }

        /// <summary>
        /// After the look text of a pointed-at button is shown.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(LookUI), "ShowLookText")]
        private static void AfterShowLookText(LookUI __instance, GoPointerButton button)
        {
            try
            {
                // The button parameter is bound by name to ShowLookText's argument; a failure here
                // goes to FixGuard.Stop under the rotation center setting, the same setting the
                // held item patches use.
                BigItemHint.PlaceLookText(__instance, button);
            }
            catch (System.Exception failure)
            {
                FixGuard.Stop(ModConfig.FixRotationCenter, failure);
            }
        }

        /// <summary>
        /// After the hold text of a held item is shown.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(LookUI), "ShowHoldText")]
        private static void AfterShowHoldText(LookUI __instance, PickupableItem item)
        {
            // The item parameter is bound by name to the argument of ShowHoldText.
            BigItemHint.OnHoldTextShown(__instance, item);
        }
    }
}
