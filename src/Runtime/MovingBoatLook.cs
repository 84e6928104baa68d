/*
 * Corrects rays aimed at kinematic bodies whose Rigidbody pose differs from their transform within
 * a frame, such as a moving boat. PhysicsShift captures the rigid transform from a collider's
 * drawn pose to its physics pose. Raycast sends the ray through that shift and maps the hit back
 * to the drawn pose, and ToDrawn does the same for single points. SearchRadius estimates how far
 * the player's boat moved during this frame's fixed steps. Any exception turns the aiming fix off
 * through FixGuard.Stop and falls back to the plain result.
 */
using System;
using BepInEx.Configuration;
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    /// <summary>
    /// Maps rays and points between the drawn pose of a kinematic body and its pose in physics.
    /// </summary>
    static class MovingBoatLook
    {
        /// <summary>
        /// Maps a drawn point p to rotation * p + offset. The identity shift leaves every point and
        /// direction unchanged.
        /// </summary>
        public struct PhysicsShift
        {
            private Quaternion rotation;
            private Vector3 offset;

            /// <summary>
            /// The shift from a collider's drawn pose to its physics pose; none unless its body is kinematic.
            /// </summary>
            public static PhysicsShift Of(Collider collider)
            {
                Rigidbody body = collider.attachedRigidbody;
                if (body == null || !body.isKinematic)
                {
                    return new PhysicsShift { rotation = Quaternion.identity, offset = Vector3.zero };
                }

                Transform drawn = body.transform;
                // The rotation that carries the drawn orientation onto the body's. For example, a
                // drawn yaw of 10° and a body yaw of 12° give a 2° yaw.
                Quaternion rotation = body.rotation * Quaternion.Inverse(drawn.rotation);
                // The offset is chosen so that rotation * drawn.position + offset equals
                // body.position, which makes the drawn origin land exactly on the physics origin.
                return new PhysicsShift { rotation = rotation, offset = body.position - rotation * drawn.position };
            }

            public Ray ToPhysics(Ray ray)
            {
                // Directions take only the rotation, because the offset applies to points alone.
                return new Ray(rotation * ray.origin + offset, rotation * ray.direction);
            }

            public Vector3 PointToDrawn(Vector3 point)
            {
                // The exact inverse of ToPhysics for points.
                return Quaternion.Inverse(rotation) * (point - offset);
            }

            public Vector3 DirectionToDrawn(Vector3 direction)
            {
                return Quaternion.Inverse(rotation) * direction;
            }
        }

        private const float MinLag = 0.01f;

        private const float MaxLag = 1f;

        private const float Margin = 0.01f;

        private static Transform cachedHull;

        private static Rigidbody cachedBoat;

        /// <summary>
        /// The number of distinct fixed-step times seen since countedFrame began. The starting
        /// values of -1 never match a real frame or step time.
        /// </summary>
        private static int stepsThisFrame;
        private static int countedFrame = -1;
        private static float countedStepTime = -1f;

        /// <summary>
        /// How far the player's boat moves along the ray during this frame's fixed steps, or 0 when that is negligible.
        /// </summary>
        public static float SearchRadius(Ray ray, float maxDistance)
        {
            if (!FixGuard.IsOn(ModConfig.FixAimingOnMovingBoats, AimingFixMode.RayCorrection))
            {
                return 0f;
            }

            try
            {
                // The step is counted before the boat checks, so the per-frame count stays current
                // even when there is no boat.
                int steps = CountStep();
                Rigidbody boat = PlayerBoat();
                if (boat == null || GameState.sleeping || GameState.inBed || BoatCamera.on)
                {
                    return 0f;
                }

                // The faster of the ray's two ends is used, because a turning boat moves points at
                // different distances at different speeds. For example, 5 m/s with a
                // fixedDeltaTime of 0.02 over 2 steps gives 0.2, which is returned as 0.21; a
                // value below 0.01 gives 0, and anything above 1 is capped at 1.01.
                float moved = Mathf.Max(boat.GetPointVelocity(ray.origin).magnitude, boat.GetPointVelocity(ray.GetPoint(maxDistance)).magnitude)
                    * Time.fixedDeltaTime * steps;
                return moved >= MinLag ? Mathf.Min(moved, MaxLag) + Margin : 0f;
            }
            catch (Exception exception)
            {
                FixGuard.Stop(ModConfig.FixAimingOnMovingBoats, exception);
                return 0f;
            }
        }

        /// <summary>
        /// A ray otherwise cast against the drawn scene, through the pose the same collider has in the physics scene this frame.
        /// </summary>
        public static bool Raycast(Collider collider, Ray ray, float maxDistance, out RaycastHit hit)
        {
            if (!ShiftsToDrawn())
            {
                // With the correction off and placement inactive, this is just the collider's own
                // raycast.
                return collider.Raycast(ray, out hit, maxDistance);
            }

            try
            {
                return RaycastWhereDrawn(collider, ray, maxDistance, out hit);
            }
            catch (Exception exception)
            {
                FixGuard.Stop(ModConfig.FixAimingOnMovingBoats, exception);
                return collider.Raycast(ray, out hit, maxDistance);
            }
        }

        public static bool RaycastWhereDrawn(Collider collider, Ray ray, float maxDistance, out RaycastHit hit)
        {
            PhysicsShift shift = PhysicsShift.Of(collider);
            // maxDistance is unchanged because the shift is rigid and keeps lengths.
            if (!collider.Raycast(shift.ToPhysics(ray), out hit, maxDistance))
            {
                return false;
            }

            hit.point = shift.PointToDrawn(hit.point);
            // The normal, as a direction, takes only the inverse rotation.
            hit.normal = shift.DirectionToDrawn(hit.normal);
            return true;
        }

        /// <summary>
        /// A point in the collider's physics pose, moved to its drawn pose.
        /// </summary>
        public static Vector3 ToDrawn(Collider collider, Vector3 physicsPoint)
        {
            if (!ShiftsToDrawn())
            {
                return physicsPoint;
            }

            try
            {
                return PhysicsShift.Of(collider).PointToDrawn(physicsPoint);
            }
            catch (Exception exception)
            {
                FixGuard.Stop(ModConfig.FixAimingOnMovingBoats, exception);
                return physicsPoint;
            }
        }

        private static bool ShiftsToDrawn()
        {
            // The shift also applies while AimingPlacement is active, even when the ray correction
            // mode is off.
            return FixGuard.IsOn(ModConfig.FixAimingOnMovingBoats, AimingFixMode.RayCorrection) || AimingPlacement.IsActive;
        }

        /// <summary>
        /// Counts the fixed steps seen in the current frame.
        /// </summary>
        private static int CountStep()
        {
            if (Time.frameCount != countedFrame)
            {
                countedFrame = Time.frameCount;
                stepsThisFrame = 0;
            }

            // A new frame always counts its first call. Later calls count again only when
            // fixedUnscaledTime has changed, so three calls spread over two fixed steps return 1,
            // 1 and 2.
            if (stepsThisFrame == 0 || Time.fixedUnscaledTime != countedStepTime)
            {
                countedStepTime = Time.fixedUnscaledTime;
                stepsThisFrame++;
            }

            return stepsThisFrame;
        }

        /// <returns>The body the current boat's hull is under, or null.</returns>
        public static Rigidbody PlayerBoat()
        {
            Transform hull = GameState.currentBoat;
            // The body is looked up only when currentBoat changes. GetComponentInParent also
            // checks the hull itself.
            if (hull != cachedHull)
            {
                cachedHull = hull;
                cachedBoat = hull != null ? hull.GetComponentInParent<Rigidbody>() : null;
            }

            return cachedBoat;
        }
    }
}
