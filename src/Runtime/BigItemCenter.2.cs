/*
 * Measures where a pickupable item's visual centre lies relative to its transform position, and
 * turns that offset back into a world point. The centre comes from the bounds of the mesh on the
 * item itself. When that mesh is missing or not rendered, it comes from a box around the rendered
 * meshes of the item and its children. MeasurePivotToCenter gives an offset that ToWorld turns
 * back into a world point as the item moves and turns. TryGetOwnMeshCenter gives a world point
 * directly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZenraVo.Runtime
{
    // The item's own mesh is preferred, so effects held with the item do not throw the
    // centre off. Points are measured from transform.position in the item's rotation.
    internal static class BigItemCenter
    {
        /// <summary>
        /// Returns zero when nothing rendered is found, so the centre falls back to the transform
        /// position.
        /// </summary>
        public static Vector3 MeasurePivotToCenter(PickupableItem item)
        {
            if (!TryGetOwnMeshBounds(item, out Bounds bounds)
                && !TryGetRenderedBounds(item, out bounds))
            {
                return Vector3.zero;
            }
            return ToRotationFrame(item, bounds.center);
        }

        public static bool TryGetOwnMeshCenter(PickupableItem item, out Vector3 center)
        {
            bool found = TryGetOwnMeshBounds(item, out Bounds bounds);
            center = found ? item.transform.TransformPoint(bounds.center) : Vector3.zero;
            return found;
        }

        public static Vector3 ToWorld(PickupableItem item, Vector3 pivotToCenter)
        {
            Transform transform = item.transform;
            return transform.position + transform.rotation * pivotToCenter;
        }

        /// <summary>
        /// TransformPoint followed by removing position and rotation leaves the scale applied. A
        /// mesh centre of (0, 0.5, 0) on an item scaled by 2 gives (0, 1, 0), the real distance
        /// along the item's up axis that ToWorld needs.
        /// </summary>
        private static Vector3 ToRotationFrame(PickupableItem item, Vector3 pointInItem)
        {
            Transform transform = item.transform;
            return Quaternion.Inverse(transform.rotation) * (transform.TransformPoint(pointInItem) - transform.position);
        }

        private static bool TryGetOwnMeshBounds(PickupableItem item, out Bounds boundsInItem)
        {
            MeshFilter meshFilter = item.GetComponent<MeshFilter>();
            bool found = meshFilter != null && IsRendered(meshFilter);
            // Mesh bounds are in the mesh's own space, which here is the item's space because the
            // filter sits on the item.
            boundsInItem = found ? meshFilter.sharedMesh.bounds : default(Bounds);
            return found;
        }

        private static bool TryGetRenderedBounds(PickupableItem item, out Bounds boundsInItem)
        {
            boundsInItem = default(Bounds);
            bool found = false;
            // This matrix takes world points into the item's space. Combined with each child's
            // local-to-world matrix, it maps that child's mesh space into the item's space.
            Matrix4x4 worldToItem = item.transform.worldToLocalMatrix;
            foreach (MeshFilter meshFilter in item.GetComponentsInChildren<MeshFilter>())
            {
                if (!IsRendered(meshFilter))
                {
                    continue;
                }
                Matrix4x4 meshToItem = worldToItem * meshFilter.transform.localToWorldMatrix;
                // All eight corners are mapped because a rotated child's box spreads out in the
                // item's space in ways its centre and size alone do not show.
                foreach (Vector3 corner in GetCorners(meshFilter.sharedMesh.bounds))
                {
                    Vector3 pointInItem = meshToItem.MultiplyPoint3x4(corner);
                    if (found)
                    {
                        boundsInItem.Encapsulate(pointInItem);
                    }
                    else
                    {
                        // The first corner starts a zero-size box; encapsulating into the default
                        // box would also pull in the item's origin.
                        boundsInItem = new Bounds(pointInItem, Vector3.zero);
                    }
                    found = true;
                }
            }
            return found;
        }

        private static bool IsRendered(MeshFilter meshFilter)
        {
            MeshRenderer renderer = meshFilter.GetComponent<MeshRenderer>();
            // A mesh without a renderer, or with a disabled one, is skipped so hidden parts do not
            // move the centre.
            return meshFilter.sharedMesh != null && renderer != null && renderer.enabled;
        }

        private static IEnumerable<Vector3> GetCorners(Bounds bounds)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            yield return new Vector3(min.x, min.y, min.z);
            yield return new Vector3(min.x, min.y, max.z);
            yield return new Vector3(min.x, max.y, min.z);
            yield return new Vector3(min.x, max.y, max.z);
            yield return new Vector3(max.x, min.y, min.z);
            yield return new Vector3(max.x, min.y, max.z);
            yield return new Vector3(max.x, max.y, min.z);
            yield return new Vector3(max.x, max.y, max.z);
        }
    }
}
