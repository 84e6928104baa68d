/*
 * Keeps a crate's contents with the crate when the crate is carried out of a house or off a boat,
 * by telling CrateContents.FollowCrate which scene index the items should take. For a house, the
 * index comes from the SaveableObject on the collider being left. For a boat, the prefix asks
 * ParentOfFilledCrate before ExitBoat runs and hands the answer to the postfix through Harmony's
 * __state. Every failure stops the crate fix.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    [HarmonyPatch(typeof(ShipItem))]
    internal static class CrateLeavingOwnerPatches
    {
        private const string ExitHouseMethod = "ExitHouse";
        private const string ExitBoatMethod = "ExitBoat";

        private static bool Prepare()
        {
            // The parameter-type lists pin the exact overloads: ExitHouse taking one Collider, and
            // ExitBoat taking no arguments.
            bool exists = AccessTools.Method(typeof(ShipItem), ExitHouseMethod,
                new[] { typeof(UnityEngine.Collider) }) != null
                && AccessTools.Method(typeof(ShipItem), ExitBoatMethod, System.Type.EmptyTypes) != null;
            if (!exists)
            {
                Plugin.Log.LogWarning("Could not find the house and boat leaving members - the game may " +
                                      "have updated. Items taken out of a crate carried away from a " +
                                      "house or boat may still belong to it.");
            }

            return exists;
        }

        [HarmonyPostfix]
        [HarmonyPatch(ExitHouseMethod)]
        private static void AfterExitHouse(ShipItem __instance, UnityEngine.Collider house)
        {
            try
            {
                // A null collider, or one with no SaveableObject, skips FollowCrate entirely.
                SaveableObject sceneObject = house != null
                    ? house.GetComponent<SaveableObject>()
                    : null;
                if (sceneObject != null)
                {
                    CrateContents.FollowCrate(__instance, sceneObject.sceneIndex);
                }
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixItemsFallingOutOfCrates, e);
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(ExitBoatMethod)]
        private static void BeforeExitBoat(ShipItem __instance, out int __state)
        {
            // The out value has to be set before the try block. If the fix is off or the lookup
            // throws, the postfix receives 0.
            __state = 0;
            try
            {
                if (FixGuard.IsOn(ModConfig.FixItemsFallingOutOfCrates))
                {
                    // Read before the game's ExitBoat runs, so the value reflects the item's state
                    // while it is still leaving the boat.
                    __state = CrateContents.ParentOfFilledCrate(__instance);
                }
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixItemsFallingOutOfCrates, e);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(ExitBoatMethod)]
        private static void AfterExitBoat(ShipItem __instance, int __state)
        {
            try
            {
                // Unlike the prefix, this postfix does not check the switch itself, so FollowCrate
                // receives whatever the prefix recorded, including 0.
                CrateContents.FollowCrate(__instance, __state);
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixItemsFallingOutOfCrates, e);
            }
        }
    }
}
