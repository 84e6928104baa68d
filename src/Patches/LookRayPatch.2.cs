/*
 * Holds two patches on GoPointer.DoRaycast. LookRayPatch replaces the method's first call to the
 * four-argument Physics.Raycast with its own Raycast. That Raycast removes the ItemInCrate layer
 * from the mask, and when the hit collider yields an item with a boat wall in front of it, it
 * moves the hit onto the wall. WallTargetCheckPatch runs as a late postfix after the named mods.
 * If the pointed-at ShipItem is not the item that was hit, it looks for a wall between the ray
 * origin and that item and clears the pointer's target if it finds one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    // Patches GoPointer.DoRaycast(), replacing its look raycast with one that skips
    // items stored in crates and stops at boat walls.
    [HarmonyPatch(typeof(GoPointer), "DoRaycast")]
    static class LookRayPatch
    {
        /// <summary>
        /// Matches only the Raycast(Ray, out RaycastHit, float, int) overload. The replacement
        /// Raycast below has the same parameter list, so the arguments already pushed at the call
        /// site need no change.
        /// </summary>
        static readonly MethodInfo VanillaRaycast = AccessTools.Method(typeof(Physics), "Raycast",
            new[] { typeof(Ray), typeof(RaycastHit).MakeByRefType(), typeof(float), typeof(int) });

        /// <summary>
        /// Stays 0 when the layer is missing, and then ReachableLayers returns the mask unchanged.
        /// </summary>
        static int itemInCrateMask;

        static bool Prepare(MethodBase original)
        {
            if (VanillaRaycast == null)
            {
                Plugin.Log.LogWarning("Could not find the look raycast - the game may have updated. " +
                    "Items stored in crates or behind boat walls may still be reachable.");
                return false;
            }
            // Per-target calls return here, so the layer lookup and the warnings run only on the
            // class-level call, where original is null.
            if (original != null) return true;

            var layer = LayerMask.NameToLayer("ItemInCrate");
            // NameToLayer returns -1 for an unknown name. Otherwise the index becomes a single
            // bit; a layer index of 3, for instance, gives mask 8.
            if (layer >= 0)
            {
                itemInCrateMask = 1 << layer;
            }
            else
            {
                Plugin.Log.LogWarning("Could not find the ItemInCrate layer - the game may have updated. " +
                    "Items stored in crates may still be picked up without opening them.");
            }
            // A missing wall layer only turns off the wall step inside Raycast, so Prepare still
            // returns true.
            if (!BoatWalls.IsSupported)
            {
                Plugin.Log.LogWarning("Could not find the WalkCols layer - the game may have updated. " +
                    "Items behind boat walls may still be reachable.");
            }
            return true;
        }

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var replacement = AccessTools.Method(typeof(LookRayPatch), nameof(Raycast));
            var patched = new List<CodeInstruction>(instructions);
            var found = false;
            foreach (var code in patched)
            {
                if (code.Calls(VanillaRaycast))
                {
                    code.operand = replacement;
                    found = true;
                    // Only the first matching call is replaced; any later call to the same
                    // overload keeps the game's behaviour.
                    break;
                }
            }
            if (!found)
            {
                Plugin.Log.LogError("Could not find the look raycast to patch in GoPointer.DoRaycast - " +
                    "the game may have updated. Items stored in crates or behind boat walls may still be reachable.");
            }
            // If no call matched, the IL is returned unchanged and the method runs as the game
            // wrote it.
            return patched;
        }

        static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            // found comes from the real raycast against the filtered mask, and it is returned
            // unchanged even when hit is replaced.
            var found = Physics.Raycast(ray, out hit, maxDistance, ReachableLayers(layerMask));
            if (!found || !BoatWalls.IsSupported || !ModConfig.FixReachingThroughWalls.Value) return found;
            var item = BoatWalls.ItemFrom(hit.collider);
            // When FindWall reports a wall between the ray origin and the item's hit point, the
            // wall's hit replaces the item's, so the caller sees the wall.
            if (item != null && BoatWalls.FindWall(ray.origin, hit.point, item, out var wall)) hit = wall;
            return found;
        }

        /// <summary>
        /// Clears the crate bit from the caller's mask when the setting is on. For example,
        /// itemInCrateMask 8 and layerMask 15 give 7, so the raycast can't hit items on that layer.
        /// </summary>
        public static int ReachableLayers(int layerMask)
        {
            if (!ModConfig.FixReachingIntoCrates.Value) return layerMask;
            return layerMask & ~itemInCrateMask;
        }
    }

    // Patches GoPointer.DoRaycast() after other mods' look fixes, dropping a looked-at
    // item that sits behind a boat wall.
    [HarmonyPatch(typeof(GoPointer), "DoRaycast")]
    static class WallTargetCheckPatch
    {
        /// <summary>
        /// The range used to test the ray against the item's own collider; when that misses, the
        /// stored look distance is used instead.
        /// </summary>
        const float MaxLookDistance = 1.8f;

        static bool Prepare()
        {
            var found = BoatWalls.IsSupported
                     && HasField("raycastRay", typeof(Ray))
                     && HasField("hit", typeof(RaycastHit))
                     && HasField("pointedAtButton", typeof(GoPointerButton))
                     && HasField("currentLookDistance", typeof(float));
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the GoPointer look fields - the game may have updated. " +
                    "Other mods' look fixes may still reach items behind boat walls.");
            }
            return found;
        }

        [HarmonyPriority(Priority.Last)]
        [HarmonyAfter("com.othermodder.sailwind.fixes", "com.othermodder.sailwind.firewoodbundle")]
        static void Postfix(Ray ___raycastRay, RaycastHit ___hit, ref GoPointerButton ___pointedAtButton,
            ref float ___currentLookDistance)
        {
            // Only ShipItem targets are checked; buttons that are not items pass through
            // unchanged.
            var item = ___pointedAtButton as ShipItem;
            if (item == null) return;
            if (!ModConfig.FixReachingThroughWalls.Value) return;
            // A target that is the item the raycast hit was already handled by the wall step in
            // Raycast. Only a target that differs from the hit, such as one chosen by another
            // postfix, is checked again.
            if (item == BoatWalls.ItemFrom(___hit.collider)) return;

            Vector3 target;
            var collider = item.GetComponent<Collider>();
            // Prefers the exact point where the ray meets the item's collider. Failing that, it
            // uses the point along the ray at the current look distance. With neither, there is no
            // point to test, so the target is kept.
            if (collider != null && collider.Raycast(___raycastRay, out var colliderHit, MaxLookDistance))
            {
                target = colliderHit.point;
            }
            else if (___currentLookDistance > 0f)
            {
                target = ___raycastRay.origin + ___raycastRay.direction.normalized * ___currentLookDistance;
            }
            else
            {
                return;
            }

            if (!BoatWalls.FindWall(___raycastRay.origin, target, item, out _)) return;
            // ForceUnlook is called while the reference is still set, then the target and the look
            // distance are both cleared.
            ___pointedAtButton.ForceUnlook();
            ___pointedAtButton = null;
            ___currentLookDistance = 0f;
        }

        static bool HasField(string name, Type type)
        {
            var field = AccessTools.Field(typeof(GoPointer), name);
            return field != null && field.FieldType == type;
        }
    }
}
