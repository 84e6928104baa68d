/*
 * Two prefixes keep IslandMarketWarehouseArea's goodsInArea list and the market's
 * currentPlayerGoods counts in step. Before ValidateList, entries that are null, lack a ShipItem
 * or sit in an inventory slot are removed, and if any were removed the per-good counts are rebuilt
 * from what is left. Before EconomyUI.OpenUI the market's warehouse area is validated, which runs
 * the first prefix as well, so the trade book opens on a pruned list.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Keeps a market's warehouse yard list in step with the goods actually there. Goods that are gone
    /// or sit in an inventory slot are taken off the list before it is validated, and the player's goods
    /// at that market are counted again; the yard is also validated when the trade book opens.
    /// </summary>
    [HarmonyPatch]
    internal static class TradeBookYardPatches
    {
        /// <summary>
        /// The slot value IsGone treats as lying in the yard; any other slot counts as gone.
        /// </summary>
        private const int NoSlot = -1;
        /// <summary>
        /// Marks a good whose prefab is missing; being negative, it fails the range test in Recount
        /// and is not counted.
        /// </summary>
        private const int NoGood = -1;

        static bool Prepare()
        {
            // With ?. a missing field compares null against the type, so a missing field and a
            // field of the wrong type both fail.
            bool found = AccessTools.Method(typeof(IslandMarketWarehouseArea), "ValidateList") != null &&
                        AccessTools.Field(typeof(IslandMarketWarehouseArea), "goodsInArea")?.FieldType == typeof(List<Good>) &&
                        AccessTools.Field(typeof(IslandMarketWarehouseArea), "market")?.FieldType == typeof(IslandMarket) &&
                        AccessTools.Method(typeof(EconomyUI), "OpenUI") != null &&
                        AccessTools.Method(typeof(IslandMarket), "GetWarehouseArea") != null;
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the warehouse yard members - the game may have updated. The trade book may still sell goods from the cart.");
            }
            return found;
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(IslandMarketWarehouseArea), "ValidateList")]
        private static void BeforeValidateList(List<Good> ___goodsInArea, IslandMarket ___market)
        {
            if (___goodsInArea == null || ___market == null) return;
            if (!FixGuard.IsOn(ModConfig.FixWarehouseYard)) return;

            try
            {
                // RemoveAll returns how many entries it removed, and the counts are rebuilt only
                // when that is above zero, so an unchanged list leaves currentPlayerGoods as it
                // was.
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

        [HarmonyPrefix]
        [HarmonyPatch(typeof(EconomyUI), "OpenUI")]
        private static void BeforeOpenUI(IslandMarket islandMarket)
        {
            if (islandMarket == null || !FixGuard.IsOn(ModConfig.FixWarehouseYard)) return;

            try
            {
                var yard = islandMarket.GetWarehouseArea();
                if (yard != null)
                {
                    // Calling the game's ValidateList also triggers BeforeValidateList, so the
                    // pruning and recount happen here too.
                    yard.ValidateList();
                }
            }
            catch (Exception error)
            {
                FixGuard.Stop(ModConfig.FixWarehouseYard, error);
            }
        }

        private static bool IsGone(Good good)
        {
            if (good == null) return true;

            var item = good.GetComponent<ShipItem>();
            // A good counts as gone when it has no ShipItem or its slot is anything but NoSlot,
            // such as slot 0 of an inventory.
            return item == null || item.GetCurrentInventorySlot() != NoSlot;
        }

        private static void Recount(List<Good> goods, int[] counts)
        {
            // Every count is zeroed first, so types no longer in the list end at zero. For
            // example, three goods that map to index 2 and one that maps to 7 give counts[2] = 3
            // and counts[7] = 1, with all others 0.
            Array.Clear(counts, 0, counts.Length);
            foreach (Good good in goods)
            {
                var prefab = good.GetComponent<SaveablePrefab>();
                // ItemToGoodIndex turns the prefab index into a position in counts; results
                // outside the array are not counted.
                int goodType = prefab != null ? PrefabsDirectory.ItemToGoodIndex(prefab.prefabIndex) : NoGood;
                if (goodType >= 0 && goodType < counts.Length)
                {
                    counts[goodType]++;
                }
            }
        }
    }
}
