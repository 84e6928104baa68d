/*
 * Two patches on ShipItem's leaving methods hand the item to CrateContents.FollowCrate with a
 * scene index for what it left. Leaving a house passes the scene index of the house's
 * SaveableObject, read after the exit. Leaving a boat needs a value read before the exit, so a
 * prefix captures it with ParentOfFilledCrate and Harmony's __state carries it to the postfix.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Items in a crate that is carried out of a house or off a boat follow the crate, so they
    /// no longer belong to the house or boat.
    /// </summary>
    [HarmonyPatch]
    internal static class CrateLeavingOwnerPatches
    {
        private const string ExitHouseMethod = "ExitHouse";
        private const string ExitBoatMethod = "ExitBoat";

        private static bool Prepare()
        {
            // The overloads are matched exactly: ExitHouse taking one Collider and ExitBoat taking
            // none.
            bool found = AccessTools.Method(typeof(ShipItem), ExitHouseMethod, new[] { typeof(Collider) }) != null
                && AccessTools.Method(typeof(ShipItem), ExitBoatMethod, Type.EmptyTypes) != null;
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the house and boat leaving members - the game may have updated. "
                    + "Items taken out of a crate carried away from a house or boat may still "
                    + "belong to it.");
            }
            return found;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(ShipItem), ExitHouseMethod)]
        private static void AfterExitHouse(ShipItem __instance, Collider house)
        {
            try
            {
                // A null house, or one without a SaveableObject, is skipped, so FollowCrate is
                // called only when a SaveableObject is found.
                SaveableObject saveableObject = house != null ? house.GetComponent<SaveableObject>() : null;
                if (saveableObject != null)
                {
                    CrateContents.FollowCrate(__instance, saveableObject.sceneIndex);
                }
            }
            catch (Exception failure)
            {
                FixGuard.Stop(ModConfig.FixItemsFallingOutOfCrates, failure);
            }
        }

        /// <summary>
        /// Before the exit, the parent of a filled crate is captured - only while the fix is on.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(ShipItem), ExitBoatMethod)]
        private static void BeforeExitBoat(ShipItem __instance, out int __state)
        {
            // __state is an out parameter and is set before the try, so the postfix gets 0 when
            // the setting is off or the capture threw.
            __state = 0;
            try
            {
                if (FixGuard.IsOn(ModConfig.FixItemsFallingOutOfCrates))
                {
                    // Read here because the postfix runs only after the game's ExitBoat.
                    __state = CrateContents.ParentOfFilledCrate(__instance);
                }
            }
            catch (Exception failure)
            {
                FixGuard.Stop(ModConfig.FixItemsFallingOutOfCrates, failure);
            }
        }

        /// <summary>
        /// After the exit, with the parent captured before it.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(ShipItem), ExitBoatMethod)]
        private static void AfterExitBoat(ShipItem __instance, int __state)
        {
            try
            {
                // FollowCrate receives the captured value even when it is 0; the setting is not
                // read again here.
                CrateContents.FollowCrate(__instance, __state);
            }
            catch (Exception failure)
            {
                FixGuard.Stop(ModConfig.FixItemsFallingOutOfCrates, failure);
            }
        }
    }
}
