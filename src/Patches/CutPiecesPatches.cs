/*
 * Patches on the knife's OnAltActivate and on RegisterToSave share one CutPieces instance. The
 * prefix notes the item the knife's holder points at, or null when the knife setting is off or
 * nothing holds the knife. Registrations made during the cut go to that instance, and the
 * finalizer places the pieces or leaves them. A postfix leaves them when another prefix skipped
 * the cut.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    /// <summary>
    /// PROBLEM - Pieces cut with the knife may appear at one end of the item.
    /// Method: the pointed-at item is noted before a knife cut, the pieces the cut registers to
    /// save are collected, and they are placed after the cut.
    /// Only with the piece placement fix on for the knife.
    /// </summary>
    [HarmonyPatch]
    internal static class CutPiecesPatches
    {
        /// <summary>
        /// Passed with the setting to every FixGuard call in this class, so these calls name the
        /// knife.
        /// </summary>
        private const string KnifePart = "the knife";

        private static bool Prepare()
        {
            bool found = AccessTools.Method(typeof(ShipItemKnife), "OnAltActivate") != null
                && AccessTools.Method(typeof(SaveablePrefab), "RegisterToSave") != null;
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the knife cut - the game may have updated. Cut pieces may still "
                    + "appear at one end of the item.");
            }
            return found;
        }

        /// <summary>
        /// Priority.First runs this before other prefixes on OnAltActivate, so the pointed-at item
        /// is noted before any of them can skip the cut.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(ShipItemKnife), "OnAltActivate")]
        [HarmonyPriority(Priority.First)]
        private static void BeforeCut(ShipItemKnife __instance)
        {
            try
            {
                // held is checked first, so GetPointedAtItem is called only on a held knife, and
                // only with the setting on.
                bool fix = __instance.held != null && FixGuard.IsOn(ModConfig.FixPiecePlacement, KnifePart);
                Pieces.BeforeCut(__instance, fix ? __instance.held.GetPointedAtItem() : null);
            }
            catch (Exception failure)
            {
                FixGuard.Stop(ModConfig.FixPiecePlacement, KnifePart, failure);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(ShipItemKnife), "OnAltActivate")]
        private static void AfterGameCut(bool __runOriginal)
        {
            // False when some prefix skipped OnAltActivate, so the game's cut made no pieces.
            if (!__runOriginal)
            {
                // Claimed by another mod - its own registration belongs to nothing here
                Pieces.LeavePieces();
            }
        }

        /// <summary>
        /// Runs even when the cut failed part-way; the exception is passed on unchanged.
        /// </summary>
        [HarmonyFinalizer]
        [HarmonyPatch(typeof(ShipItemKnife), "OnAltActivate")]
        private static Exception AfterCut(Exception __exception)
        {
            try
            {
                // As a finalizer this also runs when OnAltActivate threw, and the setting is read
                // again here to choose between placing and leaving the pieces.
                if (FixGuard.IsOn(ModConfig.FixPiecePlacement, KnifePart))
                {
                    Pieces.AfterCut();
                }
                else
                {
                    Pieces.LeavePieces();
                }
            }
            catch (Exception failure)
            {
                FixGuard.Stop(ModConfig.FixPiecePlacement, KnifePart, failure);
            }
            // Returning the exception passes it on; returning null would swallow it.
            return __exception;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveablePrefab), "RegisterToSave")]
        private static void AfterRegisterToSave(SaveablePrefab __instance)
        {
            try
            {
                // Both this postfix and the hatchet patch's postfix run on every RegisterToSave,
                // so each instance receives every registration.
                Pieces.OnRegistered(__instance);
            }
            catch (Exception failure)
            {
                FixGuard.Stop(ModConfig.FixPiecePlacement, KnifePart, failure);
            }
        }

        /// <summary>
        /// This class's own instance, apart from the hatchet patch's.
        /// </summary>
        private static readonly CutPieces Pieces = new CutPieces();
    }
}
