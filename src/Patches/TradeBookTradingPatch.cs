/*
 * Gives markets back their own price report before the save's mod data is read. Each Port in
 * Port.ports whose IslandMarket has a knownPrices array but a null entry at its own port index
 * gets an empty PriceReport there. The prefix runs first among prefixes and only while the trade
 * book fix is on, and an error stops that fix. The repaired markets are counted to SaveRepair and
 * named in one log warning.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    /// <summary>Keeps a port's market usable in the trade book when its price report is missing from the save.</summary>
    /// <remarks>
    /// Before the game loads its mod data, each market that has no price report for its own
    /// port is given an empty one.
    /// </remarks>
    [HarmonyPatch(typeof(SaveLoadManager), "LoadModData")]
    internal static class TradeBookTradingPatch
    {
        private const string ModDataMethod = "LoadModData";

        /// <summary>Stops patching, with a warning, when the game has renamed or retyped what the repair reads.</summary>
        private static bool Prepare()
        {
            bool found = AccessTools.Method(typeof(SaveLoadManager), ModDataMethod) != null
                && AccessTools.Field(typeof(IslandMarket), "knownPrices") != null
                && AccessTools.Field(typeof(Port), "ports") != null;
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the market price reports - the game may have updated. Buying and selling through the trade book may still only change the price at some ports.");
            }
            return found;
        }

        /// <summary>Repairs the ports' own-market reports before the mod data is loaded.</summary>
        [HarmonyPriority(Priority.First)]
        private static void Prefix()
        {
            // A null port list leaves nothing to repair; the prefix returns nothing, so the game's
            // LoadModData runs in every case.
            if (Port.ports == null || !FixGuard.IsOn(ModConfig.FixTradeBookTrading))
            {
                return;
            }
            try
            {
                RepairOwnReports();
            }
            catch (System.Exception error)
            {
                FixGuard.Stop(ModConfig.FixTradeBookTrading, error);
            }
        }

        private static void RepairOwnReports()
        {
            System.Collections.Generic.List<string> repaired = new System.Collections.Generic.List<string>();
            foreach (Port harbour in Port.ports)
            {
                // Null ports, ports without an IslandMarket and markets with no price array are
                // passed over.
                IslandMarket market = harbour != null ? harbour.GetComponent<IslandMarket>() : null;
                if (market == null || market.knownPrices == null)
                {
                    continue;
                }
                int ownPort = market.GetPortIndex();
                // An index outside the array, or an entry already set, is left alone: with a
                // two-entry array, index 2 is skipped, and index 1 is filled only if it is null.
                if (ownPort < 0 || ownPort >= market.knownPrices.Length || market.knownPrices[ownPort] != null)
                {
                    continue;
                }
                // An empty report stands in for the missing one.
                market.knownPrices[ownPort] = new PriceReport();
                repaired.Add(market.GetPortName());
            }
            // Nothing is reported when no market needed a report; with two markets repaired,
            // SaveRepair is told 2 and the warning names both ports.
            if (repaired.Count == 0)
            {
                return;
            }
            SaveRepair.ReportRepairedMarkets(repaired.Count);
            Plugin.Log.LogWarning($"Made an empty price report for the market of {string.Join(", ", repaired.ToArray())}, which had none of its own in the save.");
        }
    }
}
