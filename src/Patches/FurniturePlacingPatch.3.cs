using System.Reflection;
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    // Patches ShipItemInkSet.AllowOnItemClick(), the check the game makes when
    // another item is pointed at while the charting kit is held, so the kit can also
    // go onto a looked-at button that allows placing items, such as furniture.
    [HarmonyPatch]
    static class FurniturePlacingPatch
    {
        static readonly MethodInfo Target = AccessTools.DeclaredMethod(typeof(ShipItemInkSet), "AllowOnItemClick");

        static bool Prepare()
        {
            if (Target == null)
            {
                Plugin.Log.LogWarning("Could not find the charting kit click check - the game may have updated. " +
                    "The charting kit may still not go on furniture.");
            }
            return Target != null;
        }

        static MethodBase TargetMethod()
        {
            return Target;
        }

        static void Postfix(ShipItem __instance, GoPointerButton lookedAtButton, ref bool __result)
        {
            if (__result) return;
            if (__instance.big) return;
            if (lookedAtButton == null) return;
            if (!lookedAtButton.allowPlacingItems) return;
            if (!ModConfig.FixChartingKitPlacement.Value) return;
            __result = true;
        }
    }
}
