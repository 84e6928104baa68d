/*
 * After the game's physics step for an item body, an item that sits in a stove on a boat is handed
 * to AimingPlacement.Place while that placement is active. Prepare checks the patched method and
 * every field the postfix reads before Harmony applies it, and leaves the patch out with a warning
 * when any is missing. A failure inside the postfix is passed to FixGuard.Stop with the aiming
 * setting instead of reaching the game's physics step.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Places items on a moving boat again after each item physics step, so that aiming at
    /// items on hooks, lines and stoves does not miss them.
    /// </summary>
    [HarmonyPatch(typeof(ItemRigidbody), "FixedUpdate")]
    internal static class AimingPlacementPatch
    {
        /// <summary>
        /// Harmony injects the private fields named here into the ___item and ___onBoat parameters
        /// by name, so these strings must match the game's field names exactly.
        /// </summary>
        private const string ItemField = "item";
        private const string OnBoatField = "onBoat";

        // Checked when the game patches it - a rename HIDES it rather than breaking it, since they
        // are private strings the game never compiles against.
        private static bool Prepare()
        {
            bool found =
                AccessTools.Method(typeof(ItemRigidbody), "FixedUpdate") != null &&
                AccessTools.Field(typeof(ItemRigidbody), ItemField) != null &&
                AccessTools.Field(typeof(ItemRigidbody), OnBoatField) != null &&
                AccessTools.Field(typeof(ItemRigidbody), "inStove") != null;
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the item physics update - the game may have updated. With "
                    + "\"Body correction\" of \"Fix aiming on moving boats\", aiming at items on hooks, "
                    + "lines and stoves on a moving boat may still miss them.");
            }
            return found;
        }

        /// <summary>
        /// AFTER the game's own update, only for an item in a stove on a boat while the placement
        /// is active.
        /// </summary>
        [HarmonyPostfix]
        private static void AfterFixedUpdate(ItemRigidbody __instance, ShipItem ___item, bool ___onBoat)
        {
            // The cheap field checks come first, so AimingPlacement.IsActive is read only for an
            // item that is both in a stove and on a boat.
            if (!__instance.inStove || !___onBoat || !AimingPlacement.IsActive)
            {
                return;
            }
            try
            {
                // Unity's bool conversion is false for a null or destroyed item, so Place never
                // receives one.
                if (___item)
                {
                    AimingPlacement.Place(___item);
                }
            }
            catch (System.Exception failure)
            {
                FixGuard.Stop(ModConfig.FixAimingOnMovingBoats, failure);
            }
        }
    }
}
