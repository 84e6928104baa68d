/*
 * Looks for a wall between the player and a point on an item. FindWall searches the item's boat
 * and then the player's boat for the nearest hit on the segment from origin to the point, then
 * asks IsBehindWall whether the item's centre is also behind a wall on either boat. Every search
 * converts points with ToWalk, casts against the wall mask and keeps only hits under that walk
 * transform. All casts share one hit buffer, so each result is read before the next cast.
 */
using UnityEngine;

namespace ZenraVo.Runtime
{
    // Finds a boat wall between the player and a point on an item, on the boat the item is on or on
    // the one the player walks on. A boat's walls are its walk colliders, which stand apart from the
    // boat itself, so rays are moved into the walk colliders' frame and hits are mapped back onto
    // the boat. A wall counts only when the item's centre is behind it as well.
    internal static class BoatWalls
    {
        /// <summary>
        /// RaycastNonAlloc fills at most 16 hits per cast in no fixed order, so the loops pick the
        /// nearest or farthest hit themselves.
        /// </summary>
        private static readonly RaycastHit[] Hits = new RaycastHit[16];
        private static readonly int WallMask;

        // How far past the centre a wall is looked for, and how far short of the target the
        // rays stop.
        const float WallDepth = 2f;
        const float TargetMargin = 0.03f;

        static BoatWalls()
        {
            int walkColliders = LayerMask.NameToLayer("WalkCols");
            IsSupported = walkColliders >= 0;
            // Shift binds before the bitwise or, so the mask is the WalkCols layer plus layer 0.
            // When the layer is missing, the mask is empty and the casts find nothing.
            WallMask = IsSupported ? 1 << walkColliders | 1 : 0;
        }

        public static bool IsSupported { get; }

        // The item a collider belongs to; an item's subcollider stands for its parent's collider.
        public static ShipItem ItemFrom(Collider collider)
        {
            if (collider == null)
            {
                return null;
            }
            // Subcolliders are tagged children, so the lookup moves to the parent's collider
            // before reading its ShipItem.
            if (collider.CompareTag("ItemSubcollider") && collider.transform.parent != null)
            {
                collider = collider.transform.parent.GetComponent<Collider>();
            }
            return collider == null ? null : collider.GetComponent<ShipItem>();
        }

        public static bool FindWall(Vector3 origin, Vector3 point, ShipItem item, out RaycastHit wall)
        {
            wall = new RaycastHit();
            // float.MaxValue means no wall hit has been kept on either boat.
            float nearest = float.MaxValue;

            Transform boat = item.currentActualBoat;
            Transform walk = item.currentWalkCol;
            bool onBoat = boat != null && walk != null;
            if (onBoat)
            {
                FindWallOnBoat(boat, walk, origin, point, ref wall, ref nearest);
            }

            // The boat the player walks on is searched too, unless it is the item's.
            Transform playerBoat = GameState.currentBoat;
            Transform playerWalk = PlayerWalkCol();
            bool onPlayerBoat = playerWalk != null && (playerBoat != boat || playerWalk != walk);
            if (onPlayerBoat)
            {
                FindWallOnBoat(playerBoat, playerWalk, origin, point, ref wall, ref nearest);
            }
            if (nearest == float.MaxValue)
            {
                return false;
            }

            Vector3 centre = Centre(item);
            // A hit on either boat leads here, but the answer comes from the centre test on each
            // searched boat, item's boat first.
            return onBoat && IsBehindWall(boat, walk, origin, centre)
                || onPlayerBoat && IsBehindWall(playerBoat, playerWalk, origin, centre);
        }

        // The walk collider the player stands in: the character's parent, when the observer mirror
        // is on the current boat and the character is under neither the boat nor the shifting world.
        private static Transform PlayerWalkCol()
        {
            Transform boat = GameState.currentBoat;
            if (boat == null || Refs.charController == null || Refs.observerMirror == null || Refs.observerMirror.transform.parent != boat)
            {
                return null;
            }
            Transform walk = Refs.charController.transform.parent;
            return walk != null && walk != boat && walk != Refs.shiftingWorld ? walk : null;
        }

