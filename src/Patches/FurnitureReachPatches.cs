/*
 * Lets FurnitureReach change what GoPointer aims at, for items behind nailed furniture. After
 * DoRaycast, FurnitureReach.AfterLook receives the held item, the ray and the hit, and also the
 * pointed at button and the look distance by reference, so any change it makes is written back
 * into GoPointer's private fields. Before GoPointer.LateUpdate runs, BeforeClicks may change the
 * pointed at button again. Exceptions from either hook go to FixGuard.Stop.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    [HarmonyPatch(typeof(GoPointer))]
    internal static class FurnitureReachPatches
    {
        private static bool Prepare()
        {
            // The three methods must exist, and each injected field must have exactly this type; a
            // false result skips both patches.
            var found = AccessTools.Method(typeof(GoPointer), "DoRaycast") != null &&
                        AccessTools.Method(typeof(GoPointer), "LateUpdate") != null &&
                        AccessTools.Method(typeof(GoPointer), "MainButtonDown") != null &&
                        HasField("heldItem", typeof(PickupableItem)) && HasField("raycastRay", typeof(Ray)) &&
                        HasField("hit", typeof(RaycastHit)) && HasField("pointedAtButton", typeof(GoPointerButton)) &&
                        HasField("currentLookDistance", typeof(float));

            if (!found)
                Plugin.Log.LogWarning("Could not find the GoPointer look members - the game may have updated. " +
                                      "Small items behind nailed furniture will stay out of reach.");

            return found;
        }

        /// <summary>
        /// Priority.Last and HarmonyAfter order this postfix after the other DoRaycast postfixes,
        /// including those registered under the two named Harmony ids, so it sees their final
        /// button and distance and can change them.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch("DoRaycast")]
        [HarmonyPriority(Priority.Last), HarmonyAfter("com.dizzy.sailwind.fixes", "com.dizzy.sailwind.firewoodbundle")]
        private static void AfterLook(GoPointer __instance, PickupableItem ___heldItem, Ray ___raycastRay, RaycastHit ___hit,
            ref GoPointerButton ___pointedAtButton, ref float ___currentLookDistance)
        {
            try
            {
                FurnitureReach.AfterLook(__instance, ___heldItem, ___raycastRay, ___hit, ref ___pointedAtButton, ref ___currentLookDistance);
            }
            catch (Exception exception)
            {
                FixGuard.Stop(ModConfig.FixReachingBehindFurniture, exception);
            }
        }

        /// <summary>
        /// Runs before the game's LateUpdate body, so a button changed here is the one the rest of
        /// LateUpdate reads.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch("LateUpdate")]
        private static void BeforeClicks(GoPointer __instance, PickupableItem ___heldItem, ref GoPointerButton ___pointedAtButton)
        {
            try
            {
                FurnitureReach.BeforeClicks(__instance, ___heldItem, ref ___pointedAtButton);
            }
            catch (Exception exception)
            {
                FixGuard.Stop(ModConfig.FixReachingBehindFurniture, exception);
            }
        }

        private static bool HasField(string name, Type type)
        {
            var field = AccessTools.Field(typeof(GoPointer), name);
            return field != null && field.FieldType == type;
        }
    }
}
