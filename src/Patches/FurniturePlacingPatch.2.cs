/*
 * Lets a small item such as the charting kit be placed on a looked-at button that allows placing
 * items, by turning ShipItemInkSet.AllowOnItemClick's false into true. DeclaredMethod only finds
 * the method if ShipItemInkSet declares it itself.
 */
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    [HarmonyPatch]
    internal static class FurniturePlacingPatch
    {
        private static readonly System.Reflection.MethodInfo Target = AccessTools.DeclaredMethod(typeof(ShipItemInkSet), nameof(ShipItemInkSet.AllowOnItemClick));

        private static bool Prepare()
        {
            if (Target == null)
            {
                Plugin.Log.LogWarning("Could not find the charting kit click check - the game may have " +
                                      "updated. The charting kit may still not go on furniture.");
            }

            return Target != null;
        }

        private static System.Reflection.MethodBase TargetMethod()
        {
            return Target;
        }

        private static void Postfix(ShipItem __instance, GoPointerButton lookedAtButton,
            ref bool __result)
        {
            // The game's answer is kept whenever it already allows the click, the item is big, no
            // button is looked at, the button forbids placing, or the fix is off. For example, a
            // small kit looking at a placing-allowed button returns true.
            if (__result || __instance.big || lookedAtButton == null ||
                !lookedAtButton.allowPlacingItems || !FixGuard.IsOn(ModConfig.FixChartingKitPlacement))
            {
                return;
            }

            __result = true;
        }
    }
}