        // Casts from origin toward point in the walk colliders' frame and keeps the nearest wall
        // hit, mapped back onto the boat.
        private static void FindWallOnBoat(
            Transform boat, Transform walk, Vector3 origin, Vector3 point,
            ref RaycastHit wall, ref float nearest)
        {
            Vector3 from = ToWalk(boat, walk, origin);
            Vector3 delta = ToWalk(boat, walk, point) - from;
            float length = delta.magnitude;

            // A point within 0.03 of the origin gives no cast at all.
            float target = length - TargetMargin;
            if (target <= 0f)
            {
                return;
            }
            int count = Physics.RaycastNonAlloc(from, delta / length, Hits, target, WallMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = Hits[i];
                if (hit.collider == null || !hit.collider.transform.IsChildOf(walk))
                {
                    continue;
                }
                // The hit lies on the walk copy, so its point and normal are carried through the
                // walk's local space into the boat's. The distance is measured in world space from
                // the real origin.
                Vector3 pointOnBoat = boat.TransformPoint(walk.InverseTransformPoint(hit.point));
                float distance = Vector3.Distance(origin, pointOnBoat);
                if (distance < nearest)
                {
                    nearest = distance;
                    hit.point = pointOnBoat;
                    hit.normal = boat.TransformDirection(walk.InverseTransformDirection(hit.normal));
                    hit.distance = distance;
                    wall = hit;
                }
            }
        }

        private static bool IsBehindWall(Transform boat, Transform walk, Vector3 origin, Vector3 centre)
        {
            Vector3 from = ToWalk(boat, walk, origin);
            Vector3 to = ToWalk(boat, walk, centre);
            Vector3 delta = to - from;
            float length = delta.magnitude;
            // An origin at the centre gives no segment, so the centre does not count as behind a
            // wall.
            if (length <= 0f)
            {
                return false;
            }
            Vector3 along = delta / length;

            // With no walk surface between the player and the centre, nothing is in the way.
            if (NearestSurface(walk, from, along, length) < 0f)
            {
                return false;
            }
            // Casting back from the centre toward the player finds a surface only when the centre
            // is outside that wall. A ray that starts inside a collider does not hit it.
            if (NearestSurface(walk, to, -along, length) >= 0f)
            {
                return true;
            }

            // Reached when a surface lies ahead of the player but none is found looking back from
            // the centre. For example, the centre sits 0.1 inside a wall's back face with nothing
            // else ahead: the forward cast finds nothing (-1), the back cast from 2 ahead meets
            // that face at 1.9, and the result is false.
            float toWall = NearestSurface(walk, to, along, WallDepth);
            float wallLength = FarthestSurface(walk, to + along * WallDepth, -along, WallDepth);
            return !(wallLength >= 0f && (toWall < 0f || WallDepth - wallLength < toWall));
        }

        private static float NearestSurface(Transform walk, Vector3 from, Vector3 direction, float length)
        {
            float nearest = -1f;
            int count = Physics.RaycastNonAlloc(from, direction, Hits, length, WallMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = Hits[i];
                if (hit.collider != null && hit.collider.transform.IsChildOf(walk) && (nearest < 0f || hit.distance < nearest))
                {
                    nearest = hit.distance;
                }
            }
            return nearest;
        }

        private static float FarthestSurface(Transform walk, Vector3 from, Vector3 direction, float length)
        {
            float farthest = -1f;
            int count = Physics.RaycastNonAlloc(from, direction, Hits, length, WallMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = Hits[i];
                if (hit.collider != null && hit.collider.transform.IsChildOf(walk) && hit.distance > farthest)
                {
                    farthest = hit.distance;
                }
            }
            return farthest;
        }

        private static Vector3 Centre(ShipItem item)
        {
            Collider collider = item.GetComponent<Collider>();
            return collider == null ? item.transform.position : MovingBoatLook.ToDrawn(collider, collider.bounds.center);
        }

        private static Vector3 ToWalk(Transform boat, Transform walk, Vector3 worldPoint)
        {
            // Keeps the point's position local to the boat but expresses it on the walk transform.
            // A point 1 unit along the boat's local z becomes 1 unit along the walk's local z.
            return walk.TransformPoint(boat.InverseTransformPoint(worldPoint));
        }
    }
}
