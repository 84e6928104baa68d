/*
 * Brackets the knife's OnAltActivate. First priority makes BeforeCut run ahead of other prefixes.
 * The finalizer calls AfterCut whether or not the cut threw. In between, every SaveablePrefab that
 * registers to save is passed to CutPieces.OnRegistered, so pieces created during the cut can be
 * placed. Any state shared across these three calls is held by CutPieces.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    /// <summary>
    /// The cut copies are spawned at the far end of the item, so they hang in the air or slide
    /// off a ledge; they sit where the item was cut instead.
    /// </summary>
    [HarmonyPatch]
    internal static class CutPiecesPatches
    {
        private static bool Prepare()
        {
            bool exists = AccessTools.Method(typeof(ShipItemKnife), "OnAltActivate") != null
                && AccessTools.Method(typeof(SaveablePrefab), nameof(SaveablePrefab.RegisterToSave)) != null;
            if (!exists)
            {
                Plugin.Log.LogWarning("Could not find the knife cut - the game may have updated. Cut " +
                                      "pieces may still appear at one end of the item.");
            }

            return exists;
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(ShipItemKnife), "OnAltActivate")]
        [HarmonyPriority(Priority.First)]
        private static void BeforeCut(ShipItemKnife __instance)
        {
            try
            {
                CutPieces.BeforeCut(__instance);
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixCutPiecePlacement, e);
            }
        }

        [HarmonyFinalizer]
        [HarmonyPatch(typeof(ShipItemKnife), "OnAltActivate")]
        private static System.Exception AfterCut(System.Exception __exception)
        {
            try
            {
                // A finalizer runs even when the cut throws, so AfterCut always closes what
                // BeforeCut opened.
                CutPieces.AfterCut();
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixCutPiecePlacement, e);
            }

            // The cut's own exception is returned unchanged, so this finalizer never hides it.
            return __exception;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveablePrefab), nameof(SaveablePrefab.RegisterToSave))]
        private static void AfterRegisterToSave(SaveablePrefab __instance)
        {
            try
            {
                // Runs for every registration, cut or not; CutPieces receives each one.
                CutPieces.OnRegistered(__instance);
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixCutPiecePlacement, e);
            }
        }
    }
}
