/*
 * A first-priority prefix on SaveLoadManager.LoadModData walks every Port and finds its
 * IslandMarket. Where the knownPrices entry at the market's own port index is null, it puts a new
 * empty PriceReport there. This runs on every load; repaired markets are counted to SaveRepair and
 * named together in one warning.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using System;
using System.Collections.Generic;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Keeps every port sellable and buyable through the trade book. Saves could have no price report
    /// of their own for a port's market; an empty one is made for each such market on every save loaded.
    /// </summary>
    [HarmonyPatch(typeof(SaveLoadManager), "LoadModData")]
    internal static class TradeBookTradingPatch
    {
        const string ModDataMethod = "LoadModData";

        static bool Prepare()
        {
            // The knownPrices and ports checks cover the members RepairOwnReports reads directly.
            var found = AccessTools.Method(typeof(SaveLoadManager), ModDataMethod) != null &&
                        AccessTools.Field(typeof(IslandMarket), "knownPrices") != null &&
                        AccessTools.Field(typeof(Port), "ports") != null;
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the market price reports - the game may have updated. Buying and selling through the trade book may still only change the price at some ports.");
            }
            return found;
        }

        /// <summary>
        /// Made before the saved mod data is read, so every market has its own report in place.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        static void Prefix()
        {
            // With no port list yet there is nothing to walk, so the prefix returns before the
            // try.
            if (Port.ports == null || !FixGuard.IsOn(ModConfig.FixTradeBookTrading)) return;

            try
            {
                RepairOwnReports();
            }
            catch (Exception error)
            {
                FixGuard.Stop(ModConfig.FixTradeBookTrading, error);
            }
        }

        private static void RepairOwnReports()
        {
            var repaired = new List<string>();
            foreach (Port port in Port.ports)
            {
                IslandMarket market = port != null ? port.GetComponent<IslandMarket>() : null;
                // Ports without an IslandMarket component, and markets without a price array, are
                // skipped.
                if (market == null || market.knownPrices == null) continue;

                int portIndex = market.GetPortIndex();
                // The port index must fall inside knownPrices; for example, index 5 in an array of
                // length 5 is skipped, not written.
                if (portIndex < 0 || portIndex >= market.knownPrices.Length) continue;
                // An existing report is never replaced; only null entries are filled.
                if (market.knownPrices[portIndex] != null) continue;

                market.knownPrices[portIndex] = new PriceReport();
                repaired.Add(market.GetPortName());
            }

            // Nothing is reported or logged when every market already had its own report.
            if (repaired.Count == 0) return;

            SaveRepair.ReportRepairedMarkets(repaired.Count);
            Plugin.Log.LogWarning(string.Format(
                "Made an empty price report for the market of {0}, which had none of its own in the save.",
                string.Join(", ", repaired.ToArray())));
        }
    }
}
