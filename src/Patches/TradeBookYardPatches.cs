/*
 * Prunes a warehouse yard's goods list and rebuilds its market's currentPlayerGoods counts from
 * what is left. A prefix on ValidateList removes goods that are destroyed, have no ShipItem, or
 * sit in an inventory slot, and recounts only when something was removed. A prefix on
 * EconomyUI.OpenUI calls the opening market's ValidateList, which runs that prune too. Both check
 * the warehouse yard switch first and stop that fix on error.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>Keeps the trade book's sell-from-cart choice pointed at goods actually waiting in the warehouse yard.</summary>
    /// <remarks>
    /// Goods that were destroyed or have gone into an inventory slot are dropped from the yard's
    /// list, and the yard's good counts are taken again from what is left. The yard is checked
    /// whenever the trade book opens.
    /// </remarks>
    [HarmonyPatch]
    internal static class TradeBookYardPatches
    {
        /// <summary>
        /// Slot value that means the item is in no inventory slot.
        /// </summary>
        private const int NoSlot = -1;
        /// <summary>
        /// Out of range for every counts array, so goods without a SaveablePrefab are never
        /// counted.
        /// </summary>
        private const int NoGood = -1;

        /// <summary>Stops patching, with a warning, when the game has renamed or retyped what the recount reads.</summary>
        private static bool Prepare()
        {
            // Field types are compared too, since the prefix takes goodsInArea and market by
            // injected name; ?. turns a missing field into a failed check.
            bool found = AccessTools.Method(typeof(IslandMarketWarehouseArea), "ValidateList") != null
                && AccessTools.Field(typeof(IslandMarketWarehouseArea), "goodsInArea")?.FieldType == typeof(List<Good>)
                && AccessTools.Field(typeof(IslandMarketWarehouseArea), "market")?.FieldType == typeof(IslandMarket)
                && AccessTools.Method(typeof(EconomyUI), "OpenUI") != null
                && AccessTools.Method(typeof(IslandMarket), "GetWarehouseArea") != null;
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the warehouse yard members - the game may have updated. The trade book may still sell goods from the cart.");
            }
            return found;
        }

        /// <summary>Drops goods that have left the yard, and counts the rest again when any were dropped.</summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(IslandMarketWarehouseArea), "ValidateList")]
        private static void BeforeValidateList(List<Good> ___goodsInArea, IslandMarket ___market)
        {
            if (___goodsInArea == null || ___market == null || !FixGuard.IsOn(ModConfig.FixWarehouseYard))
            {
                return;
            }
            try
            {
                // RemoveAll returns how many were dropped; zero leaves the counts untouched.
                if (___goodsInArea.RemoveAll(IsGone) > 0)
                {
                    Recount(___goodsInArea, ___market.currentPlayerGoods);
                }
            }
            catch (Exception error)
            {
                FixGuard.Stop(ModConfig.FixWarehouseYard, error);
            }
        }

        // Checks the market's yard before the trade book opens, so its counts are current.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(EconomyUI), "OpenUI")]
        private static void BeforeOpenUI(IslandMarket islandMarket)
        {
            if (islandMarket == null || !FixGuard.IsOn(ModConfig.FixWarehouseYard))
            {
                return;
            }
            try
            {
                IslandMarketWarehouseArea area = islandMarket.GetWarehouseArea();
                if (area != null)
                {
                    // Runs the game's ValidateList, and with it the BeforeValidateList prefix
                    // above.
                    area.ValidateList();
                }
            }
            catch (Exception error)
            {
                FixGuard.Stop(ModConfig.FixWarehouseYard, error);
            }
        }

        // A good is gone once destroyed, when it is no ship item, or once it sits in an inventory slot.
        private static bool IsGone(Good good)
        {
            // Unity's overloaded == makes a destroyed Good compare equal to null here as well.
            if (good == null)
            {
                return true;
            }
            ShipItem item = good.GetComponent<ShipItem>();
            // Any slot other than -1 counts as gone.
            return item == null || item.GetCurrentInventorySlot() != NoSlot;
        }

        private static void Recount(List<Good> goods, int[] counts)
        {
            // The market's own array is cleared and refilled in place, so every good type not in
            // the yard ends at 0.
            Array.Clear(counts, 0, counts.Length);
            foreach (Good good in goods)
            {
                SaveablePrefab prefab = good.GetComponent<SaveablePrefab>();
                // Goods mapped to an index outside the array are skipped: two goods mapping to 4
                // in a 10-entry array leave counts[4] at 2, and one mapping to 12 adds nothing.
                int index = prefab != null ? PrefabsDirectory.ItemToGoodIndex(prefab.prefabIndex) : NoGood;
                if (index >= 0 && index < counts.Length)
                {
                    counts[index]++;
                }
            }
        }
    }
}
