/*
 * Changes how IsGoodValid decides whether a good is within a warehouse yard. A transpiler finds
 * the method's Vector3.Distance call and feeds its result, together with the yard and the good,
 * into SaleDistance. SaleDistance's return value then stands in for the measured distance for the
 * rest of the method. It answers from the yard's bounds while the fix is on, and passes the
 * original distance through when the fix is off or has failed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    [HarmonyPatch(typeof(IslandMarketWarehouseArea), nameof(IslandMarketWarehouseArea.IsGoodValid))]
    internal static class WarehouseYardRangePatch
    {
        private const string ValidityMethod = "IsGoodValid";
        private const string Part = "the yard's bounds";

        private static readonly MethodInfo VanillaDistance = AccessTools.Method(
            typeof(UnityEngine.Vector3),
            nameof(UnityEngine.Vector3.Distance),
            new[] { typeof(UnityEngine.Vector3), typeof(UnityEngine.Vector3) });

        private static bool Prepare()
        {
            var ready = VanillaDistance != null &&
                AccessTools.Method(typeof(IslandMarketWarehouseArea), ValidityMethod, new[] { typeof(Good) }) != null;
            if (!ready)
            {
                Plugin.Log.LogWarning("Could not find the warehouse yard sale check - the game may have updated. " +
                    "Goods in the far part of a big warehouse yard may still not sell, and goods just outside a yard may still sell.");
            }

            return ready;
        }

        // The game measures once: the middle of the yard to the good. This takes that measurement and replaces it
        // with a check against the yard's own bounds.
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var codes = new List<CodeInstruction>(instructions);
            var call = codes.FindIndex(code => code.Calls(VanillaDistance));
            if (call < 0)
            {
                Plugin.Log.LogError("Could not find the market distance check in IslandMarketWarehouseArea.IsGoodValid - " +
                    "the game may have updated. Goods in the far part of a big warehouse yard may still not sell.");
                // Returning the instructions unchanged leaves the game's own check in place rather
                // than failing the patch.
                return codes;
            }

            // At this point the stack holds the float from Distance. ldarg.0 and ldarg.1 push the
            // yard instance and the good, which matches SaleDistance(float, yard, good). Its float
            // return takes the distance's place, so the code that follows sees the same stack
            // shape.
            codes.InsertRange(call + 1, new[]
            {
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Ldarg_1),
                new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(WarehouseYardRangePatch), nameof(SaleDistance)))
            });
            return codes;
        }

        // Distance 0 for a good inside the yard's bounds, infinity for one outside them.
        private static float SaleDistance(float distance, IslandMarketWarehouseArea yard, Good good)
        {
            // The setting and the stopped state are read on every call, so switching the fix off
            // in the settings takes effect without repatching.
            if (!FixGuard.IsOn(ModConfig.FixWarehouseYard, Part))
            {
                return distance;
            }

            try
            {
                return WarehouseYardGoods.IsInYard(yard, good) ? 0f : float.PositiveInfinity;
            }
            catch (Exception error) { FixGuard.Stop(ModConfig.FixWarehouseYard, Part, error); return distance; }
        }
    }
}
