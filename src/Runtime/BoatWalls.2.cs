/*
 * Decides whether a boat wall stands between a viewpoint and a held item, and returns the nearest
 * wall hit in world coordinates. FindWall keeps the nearest hit across both boats. IsBehindWall
 * then checks that the item's centre itself lies past a wall. Walk colliders are separate
 * transforms from their boats, so points go through ToWalk before a cast and hits are mapped back
 * through the boat afterwards. All casts share one hit buffer, and each function reads it right
 * after its own cast.
 */
using HarmonyLib;
using UnityEngine;

namespace ZenraVo.Runtime
{
    // Finds boat walls between a point of view and a held item. Rays are cast on the
    // walk collider of the item's own boat and, when different, of the boat the
    // player is standing on.
    internal static class BoatWalls
    {
        /// <summary>
        /// The ray toward the target stops this far short of it, so a surface right at the target
        /// point is not reported as a wall.
        /// </summary>
        private const float TargetMargin = 0.03f;
        /// <summary>
        /// How far past the item's centre IsBehindWall probes when the centre may lie inside a
        /// wall.
        /// </summary>
        private const float WallDepth = 2f;

        /// <summary>
        /// Each cast sees at most 16 hits, and RaycastNonAlloc drops any beyond that. The next cast
        /// overwrites the buffer.
        /// </summary>
        private static readonly RaycastHit[] Hits = new RaycastHit[16];
        private static readonly int WallMask;

        static BoatWalls()
        {
            int wallCols = LayerMask.NameToLayer("WalkCols");
            IsSupported = wallCols >= 0;
            // The mask is the WalkCols layer plus layer 0. Without a WalkCols layer the mask is 0
            // and IsSupported is false for callers to check.
            WallMask = IsSupported ? (1 << wallCols) | 1 : 0;
        }

        public static bool IsSupported { get; }

        public static ShipItem ItemFrom(Collider collider)
        {
            if (collider == null)
            {
                return null;
            }
            // A subcollider stands for its parent's collider, so the ShipItem is looked up on the
            // parent.
            if (collider.CompareTag("ItemSubcollider") && collider.transform.parent != null)
            {
                collider = collider.transform.parent.GetComponent<Collider>();
            }
            return collider != null ? collider.GetComponent<ShipItem>() : null;
        }

        public static bool FindWall(Vector3 origin, Vector3 point, ShipItem item, out RaycastHit wall)
        {
            wall = default(RaycastHit);
            float nearest = float.MaxValue;

            Transform itemBoat = item.currentActualBoat;
            Transform itemWalkCol = item.currentWalkCol;
            bool itemReady = itemBoat != null && itemWalkCol != null;
            if (itemReady)
            {
                FindWallOnBoat(itemBoat, itemWalkCol, origin, point, ref wall, ref nearest);
            }

            Transform playerBoat = GameState.currentBoat;
            Transform playerWalkCol = PlayerWalkCol();
            // The player's boat is skipped when it has the same boat and walk collider as the
            // item, so the same walls are not cast twice.
            bool playerReady = playerWalkCol != null
                && (playerBoat != itemBoat || playerWalkCol != itemWalkCol);
            if (playerReady)
            {
                FindWallOnBoat(playerBoat, playerWalkCol, origin, point, ref wall, ref nearest);
            }

            // No hit on either boat leaves nearest at its starting value.
            if (nearest == float.MaxValue)
            {
                return false;
            }

            // Only a wall the item is genuinely behind, on the item's own boat or
            // on the boat carrying the player.
            Vector3 centre = Centre(item);
            // One boat confirming is enough; a boat that was not cast on is not asked.
            bool inBoat = itemReady && IsBehindWall(itemBoat, itemWalkCol, origin, centre);
            bool onBoat = playerReady && IsBehindWall(playerBoat, playerWalkCol, origin, centre);
            return inBoat || onBoat;
        }

        // The walk collider the player stands in, when the player is on the current boat.
        private static Transform PlayerWalkCol()
        {
            Transform boat = GameState.currentBoat;
            // Without a current boat, or with the observer mirror not under it, the player counts
            // as not being on a boat.
            if (boat == null || Refs.charController == null
                || Refs.observerMirror == null || Refs.observerMirror.transform.parent != boat)
            {
                return null;
            }
            Transform walkCol = Refs.charController.transform.parent;
            // The character's parent counts as a walk collider only when it is neither the boat
            // nor the shifting world.
            if (walkCol == null || walkCol == boat || walkCol == Refs.shiftingWorld)
            {
                return null;
            }
            return walkCol;
        }

