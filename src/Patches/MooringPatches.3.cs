/*
 * Routes mooring events to two helpers. MooringRetie gets each loaded SaveableObject with its save
 * data, a call after LoadGame, and each MoorTo. MooringLineLength records a rope's length after
 * MoorTo and after ChangeRopeLength, and is called before every rope Update.
 * MooringLineFields.AreFound must hold, along with all five methods, or nothing in the class is
 * patched.
 */
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    // Patches the mooring lines' loading, tying, length changes and update, so moored
    // boats stay tied after loading and mooring lines keep the length the player set.
    [HarmonyPatch]
    static class MooringPatches
    {
        static bool Prepare()
        {
            var found = MooringLineFields.AreFound
                     && AccessTools.Method(typeof(SaveableObject), "Load") != null
                     && AccessTools.Method(typeof(SaveLoadManager), "LoadGame") != null
                     && AccessTools.Method(typeof(PickupableBoatMooringRope), "MoorTo") != null
                     && AccessTools.Method(typeof(PickupableBoatMooringRope), "ChangeRopeLength") != null
                     && AccessTools.Method(typeof(PickupableBoatMooringRope), "Update") != null;
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the mooring line members - the game may have updated. " +
                    "Moored boats may still come loose, and mooring lines may still change their length.");
            }
            return found;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveableObject), "Load")]
        static void AfterLoad(SaveableObject __instance, SaveObjectData data)
        {
            MooringRetie.OnLoaded(__instance, data);
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SaveLoadManager), "LoadGame")]
        static void AfterLoadGame()
        {
            MooringRetie.AfterLoadGame();
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(PickupableBoatMooringRope), "MoorTo")]
        static void AfterMoorTo(PickupableBoatMooringRope __instance)
        {
            // On a tie, OnTied runs first, and then the rope's current length becomes the
            // remembered one.
            MooringRetie.OnTied(__instance);
            MooringLineLength.Remember(__instance);
        }

        // The remembered length changes when the player changes the rope's length.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(PickupableBoatMooringRope), "ChangeRopeLength")]
        static void AfterChangeRopeLength(PickupableBoatMooringRope __instance)
        {
            MooringLineLength.Remember(__instance);
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(PickupableBoatMooringRope), "Update")]
        static void BeforeUpdate(PickupableBoatMooringRope __instance)
        {
            // A prefix, so MooringLineLength runs ahead of the game's own Update on every frame.
            MooringLineLength.BeforeLineUpdate(__instance);
        }
    }
}
