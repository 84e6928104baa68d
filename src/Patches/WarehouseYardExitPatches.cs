/*
 * Feeds the warehouse yard tracker from three game events: a collider entering a yard's trigger, a
 * collider leaving it, and an item being put into a cargo carrier. Each postfix runs after the
 * game's own handler and passes the event to WarehouseYardGoods, so a good placed in the cart can
 * stop counting for its yard. An error in any of the three turns off the whole warehouse yard fix
 * for the session, not just one part of it.
 */
using System;
using System.Reflection.Emit;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    [HarmonyPatch]
    internal static class WarehouseYardExitPatches
    {
        private static bool Prepare()
        {
            var ready = WarehouseYardGoods.IsSupported &&
                AccessTools.Method(typeof(IslandMarketWarehouseArea), "OnTriggerEnter", new[] { typeof(UnityEngine.Collider) }) != null &&
                AccessTools.Method(typeof(ShipItem), nameof(ShipItem.InsertIntoCargoCarrier)) != null;

            if (!ready)
            {
                Plugin.Log.LogWarning("Could not find the warehouse yard triggers - the game may have updated. " +
                    "Goods put into the cart may still be counted in the warehouse yard.");
            }

            return ready;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(IslandMarketWarehouseArea), "OnTriggerEnter")]
        private static void AfterTriggerEnter(IslandMarketWarehouseArea __instance, UnityEngine.Collider other)
        {
            try { WarehouseYardGoods.OnEnteredYard(__instance, other); }
            catch (Exception error) { FixGuard.Stop(ModConfig.FixWarehouseYard, error); }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(IslandMarketWarehouseArea), "OnTriggerExit")]
        private static void AfterTriggerExit(IslandMarketWarehouseArea __instance, UnityEngine.Collider other)
        {
            try { WarehouseYardGoods.OnLeftYard(__instance, other); }
            catch (Exception error) { FixGuard.Stop(ModConfig.FixWarehouseYard, error); }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(ShipItem), nameof(ShipItem.InsertIntoCargoCarrier))]
        private static void AfterInsertIntoCargoCarrier(ShipItem __instance)
        {
            // As a postfix this runs after the insert, so the good is already in the cart when the
            // tracker hears about it.
            try { WarehouseYardGoods.OnEnteredCart(__instance); }
            catch (Exception error) { FixGuard.Stop(ModConfig.FixWarehouseYard, error); }
        }
    }
}
