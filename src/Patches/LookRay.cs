/*
 * Filters what GoPointer.DoRaycast sees, so items behind boat walls cannot be hovered. A
 * transpiler swaps the method's Physics.Raycast call for LookRayPatch.Raycast. That method casts
 * through LookRay.Cast, using the pointer recorded by the prefix, and turns a hit on an item
 * behind a wall into a hit on the wall. WallTargetCheckPatch runs last, after other patches may
 * have changed the target, and clears the pointed-at item when BoatWalls finds a wall between the
 * eye and it. The pointer sits in a static field only for the length of one DoRaycast call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    // Item hits from behind boat walls are dropped from hover.
    [HarmonyPatch(typeof(GoPointer), nameof(GoPointer.DoRaycast))]
    internal static class LookRayPatch
    {
        /// <summary>
        /// The overload taking a ray, an out hit, a distance and a layer mask. The transpiler
        /// matches exactly this overload, and Prepare turns the class off when it is missing.
        /// </summary>
        private static readonly MethodInfo VanillaRaycast = AccessTools.Method(typeof(Physics), nameof(Physics.Raycast),
            new[] { typeof(Ray), typeof(RaycastHit).MakeByRefType(), typeof(float), typeof(int) });

        // The pointer casting the look right now.
        private static GoPointer castingHolder;

        // Warns at start when a referenced member is missing.
        private static bool Prepare(MethodBase original)
        {
            if (VanillaRaycast == null)
            {
                Plugin.Log.LogWarning("Could not find the look raycast - the game may have updated. Items behind boat "
                    + "walls may still be reachable, items you place on furniture may jitter, and the look may miss "
                    + "items on a moving boat.");
                return false;
            }

            // Harmony calls Prepare once with a null MethodBase before patching, then once for
            // each target. The wall layer warning is therefore logged only on the first call.
            if (original != null)
            {
                return true;
            }

            if (!BoatWalls.IsSupported)
            {
                Plugin.Log.LogWarning("Could not find the WalkCols layer - the game may have updated. "
                    + "Items behind boat walls may still be reachable.");
            }

            // Without the wall layer, the ray is still rerouted through LookRay.Cast; Raycast just
            // skips the wall check.
            return true;
        }

        private static void Prefix(GoPointer __instance)
        {
            castingHolder = __instance;
        }

        // Clears the pointer even when the cast throws.
        private static void Finalizer()
        {
            castingHolder = null;
        }

        // Points the one place the game casts the look ray at the shared cast.
        // Leaves the code as it is when that call is missing.
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var replacement = AccessTools.Method(typeof(LookRayPatch), nameof(Raycast));
            var code = new List<CodeInstruction>(instructions);

            // Only the first call to that exact overload is replaced.
            int call = code.FindIndex(c => c.Calls(VanillaRaycast));
            if (call >= 0)
            {
                // Changing only the operand is enough because Raycast has the same parameters and
                // return type as the static method it replaces, so the stack stays the same.
                code[call].operand = replacement;
                return code;
            }

            Plugin.Log.LogError("Could not find the look raycast to patch in GoPointer.DoRaycast - the game may have "
                + "updated. Items behind boat walls may still be reachable, items you place on furniture may jitter, "
                + "and the look may miss items on a moving boat.");
            return code;
        }

        // A hit on an item behind a boat wall becomes a hit on that wall; hits on
        // plain objects - no item - are kept.
        private static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            bool didHit = LookRay.Cast(ray, out hit, maxDistance, layerMask, castingHolder);
            if (!didHit || !BoatWalls.IsSupported || !FixGuard.IsOn(ModConfig.FixReachingThroughWalls))
            {
                return didHit;
            }

            try
            {
                var item = BoatWalls.ItemFrom(hit.collider);
                // The wall search covers ray.origin to hit.point, the stretch between the eye and
                // the item, and is given the item it concerns.
                if (item != null && BoatWalls.FindWall(ray.origin, hit.point, item, out RaycastHit wall))
                {
                    // The out hit becomes the wall's hit while didHit stays true, so DoRaycast
                    // sees the wall instead of the item.
                    hit = wall;
                }
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixReachingThroughWalls, e);
            }

            return didHit;
        }
    }

    // What is looked at after every raycast fix has seen the reading.
    [HarmonyPatch(typeof(GoPointer), nameof(GoPointer.DoRaycast))]
    internal static class WallTargetCheckPatch
    {
        /// <summary>
        /// Passed as the maximum distance when the item is searched for again along the look ray.
        /// </summary>
        private const float MaxLookDistance = 1.8f;

        // Disabled when the mechanics this fix depends on are missing.
        private static bool Prepare()
        {
            // Beyond the wall layer, the postfix needs these four GoPointer fields with exactly
            // these types, because Harmony injects them by name.
            bool supported = BoatWalls.IsSupported
                && HasField("raycastRay", typeof(Ray))
                && HasField("hit", typeof(RaycastHit))
                && HasField("pointedAtButton", typeof(GoPointerButton))
                && HasField("currentLookDistance", typeof(float));
            if (!supported)
            {
                Plugin.Log.LogWarning("Could not find the GoPointer look fields - the game may have updated. "
                    + "Other mods' look fixes may still reach items behind boat walls.");
            }
            return supported;
        }

        // Drops the looked-at item when a boat wall lies between the eye and it. The
        // item is found again along the look ray, also on a moving boat; otherwise the
        // look distance marks where it is.
        [HarmonyPriority(Priority.Last)]
        [HarmonyAfter("com.example.sailwind.fixes", "com.example.sailwind.firewoodbundle")]
        private static void Postfix(Ray ___raycastRay, RaycastHit ___hit,
            ref GoPointerButton ___pointedAtButton, ref float ___currentLookDistance)
        {
            try
            {
                // Only ShipItem targets are checked. When the stored hit already belongs to the
                // same item, that hit went through the wall check in Raycast and is left alone.
                var item = ___pointedAtButton as ShipItem;
                if (item == null || !FixGuard.IsOn(ModConfig.FixReachingThroughWalls)
                    || item == BoatWalls.ItemFrom(___hit.collider))
                {
                    return;
                }

                Vector3 end;
                var collider = item.GetComponent<Collider>();
                // The end point comes first from a new ray against the item's own collider.
                // Failing that, the point lies at currentLookDistance along the normalized
                // direction. For example, origin (0,1,0), direction (0,0,2) and distance 1.2 give
                // (0,1,1.2).
                if (collider != null && MovingBoatLook.Raycast(collider, ___raycastRay, MaxLookDistance, out RaycastHit bodyHit))
                {
                    end = bodyHit.point;
                }
                else if (___currentLookDistance > 0f)
                {
                    end = ___raycastRay.origin + ___raycastRay.direction.normalized * ___currentLookDistance;
                }
                else
                {
                    // With no collider hit and no distance there is no end point, so the target is
                    // kept.
                    return;
                }

                if (!BoatWalls.FindWall(___raycastRay.origin, end, item, out _))
                {
                    return;
                }

                // ForceUnlook is called on the button while the reference is still held. The field
                // is cleared afterwards and the distance reset to 0, the same as nothing being
                // pointed at.
                ___pointedAtButton.ForceUnlook();
                ___pointedAtButton = null;
                ___currentLookDistance = 0f;
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixReachingThroughWalls, e);
            }
        }

        // Checks that a GoPointer field exists with the given type.
        private static bool HasField(string name, Type type)
        {
            var field = AccessTools.Field(typeof(GoPointer), name);
            return field != null && field.FieldType == type;
        }
    }
}
