/*
 * Hooks GoPointer at two points and passes the pointer's private look state to FurnitureReach.
 * After DoRaycast, AfterLook gets the held item, ray and hit, and can rewrite the pointed-at
 * button and the look distance through ref. Before LateUpdate, BeforeClicks can rewrite the
 * pointed-at button again. The triple-underscore parameters are Harmony field injections, so
 * Prepare checks the exact type of each field as well as its presence.
 */
using System;
using HarmonyLib;
using UnityEngine;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    // Patches GoPointer's look pass and its click handling so small items behind
    // nailed furniture stay in reach.
    [HarmonyPatch(typeof(GoPointer))]
    static class FurnitureReachPatches
    {
        static bool Prepare()
        {
            var found = AccessTools.Method(typeof(GoPointer), "DoRaycast") != null
                     && AccessTools.Method(typeof(GoPointer), "LateUpdate") != null
                     && AccessTools.Method(typeof(GoPointer), "MainButtonDown") != null
                     && HasField("heldItem", typeof(PickupableItem))
                     && HasField("raycastRay", typeof(Ray))
                     && HasField("hit", typeof(RaycastHit))
                     && HasField("pointedAtButton", typeof(GoPointerButton))
                     && HasField("currentLookDistance", typeof(float));
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the GoPointer look members - the game may have updated. " +
                    "Small items behind nailed furniture will stay out of reach.");
            }
            return found;
        }

        // Runs after other mods' look fixes, so it sees their result.
        [HarmonyPostfix]
        [HarmonyPatch("DoRaycast")]
        [HarmonyPriority(Priority.Last)]
        [HarmonyAfter("com.othermodder.sailwind.fixes", "com.othermodder.sailwind.firewoodbundle")]
        static void AfterLook(GoPointer __instance, PickupableItem ___heldItem, Ray ___raycastRay,
            RaycastHit ___hit, ref GoPointerButton ___pointedAtButton, ref float ___currentLookDistance)
        {
            // The ref parameters pass Harmony's injected field references straight through, so
            // FurnitureReach's assignments land on the GoPointer instance itself.
            FurnitureReach.AfterLook(__instance, ___heldItem, ___raycastRay, ___hit,
                ref ___pointedAtButton, ref ___currentLookDistance);
        }

        [HarmonyPrefix]
        [HarmonyPatch("LateUpdate")]
        static void BeforeClicks(GoPointer __instance, PickupableItem ___heldItem, ref GoPointerButton ___pointedAtButton)
        {
            FurnitureReach.BeforeClicks(__instance, ___heldItem, ref ___pointedAtButton);
        }

        static bool HasField(string name, Type type)
        {
            var field = AccessTools.Field(typeof(GoPointer), name);
            // A field that exists but whose type has changed also fails, since an injected
            // parameter of the wrong type could not bind.
            return field != null && field.FieldType == type;
        }
    }
}
