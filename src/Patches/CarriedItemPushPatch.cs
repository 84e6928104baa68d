/*
 * A transpiler rewrites the held item's two decollision checks so that each call they make to the
 * Physics.ComputePenetration overload with two colliders and two out parameters goes to the
 * ComputePenetration here instead. The replacement runs the real test and passes its answer on
 * only when the direction and distance are finite; otherwise it reports no penetration.
 * TargetMethods names both checks, Prepare decides at patch time whether they are patched at all,
 * and the transpiler logs an error for a check where no call was found.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// PUSHING OUT WHAT YOU ARE HOLDING - The held item's decollision checks call
    /// Physics.ComputePenetration, which can answer with a direction or distance that is not a
    /// finite number. The calls in both checks are swapped for this mod's version, which answers
    /// such a result as no penetration, with a zero direction and distance, so big items do not
    /// vanish while you carry them.
    /// </summary>
    [HarmonyPatch]
    internal static class CarriedItemPushPatch
    {
        /// The game's second decollision check
        private const string DistanceMethod = "UpdateDecolDistance";

        /// The penetration test the game runs
        private static readonly MethodInfo VanillaPenetration = AccessTools.Method(
            typeof(Physics),
            "ComputePenetration",
            new[]
            {
                typeof(Collider), typeof(Vector3), typeof(Quaternion),
                typeof(Collider), typeof(Vector3), typeof(Quaternion),
                typeof(Vector3).MakeByRefType(), typeof(float).MakeByRefType(),
            });

        /// Only when the fix is on - off, neither target is patched. Missing members are warned
        /// about and the patch is left out rather than failing.
        private static bool Prepare(MethodBase original)
        {
            // Harmony calls Prepare once with no original for the class and again for each target;
            // only the class call does the checks, so each target call simply agrees.
            if (original != null)
            {
                return true;
            }
            // The setting is read only while patching, so switching it takes effect only the next
            // time the patches are applied.
            if (!ModConfig.FixCarriedItemsVanishing.Value)
            {
                return false;
            }
            // The out parameters are looked up as by-ref types, so a changed overload leaves
            // VanillaPenetration null and the patch out.
            bool found = VanillaPenetration != null
                && AccessTools.Method(typeof(PickupableItemCollisionChecker), "GetDecollision") != null
                && AccessTools.Method(typeof(PickupableItemCollisionChecker), DistanceMethod) != null;
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the held item push - the game may have updated. Big items may "
                    + "still vanish while you carry them.");
            }
            return found;
        }

        /// Both checks call the same penetration test
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(PickupableItemCollisionChecker), "GetDecollision");
            yield return AccessTools.Method(typeof(PickupableItemCollisionChecker), DistanceMethod);
        }

        /// Swaps the game's own test for this mod's answer where it is called
        private static IEnumerable<CodeInstruction> Transpiler(
            IEnumerable<CodeInstruction> instructions,
            MethodBase original)
        {
            // The replacement has the same static parameter list as the game's overload, so only
            // the call operand changes and the arguments already on the stack are used as they
            // are.
            MethodInfo replacement = AccessTools.Method(
                typeof(CarriedItemPushPatch),
                nameof(ComputePenetration));
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            bool swapped = false;
            // Every matching call is swapped, not just the first, and all other instructions are
            // returned unchanged.
            foreach (CodeInstruction instruction in code)
            {
                if (instruction.Calls(VanillaPenetration))
                {
                    instruction.operand = replacement;
                    swapped = true;
                }
            }
            // With no call swapped the method is returned as the game wrote it, so the check keeps
            // its old behaviour and only the error is logged.
            if (!swapped)
            {
                Plugin.Log.LogError(
                    $"Could not find the penetration test to patch in "
                    + $"PickupableItemCollisionChecker.{original.Name} - the game may have updated. "
                    + "Big items may still vanish while you carry them.");
            }
            return code;
        }

        /// <summary>
        /// The game's test, true only when it finds a penetration with a finite direction and
        /// distance; otherwise the direction and distance are zeroed.
        /// </summary>
        private static bool ComputePenetration(
            Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB,
            out Vector3 direction, out float distance)
        {
            // For example, a test that answers true with a distance of NaN, or with an infinite
            // direction component, falls through to the zeroing below and returns false, as though
            // the colliders did not overlap.
            if (Physics.ComputePenetration(
                    colliderA, positionA, rotationA, colliderB, positionB, rotationB,
                    out direction, out distance) &&
                IsFinite(direction) && IsFinite(distance))
            {
                return true;
            }
            // Out parameters must be set on every path; zero is written also when the real test
            // itself answered false.
            direction = Vector3.zero;
            distance = 0f;
            return false;
        }

        private static bool IsFinite(Vector3 vector)
        {
            return IsFinite(vector.x) && IsFinite(vector.y) && IsFinite(vector.z);
        }

        private static bool IsFinite(float value)
        {
            // NaN and both infinities count as not finite.
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }
    }
}
