/*
 * Lets small items near nailed furniture be looked at and clicked by hooking two points of
 * GoPointer's frame and handing the work to FurnitureReach. After DoRaycast has settled its hit,
 * AfterLook passes the held item, ray and hit, plus the pointed-at button and look distance by
 * reference, so FurnitureReach can swap the target. Before LateUpdate, BeforeClicks gets one more
 * chance to change the target before any click is acted on. Both hooks send any exception to
 * FixGuard.Stop with the furniture setting instead of letting it reach the game's look code.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Chairs, desks and other furniture nailed to the ship: small items resting near them
    /// could not be reached past the furniture's colliders.
    /// </summary>
    [HarmonyPatch(typeof(GoPointer))]
    internal static class FurnitureReachPatches
    {
        /// <summary>
        /// Skipped if the game was updated and the look or click code changed shape - the rest
        /// of ZenraVo keeps working.
        /// </summary>
        private static bool Prepare()
        {
            // Harmony fills the triple-underscore hook parameters by field name, so each field is
            // checked for its name and exact type. Any mismatch returns false, and Harmony then
            // applies none of this class's patches.
            var supported = AccessTools.Method(typeof(GoPointer), "DoRaycast") != null
                && AccessTools.Method(typeof(GoPointer), "LateUpdate") != null
                && AccessTools.Method(typeof(GoPointer), "MainButtonDown") != null
                && HasField("heldItem", typeof(PickupableItem))
                && HasField("raycastRay", typeof(Ray))
                && HasField("hit", typeof(RaycastHit))
                && HasField("pointedAtButton", typeof(GoPointerButton))
                && HasField("currentLookDistance", typeof(float));
            if (!supported)
                Plugin.Log.LogWarning(@"Could not find the GoPointer look members - the game may have updated. Small items behind nailed furniture will stay out of reach.");
            return supported;
        }

        /// <summary>
        /// After the game has found what it is pointing at, and after other mods' look fixes.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch("DoRaycast")]
        [HarmonyPriority(Priority.Last)]
        [HarmonyAfter("com.dizzy.sailwind.fixes", "com.dizzy.sailwind.firewoodbundle")]
        private static void AfterLook(GoPointer __instance, PickupableItem ___heldItem,
            Ray ___raycastRay, RaycastHit ___hit, ref GoPointerButton ___pointedAtButton,
            ref float ___currentLookDistance)
        {
            try
            {
                // The button and distance go by reference, so whatever FurnitureReach writes to
                // them lands in GoPointer's own fields.
                FurnitureReach.AfterLook(__instance, ___heldItem, ___raycastRay, ___hit,
                    ref ___pointedAtButton, ref ___currentLookDistance);
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixReachingBehindFurniture, e);
            }
        }

        /// <summary>
        /// Before the frame's clicks: the furniture fix settles what is pointed at before the
        /// game acts on a click.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch("LateUpdate")]
        private static void BeforeClicks(GoPointer __instance, PickupableItem ___heldItem,
            ref GoPointerButton ___pointedAtButton)
        {
            try
            {
                FurnitureReach.BeforeClicks(__instance, ___heldItem, ref ___pointedAtButton);
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixReachingBehindFurniture, e);
            }
        }

        private static bool HasField(string name, Type type)
        {
            var field = AccessTools.Field(typeof(GoPointer), name);
            // The name alone is not enough: a field that kept its name but changed type would not
            // bind to the typed hook parameters.
            return field != null && field.FieldType == type;
        }
    }
}
