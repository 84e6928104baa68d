/*
 * Decides when items on the player's moving boat get extra handling. IsActive combines the
 * configured mode with the player not sleeping, not in bed and not using the boat camera. Both
 * Place and ChecksDrawnHits rely on MovesInStep, which reads the player's boat rigidbody from
 * MovingBoatLook and measures how far the given point moves in one fixed step.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    // Aiming at items on a boat that moves: a loose item on the player's boat is nudged and put
    // back so its transform counts as changed, and drawn hits are checked only while the boat
    // moves far enough in one physics step to matter.
    internal static class AimingPlacement
    {
        /// <summary>
        /// Measured in world units per physics step. At a point velocity of 0.5 per second and a
        /// fixed step of 0.02 the point moves 0.01, which just reaches this limit.
        /// </summary>
        const float MinLag = 0.01f;
        const int ItemInCrateLayer = 26;

        private static readonly Vector3 SyncNudge = new Vector3(0f, 0.001f, 0f);

        public static bool IsActive
        {
            get
            {
                return FixGuard.IsOn(ModConfig.FixAimingOnMovingBoats, AimingFixMode.BodyCorrection)
                    && !GameState.sleeping && !GameState.inBed && !BoatCamera.on;
            }
        }

        // Only for an item that is not held, not in a crate and on the player's current boat, and
        // only while that boat moves at the item's position.
        public static void Place(ShipItem item)
        {
            if (item.held || item.gameObject.layer == ItemInCrateLayer || (object)item.currentActualBoat != GameState.currentBoat)
            {
                return;
            }
            Transform transform = item.transform;
            if (!MovesInStep(transform.position))
            {
                return;
            }
            Vector3 localPosition = transform.localPosition;
            // The original value is written back at once, so the item ends where it was; only the
            // two writes remain.
            transform.localPosition = localPosition + SyncNudge;
            transform.localPosition = localPosition;
        }

        public static bool ChecksDrawnHits(Ray ray)
        {
            return IsActive && MovesInStep(ray.origin);
        }

        private static bool MovesInStep(Vector3 point)
        {
            Rigidbody boat = MovingBoatLook.PlayerBoat();
            return boat != null && boat.GetPointVelocity(point).magnitude * Time.fixedDeltaTime >= MinLag;
        }
    }
}
