/*
 * Three patches around the hatchet's ChopItem and one on RegisterToSave share one CutPieces
 * instance. The prefix notes the chopped item, or null when the setting for the hatchet is off;
 * while the chop runs, every saveable registration is handed to that instance; the finalizer then
 * places the pieces, or leaves them when the setting is off. The postfix also leaves them when
 * another prefix skipped the game's chop. Each failure goes to FixGuard.Stop under the piece
 * placement setting.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// PROBLEM - Chopped firewood may fall through the floor.
    /// Method: the chopped item is noted before a hatchet chop, the pieces the chop registers to
    /// save are collected, and they are placed after the chop.
    /// Only with the piece placement fix on for the hatchet.
    /// </summary>
    [HarmonyPatch]
    internal static class ChopPiecesPatches
    {
        /// <summary>
        /// Used in the attributes, so it must be a constant; Prepare looks up the overload that
        /// takes a single ShipItem.
        /// </summary>
        private const string ChopMethod = "ChopItem";
        /// <summary>
        /// Passed with the setting to every FixGuard call in this class, so these calls name the
        /// hatchet.
        /// </summary>
        private const string ChopPart = "the hatchet";

        private static bool Prepare()
        {
            bool found = AccessTools.Method(typeof(ShipItemAxe), ChopMethod, new[] { typeof(ShipItem) }) != null
                && AccessTools.Method(typeof(SaveablePrefab), "RegisterToSave") != null;
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the hatchet chop - the game may have updated. Chopped firewood may "
                    + "still fall through the floor.");
            }
            return found;
        }

        /// <summary>
        /// Priority.First runs this before other prefixes on ChopItem, so the chopped item is noted
        /// even when a later prefix skips the game's chop.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(ShipItemAxe), ChopMethod)]
        [HarmonyPriority(Priority.First)]
        private static void BeforeChop(ShipItemAxe __instance, ShipItem item)
        {
            try
            {
                // Off, no chopped item is given
                Pieces.BeforeCut(
                    __instance, FixGuard.IsOn(ModConfig.FixPiecePlacement, ChopPart) ? item : null);
            }
            catch (Exception failure)
            {
                FixGuard.Stop(ModConfig.FixPiecePlacement, ChopPart, failure);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(ShipItemAxe), ChopMethod)]
        private static void AfterGameChop(bool __runOriginal)
        {
            // __runOriginal is false when some prefix skipped ChopItem, so the game's chop made no
            // pieces here.
            if (!__runOriginal)
            {
                // Claimed by another mod - its own registration belongs to nothing here
                Pieces.LeavePieces();
            }
        }

        /// <summary>
        /// Runs even when the chop failed part-way; the exception is passed on unchanged.
        /// </summary>
        [HarmonyFinalizer]
        [HarmonyPatch(typeof(ShipItemAxe), ChopMethod)]
        private static Exception AfterChop(Exception __exception)
        {
            try
            {
                // As a finalizer this also runs when ChopItem threw, and the setting is read again
                // here to choose between placing and leaving the pieces.
                if (FixGuard.IsOn(ModConfig.FixPiecePlacement, ChopPart))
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
                FixGuard.Stop(ModConfig.FixPiecePlacement, ChopPart, failure);
            }
            // Returning the exception passes it on unchanged; returning null would swallow it.
            return __exception;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveablePrefab), "RegisterToSave")]
        private static void AfterRegisterToSave(SaveablePrefab __instance)
        {
            try
            {
                // This postfix runs on every RegisterToSave in the game, not only during a chop.
                Pieces.OnRegistered(__instance);
            }
            catch (Exception failure)
            {
                FixGuard.Stop(ModConfig.FixPiecePlacement, ChopPart, failure);
            }
        }

        /// <summary>
        /// A separate instance from the knife patch's field of the same name.
        /// </summary>
        private static readonly CutPieces Pieces = new CutPieces();
    }
}
