/*
 * Rewrites two PickupableItemCollisionChecker methods so that their calls to
 * Physics.ComputePenetration go to a wrapper here instead. The wrapper passes a result on only
 * when the test hits and both direction and distance are finite. Otherwise it reports no
 * penetration with zero values, so a NaN or infinite push never reaches the carried item. Whether
 * to patch is decided once, at patch time, from the setting and from finding both methods and the
 * Physics overload.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Patches
{
    [HarmonyPatch]
    internal static class CarriedItemPushPatch
    {
        private const string DistanceMethod = "UpdateDecolDistance";

        /// <summary>
        /// The exact eight-parameter overload whose last two out-values are passed by reference,
        /// which is the call the target methods make.
        /// </summary>
        private static readonly MethodInfo VanillaPenetration = AccessTools.Method(
            typeof(Physics),
            "ComputePenetration",
            new[]
            {
                typeof(Collider),
                typeof(Vector3),
                typeof(Quaternion),
                typeof(Collider),
                typeof(Vector3),
                typeof(Quaternion),
                typeof(Vector3).MakeByRefType(),
                typeof(float).MakeByRefType(),
            }
        );

        /// <summary>
        /// Harmony calls Prepare first with a null original for the whole class, then once per
        /// target method. Only the first call checks anything.
        /// </summary>
        private static bool Prepare(MethodBase original)
        {
            if (original != null)
            {
                return true;
            }

            // Read only when patches are applied, so changing the setting later neither adds nor
            // removes the patch.
            if (!ModConfig.FixCarriedItemsVanishing.Value)
            {
                return false;
            }

            var found =
                VanillaPenetration != null
                && AccessTools.Method(typeof(PickupableItemCollisionChecker), "GetDecollision") != null
                && AccessTools.Method(typeof(PickupableItemCollisionChecker), DistanceMethod) != null;
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the held item push - the game may have updated. Big items may still vanish while you carry them."
                );
            }

            return found;
        }

        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(PickupableItemCollisionChecker), "GetDecollision");
            yield return AccessTools.Method(typeof(PickupableItemCollisionChecker), DistanceMethod);
        }

        private static IEnumerable<CodeInstruction> Transpiler(
            IEnumerable<CodeInstruction> instructions,
            MethodBase original
        )
        {
            // The wrapper has the same parameters as the Physics overload and is static, so it
            // takes the same arguments off the stack, and only the call operand needs to change.
            var replacement = AccessTools.Method(typeof(CarriedItemPushPatch), nameof(ComputePenetration));
            var code = new List<CodeInstruction>(instructions);
            var replaced = false;
            foreach (var instruction in code)
            {
                // Every matching call in the method is redirected, not just the first.
                if (instruction.Calls(VanillaPenetration))
                {
                    instruction.operand = replacement;
                    replaced = true;
                }
            }

            // If no call matched, the method's instructions are returned unchanged and the miss is
            // logged.
            if (!replaced)
            {
                Plugin.Log.LogError(
                    string.Format(
                        "Could not find the penetration test to patch in PickupableItemCollisionChecker.{0} - the game may have updated. "
                            + "Big items may still vanish while you carry them.",
                        original.Name
                    )
                );
            }

            return code;
        }

        private static bool ComputePenetration(
            Collider colliderA,
            Vector3 positionA,
            Quaternion rotationA,
            Collider colliderB,
            Vector3 positionB,
            Quaternion rotationB,
            out Vector3 direction,
            out float distance
        )
        {
            if (
                Physics.ComputePenetration(
                    colliderA,
                    positionA,
                    rotationA,
                    colliderB,
                    positionB,
                    rotationB,
                    out direction,
                    out distance
                ) && IsFinite(direction) && IsFinite(distance)
            )
            {
                return true;
            }

            // Out parameters must be assigned on every path. Zeroing them here also clears NaN or
            // infinite values left by the real call.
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
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }
    }
}
