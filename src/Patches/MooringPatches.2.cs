/*
 * Harmony patches on object load, whole-game load, MoorTo, ChangeRopeLength and the rope's Update
 * pass each event on to MooringRetie and MooringLineLength. Every helper call sits in its own try
 * block, so an error in one stops only its own setting, FixMooredBoatsComingLoose or
 * FixMooringLineLength, while the other keeps running. Objects load one at a time with their saved
 * data, the whole-game load follows, and then ties and length changes are tracked during play.
 * Each rope Update chooses between taking in slack and the handling for a boat that has just
 * woken.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using System;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Keeps a tied mooring rope tied and at its length across saves. The two fixes share the same
    /// patches and are turned on or off separately, each with its own error guard.
    /// </summary>
    [HarmonyPatch]
    internal static class MooringPatches
    {
        /// <summary>
        /// All five target methods and the mooring fields are required; if any one is missing, none
        /// of these patches is applied.
        /// </summary>
        static bool Prepare()
        {
            var found = MooringLineFields.AreFound &&
                AccessTools.Method(typeof(SaveableObject), "Load") != null &&
                AccessTools.Method(typeof(SaveLoadManager), "LoadGame") != null &&
                AccessTools.Method(typeof(PickupableBoatMooringRope), "MoorTo") != null &&
                AccessTools.Method(typeof(PickupableBoatMooringRope), "ChangeRopeLength") != null &&
                AccessTools.Method(typeof(PickupableBoatMooringRope), "Update") != null;
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the mooring line members - the game may have updated. Moored boats may still come loose, and mooring lines may still change their length.");
            }
            return found;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveableObject), "Load")]
        private static void AfterLoad(SaveableObject __instance, SaveObjectData data)
        {
            try
            {
                // Runs for every SaveableObject that loads, not only ropes; the helpers get the
                // object and its SaveObjectData and pick out what they need.
                MooringRetie.OnLoaded(__instance, data);
            }
            catch (Exception error)
            {
                FixGuard.Stop(ModConfig.FixMooredBoatsComingLoose, error);
            }
            try
            {
                MooringLineLength.OnLoaded(__instance, data);
            }
            catch (Exception error)
            {
                FixGuard.Stop(ModConfig.FixMooringLineLength, error);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveLoadManager), "LoadGame")]
        private static void AfterLoadGame()
        {
            try
            {
                // Here MooringLineLength runs before MooringRetie, the opposite of the order in
                // AfterLoad and AfterMoorTo.
                MooringLineLength.AfterLoadGame();
            }
            catch (Exception error)
            {
                FixGuard.Stop(ModConfig.FixMooringLineLength, error);
            }
            try
            {
                MooringRetie.AfterLoadGame();
            }
            catch (Exception error)
            {
                FixGuard.Stop(ModConfig.FixMooredBoatsComingLoose, error);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(PickupableBoatMooringRope), "MoorTo")]
        private static void AfterMoorTo(PickupableBoatMooringRope __instance)
        {
            try
            {
                // After the game ties a rope, both helpers learn of the new tie.
                MooringRetie.OnTied(__instance);
            }
            catch (Exception error)
            {
                FixGuard.Stop(ModConfig.FixMooredBoatsComingLoose, error);
            }
            try
            {
                MooringLineLength.OnTied(__instance);
            }
            catch (Exception error)
            {
                FixGuard.Stop(ModConfig.FixMooringLineLength, error);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(PickupableBoatMooringRope), "ChangeRopeLength")]
        private static void AfterChangeRopeLength(PickupableBoatMooringRope __instance)
        {
            try
            {
                // Runs after every ChangeRopeLength call, so the remembered value follows each
                // length change.
                MooringLineLength.Remember(__instance);
            }
            catch (Exception error)
            {
                FixGuard.Stop(ModConfig.FixMooringLineLength, error);
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(PickupableBoatMooringRope), "Update")]
        private static void BeforeUpdate(PickupableBoatMooringRope __instance)
        {
            // When AwakeSpring gives null, neither helper runs for this rope on this frame.
            var spring = MooringLineFields.AwakeSpring(__instance);
            if (spring == null) return;

            // While IsLengthDue is false, only slack is taken in. Once it is true, the rope end is
            // put on its cleat and then the woken-boat length handling runs, in that order.
            if (!MooringLineFields.IsLengthDue(__instance))
            {
                try
                {
                    MooringLineLength.TakeInSlack(__instance, spring);
                }
                catch (Exception error)
                {
                    FixGuard.Stop(ModConfig.FixMooringLineLength, error);
                }
                return;
            }

            try
            {
                MooringRetie.PutEndOnCleat(__instance, spring);
            }
            catch (Exception error)
            {
                FixGuard.Stop(ModConfig.FixMooredBoatsComingLoose, error);
            }
            try
            {
                MooringLineLength.OnBoatWoken(__instance, spring);
            }
            catch (Exception error)
            {
                FixGuard.Stop(ModConfig.FixMooringLineLength, error);
            }
        }
    }
}
