/*
 * Binds private members of PickupableBoatMooringRope by name and type when the class loads, and
 * offers length helpers built on them. AreFound is true only when every member bound, so it should
 * be checked before any of them is used.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace ZenraVo.Runtime
{
    /// <summary>
    /// The mooring line's private members, found by name.
    /// </summary>
    internal static class MooringLineFields
    {
        public static readonly AccessTools.FieldRef<PickupableBoatMooringRope, SpringJoint> MooredSpring =
            Find<SpringJoint>("mooredToSpring");

        public static readonly AccessTools.FieldRef<PickupableBoatMooringRope, Transform> HomeParent =
            Find<Transform>("initialParent");

        /// <summary>
        /// Bound to the field named wasKinematic, and read and written here as the due-length flag.
        /// </summary>
        public static readonly AccessTools.FieldRef<PickupableBoatMooringRope, bool> IsLengthDue =
            Find<bool>("wasKinematic");

        private static readonly Func<PickupableBoatMooringRope, float> CurrentDistanceSquared = FindDistanceMeasure();

        public static bool AreFound =>
            MooredSpring != null && HomeParent != null && IsLengthDue != null && CurrentDistanceSquared != null;

        /// <summary>
        /// The game's measure is squared, so a squared distance of 9 gives a distance of 3.
        /// </summary>
        public static float MeasureDistance(PickupableBoatMooringRope line) =>
            Mathf.Sqrt(CurrentDistanceSquared(line));

        /// <summary>
        /// Sets the spring's length and the rope's own length to match.
        /// </summary>
        public static void SetLength(PickupableBoatMooringRope line, SpringJoint spring, float length)
        {
            spring.maxDistance = length;
            // The rope keeps its length squared: a length of 3 puts 3 on the spring and stores 9
            // here.
            line.currentRopeLengthSquared = length * length;
        }

        private static AccessTools.FieldRef<PickupableBoatMooringRope, T> Find<T>(string name)
        {
            var field = AccessTools.Field(typeof(PickupableBoatMooringRope), name);
            return field != null && field.FieldType == typeof(T)
                ? AccessTools.FieldRefAccess<PickupableBoatMooringRope, T>(field)
                : null;
        }

        private static Func<PickupableBoatMooringRope, float> FindDistanceMeasure()
        {
            var method = AccessTools.Method(typeof(PickupableBoatMooringRope), "GetCurrentDistanceSquared");
            // Only a parameterless instance method returning float fits, and the delegate is open,
            // taking the line as its argument.
            return method != null && !method.IsStatic && method.ReturnType == typeof(float) && method.GetParameters().Length == 0
                ? (Func<PickupableBoatMooringRope, float>)Delegate.CreateDelegate(
                    typeof(Func<PickupableBoatMooringRope, float>), method)
                : null;
        }
    }
}
