/*
 * Changes what the look ray can hit. LookRayPatch rewrites GoPointer.DoRaycast so its first
 * Physics.Raycast call goes to Raycast here. That method drops the ItemInCrate layer from the
 * mask. When the hit belongs to an item and BoatWalls finds a wall between the eye and it, the
 * wall is reported as the hit instead. WallTargetCheckPatch then runs as a late postfix on the
 * same method: it clears a pointed-at item that another postfix chose if a wall stands between the
 * eye and that item.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Everything that can be looked at is found by a ray that stops at the first surface it
    /// meets - so items stored in crates could be picked up without opening them, and items
    /// behind boat walls could be reached through the wall.
    /// </summary>
    [HarmonyPatch(typeof(GoPointer), "DoRaycast")]
    internal static class LookRayPatch
    {
        /// <summary>
        /// This is the exact overload taking a Ray, an out hit, a distance and a mask. Raycast
        /// below has the same parameters, so swapping the call target leaves the arguments on the
        /// stack as they were.
        /// </summary>
        private static readonly MethodInfo VanillaRaycast = AccessTools.Method(typeof(Physics),
            "Raycast", new[] { typeof(Ray), typeof(RaycastHit).MakeByRefType(), typeof(float), typeof(int) });

        /// <summary>
        /// The ItemInCrate layer's bit; 0 while the layer is missing.
        /// </summary>
        private static int itemInCrateMask;

        /// <summary>
        /// Skipped if the look raycast can no longer be found.
        /// </summary>
        private static bool Prepare(MethodBase original)
        {
            if (VanillaRaycast == null)
            {
                Plugin.Log.LogWarning(@"Could not find the look raycast - the game may have updated. Items stored in crates or behind boat walls may still be reachable.");
                return false;
            }
            // Harmony calls Prepare once with null and then once per target method. Only the first
            // call does the layer lookups and warnings.
            if (original != null) // called again for the patched method: the lookups already ran
                return true;

            var layer = LayerMask.NameToLayer("ItemInCrate");
            // Example: if the layer were index 12, the mask would be 1 << 12, which is 4096. A
            // missing layer keeps the mask at 0, so ReachableLayers changes nothing.
            if (layer >= 0)
                itemInCrateMask = 1 << layer;
            else
                Plugin.Log.LogWarning(@"Could not find the ItemInCrate layer - the game may have updated. Items stored in crates may still be picked up without opening them.");

            if (!BoatWalls.IsSupported)
                Plugin.Log.LogWarning(@"Could not find the WalkCols layer - the game may have updated. Items behind boat walls may still be reachable.");
            return true;
        }

        /// <summary>
        /// Swaps the first Physics.Raycast of the look for Raycast below. The call overload is
        /// spelled out, so a changed call is reported instead of silently matched.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var replacement = AccessTools.Method(typeof(LookRayPatch), nameof(Raycast));
            var result = new List<CodeInstruction>(instructions);
            var patched = false;
            // Only the first matching call is replaced. The loop stops there, so any later raycast
            // in DoRaycast keeps the game's own call.
            foreach (var instruction in result)
            {
                if (instruction.Calls(VanillaRaycast))
                {
                    instruction.operand = replacement;
                    patched = true;
                    break;
                }
            }
            if (!patched)
                Plugin.Log.LogError(@"Could not find the look raycast to patch in GoPointer.DoRaycast - the game may have updated. Items stored in crates or behind boat walls may still be reachable.");
            // The list is returned even when nothing matched, so DoRaycast still runs as the game
            // wrote it.
            return result;
        }

        /// <summary>
        /// The ray as it was, except the crates' item layer does not stop it, and a boat wall
        /// between the eye and a hit item becomes the hit instead.
        /// </summary>
        private static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            // The crate layer is removed before the cast, so that part works even when the wall
            // check below is off or unsupported.
            var hitSomething = Physics.Raycast(ray, out hit, maxDistance, ReachableLayers(layerMask));
            if (!hitSomething || !BoatWalls.IsSupported
                || !FixGuard.IsOn(ModConfig.FixReachingThroughWalls))
                return hitSomething;

            try
            {
                var item = BoatWalls.ItemFrom(hit.collider);
                // Only hits on items are checked. A ray that ended on anything else has no item
                // for a wall to shield.
                if (item != null && BoatWalls.FindWall(ray.origin, hit.point, item, out var wall))
                    hit = wall;
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixReachingThroughWalls, e);
            }
            // If the wall test throws, hit still holds the original result, because it is assigned
            // only after FindWall succeeds. The return value stays true either way.
            return hitSomething;
        }

        /// <summary>
        /// The mask the look ray uses: the ItemInCrate layer is left out while the setting is
        /// on.
        /// </summary>
        public static int ReachableLayers(int layerMask) =>
            FixGuard.IsOn(ModConfig.FixReachingIntoCrates)
                ? layerMask & ~itemInCrateMask
                : layerMask;
    }

    /// <summary>
    /// Other fixes can leave an item pointed at that the ray itself did not end at. If a boat
    /// wall stands between the eye and that item, the look is taken away again.
    /// </summary>
    [HarmonyPatch(typeof(GoPointer), "DoRaycast")]
    internal static class WallTargetCheckPatch
    {
        /// <summary>
        /// This is the furthest distance along the ray at which the item's own collider is tested.
        /// </summary>
        private const float MaxLookDistance = 1.8f;

        /// <summary>
        /// Skipped if the wall test, or the fields it reads, can no longer be found.
        /// </summary>
        private static bool Prepare()
        {
            var supported = BoatWalls.IsSupported
                && HasField("raycastRay", typeof(Ray))
                && HasField("hit", typeof(RaycastHit))
                && HasField("pointedAtButton", typeof(GoPointerButton))
                && HasField("currentLookDistance", typeof(float));
            if (!supported)
                Plugin.Log.LogWarning(@"Could not find the GoPointer look fields - the game may have updated. Other mods' look fixes may still reach items behind boat walls.");
            return supported;
        }

        /// <summary>
        /// Runs last, after other mods' look fixes, and only takes away a look that a boat
        /// wall blocks.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        [HarmonyAfter("com.dizzy.sailwind.fixes", "com.dizzy.sailwind.firewoodbundle")]
        private static void Postfix(Ray ___raycastRay, RaycastHit ___hit,
            ref GoPointerButton ___pointedAtButton, ref float ___currentLookDistance)
        {
            try
            {
                var item = ___pointedAtButton as ShipItem;
                if (item == null
                    || !FixGuard.IsOn(ModConfig.FixReachingThroughWalls)
                    || item == BoatWalls.ItemFrom(___hit.collider)) // the ray already ended at it
                    return;

                Vector3 pointEnd;
                var collider = item.GetComponent<Collider>();
                // The end point is where the ray meets the item's own collider, or else the
                // distance the look already settled on. The direction is normalized first, so a
                // distance of 1.5 always lands 1.5 units from the eye, whatever the length of the
                // direction vector.
                if (collider != null && collider.Raycast(___raycastRay, out var bodyHit, MaxLookDistance))
                    pointEnd = bodyHit.point;
                else if (___currentLookDistance > 0f) // what the look has ended at already
                    pointEnd = ___raycastRay.origin + ___raycastRay.direction.normalized * ___currentLookDistance;
                else
                    return;

                // The wall hit is discarded: here it only matters whether a wall stands in
                // between, not where.
                if (!BoatWalls.FindWall(___raycastRay.origin, pointEnd, item, out _))
                    return;

                // The button is unlooked through its own ForceUnlook before the reference is
                // dropped. The distance is then reset to 0 along with it.
                ___pointedAtButton.ForceUnlook();
                ___pointedAtButton = null;
                ___currentLookDistance = 0f;
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixReachingThroughWalls, e);
            }
        }

        private static bool HasField(string name, Type type)
        {
            var field = AccessTools.Field(typeof(GoPointer), name);
            // The type must match exactly because the postfix binds these fields by name and type.
            return field != null && field.FieldType == type;
        }
    }
}
