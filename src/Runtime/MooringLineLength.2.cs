using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    /// <summary>
    /// Keeps a mooring line's length in its save data, pays it back out once the boat moves
    /// after loading, and takes in slack beyond it.
    /// </summary>
    internal static class MooringLineLength
    {
        private const float Tolerance = 0.01f;

        /// <summary>
        /// Keeps a moored line's spring length in its save data.
        /// </summary>
        public static void Remember(PickupableBoatMooringRope line)
        {
            var spring = MooringLineFields.MooredSpring(line);
            if (spring != null && MooringFix.IsAvailable)
            {
                SetKeptLength(line, spring.maxDistance);
            }
        }

        /// <summary>
        /// Keeps the saved length of a line tied back after loading, and marks it due for the
        /// line's next update while its boat moves.
        /// </summary>
        public static void RestoreAfterLoading(PickupableBoatMooringRope line, float savedLength)
        {
            SetKeptLength(line, savedLength);
            MooringLineFields.IsLengthDue(line) = true;
        }

        /// <summary>
        /// Before the rope's own update, while its boat moves: applies a due length, or takes
        /// in slack.
        /// </summary>
        public static void BeforeLineUpdate(PickupableBoatMooringRope line)
        {
            var spring = MooringLineFields.MooredSpring(line);
            if (spring == null || !MooringFix.IsAvailable)
            {
                return;
            }

            var boat = line.GetBoatRigidbody();
            if (boat == null || boat.isKinematic)
            {
                return;
            }

            if (MooringLineFields.IsLengthDue(line))
            {
                ApplyOnWaking(line, spring);
                return;
            }

            if (ModConfig.FixMooringLineLength.Value)
            {
                TakeInSlack(line, spring);
            }
        }

        /// <summary>
        /// Shortens a spring longer than the kept length towards the line's current distance,
        /// never below the kept length; a line stretched taut is left alone.
        /// </summary>
        private static void TakeInSlack(PickupableBoatMooringRope line, SpringJoint spring)
        {
            var keptLength = KeptLength(line);
            if (keptLength <= 0f || spring.maxDistance <= keptLength + Tolerance)
            {
                return;
            }

            var distance = MooringLineFields.MeasureDistance(line);
            if (distance < spring.maxDistance)
            {
                MooringLineFields.SetLength(line, spring, Mathf.Max(keptLength, distance));
            }
        }

        /// <summary>
        /// The first update with the boat moving: the kept length is paid back out, or the
        /// current distance is kept when there is none.
        /// </summary>
        private static void ApplyOnWaking(PickupableBoatMooringRope line, SpringJoint spring)
        {
            var distance = MooringLineFields.MeasureDistance(line);
            var keptLength = KeptLength(line);
            if (!ModConfig.FixMooringLineLength.Value || keptLength <= 0f)
            {
                SetKeptLength(line, distance);
                return;
            }

            MooringLineFields.IsLengthDue(line) = false;
            MooringLineFields.SetLength(line, spring, Mathf.Max(keptLength, distance));
        }

        /// <summary>
        /// The kept length is stored in the line's save data.
        /// </summary>
        private static float KeptLength(PickupableBoatMooringRope line)
        {
            var saveable = line.GetComponent<SaveableObject>();
            return saveable != null ? saveable.extraValue : 0f;
        }

        private static void SetKeptLength(PickupableBoatMooringRope line, float length)
        {
            var saveable = line.GetComponent<SaveableObject>();
            if (saveable != null)
            {
                saveable.extraValue = length;
            }
        }
    }
}
