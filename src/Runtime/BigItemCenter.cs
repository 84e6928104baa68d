/*
 * Measures where a container's mesh centre sits relative to its pivot. It tries the item's own
 * drawn mesh first, then falls back to a box around every drawn mesh in its hierarchy, and returns
 * zero when neither exists. ToWorld turns the stored offset back into a world point from the
 * item's current position and rotation, so it follows the item as it turns. TryGetOwnMeshCenter
 * gives a world centre from the own mesh alone.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZenraVo.Runtime
{
    // The geometric centre of a container, measured from the item's own mesh, or from all its drawn
    // meshes when it has no drawn mesh of its own. The offset from the pivot to that centre is kept
    // in the item's rotation frame.
    internal static class BigItemCenter
    {
        public static Vector3 MeasurePivotToCenter(PickupableItem item)
        {
            Bounds boundsInItem;
            return TryGetOwnMeshBounds(item, out boundsInItem) || TryGetRenderedBounds(item, out boundsInItem)
                ? ToRotationFrame(item, boundsInItem.center)
                : Vector3.zero;
        }

        public static bool TryGetOwnMeshCenter(PickupableItem item, out Vector3 center)
        {
            Bounds boundsInItem;
            bool found = TryGetOwnMeshBounds(item, out boundsInItem);
            center = found ? item.transform.TransformPoint(boundsInItem.center) : Vector3.zero;
            return found;
        }

        public static Vector3 ToWorld(PickupableItem item, Vector3 pivotToCenter)
        {
            Transform transform = item.transform;
            return transform.position + transform.rotation * pivotToCenter;
        }

        private static Vector3 ToRotationFrame(PickupableItem item, Vector3 pointInItem)
        {
            Transform transform = item.transform;
            // TransformPoint applies the item's scale, and removing position and rotation leaves a
            // scaled local offset. With scale 2 and a centre at local (0, 0.5, 0), the result is
            // (0, 1, 0).
            return Quaternion.Inverse(transform.rotation) * (transform.TransformPoint(pointInItem) - transform.position);
        }

        // The item's own mesh, if it is drawn. The bounds are returned in the item's own frame.
        private static bool TryGetOwnMeshBounds(PickupableItem item, out Bounds boundsInItem)
        {
            MeshFilter meshFilter = item.GetComponent<MeshFilter>();
            bool found = meshFilter != null && IsRendered(meshFilter);
            // The filter sits on the item itself, so its shared mesh bounds are already in the
            // item's frame.
            boundsInItem = found ? meshFilter.sharedMesh.bounds : new Bounds();
            return found;
        }

        // Every drawn mesh on the item and its children, measured in the item's own frame.
        private static bool TryGetRenderedBounds(PickupableItem item, out Bounds boundsInItem)
        {
            boundsInItem = new Bounds();
            bool found = false;
            // worldToLocalMatrix includes the item's scale, so child points land in the same frame
            // as the own-mesh bounds.
            Matrix4x4 worldToItem = item.transform.worldToLocalMatrix;
            foreach (MeshFilter meshFilter in item.GetComponentsInChildren<MeshFilter>())
            {
                if (!IsRendered(meshFilter))
                {
                    continue;
                }
                Matrix4x4 meshToItem = worldToItem * meshFilter.transform.localToWorldMatrix;
                // All eight corners are transformed, so a child that is rotated relative to the
                // item still gets fully enclosed by the axis-aligned box.
                foreach (Vector3 corner in GetCorners(meshFilter.sharedMesh.bounds))
                {
                    Vector3 pointInItem = meshToItem.MultiplyPoint3x4(corner);
                    if (found)
                    {
                        boundsInItem.Encapsulate(pointInItem);
                    }
                    else
                    {
                        // The first corner seeds a zero-size box, so the default Bounds at the
                        // origin is never pulled into the result.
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
