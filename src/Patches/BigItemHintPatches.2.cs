/*
 * Hooks the look UI so that BigItemHint can move the name and controls hint of big items after the
 * game shows them. Prepare skips both patches, with a warning, when either LookUI method or
 * GoPointer's lookUI field is missing. An exception in the look-text postfix stops the
 * rotation-center fix through FixGuard. The hold-text postfix calls BigItemHint without that
 * guard.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    [HarmonyPatch]
    internal static class BigItemHintPatches
    {
        private static bool Prepare()
        {
            var found =
                AccessTools.Method(typeof(LookUI), "ShowLookText") != null
                && AccessTools.Method(typeof(LookUI), "ShowHoldText") != null
                && AccessTools.Field(typeof(GoPointer), "lookUI") != null;
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the look text members - the game may have updated."
                    + " The name and controls hint of big items may still show at their base or edge."
                );
            }

            return found;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(LookUI), "ShowLookText")]
        private static void AfterShowLookText(LookUI __instance, GoPointerButton button)
        {
            try
            {
                BigItemHint.PlaceLookText(__instance, button);
            }
            catch (Exception e)
            {
                // Stops the same rotation-center fix that CenteredBigItemRotationPatch stops.
                FixGuard.Stop(ModConfig.FixRotationCenter, e);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(LookUI), "ShowHoldText")]
        private static void AfterShowHoldText(LookUI __instance, PickupableItem item)
        {
            BigItemHint.OnHoldTextShown(__instance, item);
        }
    }
}
