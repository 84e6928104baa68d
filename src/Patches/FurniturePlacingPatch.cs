/*
 * Widens the charting kit's click check so that it can be placed on furniture. A postfix on
 * ShipItemInkSet.AllowOnItemClick turns a false result into true when the item is not big, the
 * button being looked at allows placing items, and the fix is on.
 */
using System.Reflection;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    [HarmonyPatch]
    internal static class FurniturePlacingPatch
    {
        /// <summary>
        /// DeclaredMethod finds the method only when ShipItemInkSet declares it itself; an
        /// inherited method gives null, and the patch is then skipped.
        /// </summary>
        private static readonly MethodInfo Target =
            AccessTools.DeclaredMethod(typeof(ShipItemInkSet), nameof(ShipItemInkSet.AllowOnItemClick));

        private static bool Prepare()
        {
            if (Target == null)
                Plugin.Log.LogWarning("Could not find the charting kit click check - the game may have updated. " +
                                      "The charting kit may still not go on furniture.");

            return Target != null;
        }

        private static MethodBase TargetMethod()
        {
            return Target;
        }

        /// <summary>
        /// A true result is never changed to false, so this can only add places where the kit may
        /// go.
        /// </summary>
        private static void Postfix(ShipItem __instance, GoPointerButton lookedAtButton, ref bool __result)
        {
            if (!__result && !__instance.big && lookedAtButton != null && lookedAtButton.allowPlacingItems &&
                FixGuard.IsOn(ModConfig.FixChartingKitPlacement))
                __result = true;
        }
    }
}