        // The ray is cast in the walk collider's space, and what it hits is mapped
        // back onto the boat in the world.
        private static void FindWallOnBoat(Transform boat, Transform walk, Vector3 origin,
            Vector3 point, ref RaycastHit wall, ref float nearest)
        {
            Vector3 walkOrigin = ToWalk(boat, walk, origin);
            Vector3 direction = ToWalk(boat, walk, point) - walkOrigin;
            // A target 1 m away gives a 0.97 m ray; a target closer than 0.03 m gives no cast and
            // no wall.
            float length = direction.magnitude - TargetMargin;
            if (length <= 0f)
            {
                return;
            }

            int count = Physics.RaycastNonAlloc(walkOrigin, direction.normalized, Hits,
                length, WallMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = Hits[i];
                // Hits on colliders outside this walk collider, such as another boat's, are
                // ignored.
                if (hit.collider == null || !hit.collider.transform.IsChildOf(walk))
                {
                    continue;
                }

                // The point and normal are mapped back through the boat into the world the caller
                // sees. The distance is measured from the world origin, which lets hits from the
                // two boats be compared through nearest.
                Vector3 worldPoint = boat.TransformPoint(walk.InverseTransformPoint(hit.point));
                float distance = Vector3.Distance(origin, worldPoint);
                if (distance >= nearest)
                {
                    continue;
                }
                nearest = distance;
                hit.point = worldPoint;
                hit.normal = boat.TransformDirection(walk.InverseTransformDirection(hit.normal));
                hit.distance = distance;
                wall = hit;
            }
        }

        // The item is behind a wall when a ray from the origin reaches a surface before
        // the item's centre, unless probing past the centre shows the centre lies within
        // that wall's own solid.
        private static bool IsBehindWall(Transform boat, Transform walk, Vector3 origin, Vector3 centre)
        {
            Vector3 walkOrigin = ToWalk(boat, walk, origin);
            Vector3 walkCentre = ToWalk(boat, walk, centre);
            Vector3 difference = walkCentre - walkOrigin;
            float length = difference.magnitude;
            if (length <= 0f)
            {
                return false;
            }

            Vector3 direction = difference / length;
            // Nothing lies between origin and centre, so the item is not behind a wall.
            if (NearestSurface(walk, walkOrigin, direction, length) < 0f)
            {
                return false;
            }
            // Unity raycasts do not report a collider they start inside. A hit on the way back
            // from the centre therefore means the centre is outside the wall's solid and truly
            // behind it.
            if (NearestSurface(walk, walkCentre, -direction, length) >= 0f)
            {
                return true;
            }
            // No hit on the way back may mean the centre is inside a wall. Casting back toward the
            // centre from WallDepth ahead finds the far face, and WallDepth - far is that face's
            // distance from the centre. For a centre 0.5 m into a 1 m slab, near is -1 and far is
            // 1.5, so the item counts as inside the wall, not behind it.
            float near = NearestSurface(walk, walkCentre, direction, WallDepth);
            float far = FarthestSurface(walk, walkCentre + direction * WallDepth, -direction, WallDepth);
            // A face ahead that is nearer than the far face, or no far face at all, means the
            // centre is in open space and so behind the wall found earlier.
            return !(far >= 0f && (near < 0f || WallDepth - far < near));
        }

        private static float NearestSurface(Transform walk, Vector3 from, Vector3 direction, float length)
        {
            // -1 means no hit; any real hit distance is zero or more.
            float nearest = -1f;
            int count = Physics.RaycastNonAlloc(from, direction, Hits, length,
                WallMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = Hits[i];
                if (hit.collider != null && hit.collider.transform.IsChildOf(walk))
                {
                    if (nearest < 0f || hit.distance < nearest)
                    {
                        nearest = hit.distance;
                    }
                }
            }
            return nearest;
        }

        /// <summary>
        /// Returns the hit farthest along the ray, which for a ray cast back toward the centre is
        /// the face closest to the centre.
        /// </summary>
        private static float FarthestSurface(Transform walk, Vector3 from, Vector3 direction, float length)
        {
            float farthest = -1f;
            int count = Physics.RaycastNonAlloc(from, direction, Hits, length,
                WallMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = Hits[i];
                if (hit.collider != null && hit.collider.transform.IsChildOf(walk)
                    && hit.distance > farthest)
                {
                    farthest = hit.distance;
                }
            }
            return farthest;
        }

        private static Vector3 Centre(ShipItem item)
        {
            var collider = item.GetComponent<Collider>();
            // Falls back to the transform position when the item has no collider.
            return collider != null ? collider.bounds.center : item.transform.position;
        }

        private static Vector3 ToWalk(Transform boat, Transform walk, Vector3 worldPoint)
        {
            // The world point is expressed in the boat's local space and placed at the same local
            // position under the walk collider.
            return walk.TransformPoint(boat.InverseTransformPoint(worldPoint));
        }
    }
}
