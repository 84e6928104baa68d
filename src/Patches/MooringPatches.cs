/*
 * Hands the game's mooring events to two separate fixes, MooringRetie and MooringLineLength. Each
 * loaded object goes to both, and once LoadGame has finished both finish their pending work;
 * mooring a rope goes to both too, and a length change goes to the line length fix alone. Every
 * call sits in its own try block, so through FixGuard a failure stops only the fix it belongs to
 * and the other keeps running. On each rope update with an awake spring, the rope either has slack
 * taken in or, once its length is due, is put back on its cleat and given its length again.
 */
using HarmonyLib;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>Keeps moored boats tied and mooring lines at their length across saving, loading and mooring.</summary>
    [HarmonyPatch]
    internal static class MooringPatches
    {
        /// <summary>Stops patching, with a warning, when the mooring members are not there to patch.</summary>
        private static bool Prepare()
        {
            // Prepare covers every patch in this class, so a single missing member turns off all
            // five.
            bool found = MooringLineFields.AreFound &&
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

        /// <summary>Hands a loaded object and its saved data to both mooring fixes.</summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveableObject), "Load")]
        private static void AfterLoad(SaveableObject __instance, SaveObjectData data)
        {
            // Separate try blocks: a failing retie still lets the line length fix see this object.
            try
            {
                MooringRetie.OnLoaded(__instance, data);
            }
            catch (System.Exception error)
            {
                Configuration.FixGuard.Stop(Configuration.ModConfig.FixMooredBoatsComingLoose, error);
            }
            try
            {
                MooringLineLength.OnLoaded(__instance, data);
            }
            catch (System.Exception error)
            {
                Configuration.FixGuard.Stop(Configuration.ModConfig.FixMooringLineLength, error);
            }
        }

        /// <summary>Lets both mooring fixes finish their work once the whole save has loaded.</summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveLoadManager), "LoadGame")]
        private static void AfterLoadGame()
        {
            // Here the line length fix runs before the retie fix, while load, mooring and update
            // call the retie fix first.
            try
            {
                MooringLineLength.AfterLoadGame();
            }
            catch (System.Exception error)
            {
                Configuration.FixGuard.Stop(Configuration.ModConfig.FixMooringLineLength, error);
            }
            try
            {
                MooringRetie.AfterLoadGame();
            }
            catch (System.Exception error)
            {
                Configuration.FixGuard.Stop(Configuration.ModConfig.FixMooredBoatsComingLoose, error);
            }
        }

        /// <summary>Tells both mooring fixes that a rope has just been moored.</summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(PickupableBoatMooringRope), "MoorTo")]
        private static void AfterMoorTo(PickupableBoatMooringRope __instance)
        {
            try
            {
                MooringRetie.OnTied(__instance);
            }
            catch (System.Exception error)
            {
                Configuration.FixGuard.Stop(Configuration.ModConfig.FixMooredBoatsComingLoose, error);
            }
            try
            {
                MooringLineLength.OnTied(__instance);
            }
            catch (System.Exception error)
            {
                Configuration.FixGuard.Stop(Configuration.ModConfig.FixMooringLineLength, error);
            }
        }

        /// <summary>Remembers the length a mooring line's length control last settled on.</summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(PickupableBoatMooringRope), "ChangeRopeLength")]
        private static void AfterChangeRopeLength(PickupableBoatMooringRope __instance)
        {
            try
            {
                MooringLineLength.Remember(__instance);
            }
            catch (System.Exception error)
            {
                Configuration.FixGuard.Stop(Configuration.ModConfig.FixMooringLineLength, error);
            }
        }

        /// <summary>
        /// For a rope with an awake spring: takes in slack while its length is not yet due,
        /// otherwise puts its end back on the cleat and restores its length.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(PickupableBoatMooringRope), "Update")]
        private static void BeforeUpdate(PickupableBoatMooringRope __instance)
        {
            // The prefix returns nothing, so the game's Update always runs afterwards; a null
            // spring leaves it untouched.
            SpringJoint spring = MooringLineFields.AwakeSpring(__instance);
            if (spring == null)
            {
                return;
            }
            // Until the length is due, only slack is taken in, and putting the end on the cleat
            // and restoring the length wait for a later update.
            if (!MooringLineFields.IsLengthDue(__instance))
            {
                try
                {
                    MooringLineLength.TakeInSlack(__instance, spring);
                }
                catch (System.Exception error)
                {
                    Configuration.FixGuard.Stop(Configuration.ModConfig.FixMooringLineLength, error);
                }
                return;
            }
            try
            {
                // The end goes back on the cleat before the length is restored, each guarded on
                // its own.
                MooringRetie.PutEndOnCleat(__instance, spring);
            }
            catch (System.Exception error)
            {
                Configuration.FixGuard.Stop(Configuration.ModConfig.FixMooredBoatsComingLoose, error);
            }
            try
            {
                MooringLineLength.OnBoatWoken(__instance, spring);
            }
            catch (System.Exception error)
            {
                Configuration.FixGuard.Stop(Configuration.ModConfig.FixMooringLineLength, error);
            }
        }
    }
}
