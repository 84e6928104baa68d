// Plain stand-in for the Unity engine's Collider: only the members the mod calls, with simple working bodies.
// A collider is a box or a sphere in its physics pose: on a Rigidbody, the body's position and rotation
// (which may differ from the drawn Transform) carry the collider along.
using System;

namespace UnityEngine
{
	public partial class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

		// The local shape: a box (center, size) or, when sphere is true, a sphere of radius size.x / 2.
		internal virtual void LocalShape(out Vector3 center, out Vector3 size, out bool sphere)
		{
			center = Vector3.zero;
			size = Vector3.one;
			sphere = false;
		}

		// Whether physics queries see this collider now.
		internal bool InScene => enabled && !destroyed && gameObject != null && gameObject.activeInHierarchy;

		// The drawn pose, moved along with the rigid shift from the body's Transform to the body's own pose.
		internal Matrix4x4 PhysicsMatrix()
		{
			Matrix4x4 m = transform.localToWorldMatrix;
			Rigidbody body = attachedRigidbody;
			if (body == null) return m;
			Transform drawn = body.transform;
			return Matrix4x4.TRS(body.position, body.rotation, Vector3.one)
				* Matrix4x4.TRS(drawn.position, drawn.rotation, Vector3.one).inverse * m;
		}

		internal Shape WorldShape() => Shape.Of(this, PhysicsMatrix());

		// World box around the shape in its physics pose.
		public Bounds bounds
		{
			get
			{
				Shape s = WorldShape();
				if (s.Sphere) return new Bounds(s.Center, Vector3.one * (2f * s.Radius));
				Vector3 e = new Vector3(Reach(s, 0), Reach(s, 1), Reach(s, 2));
				return new Bounds(s.Center, e * 2f);
			}
		}

		static float Reach(Shape s, int axis) =>
			Math.Abs(s.X[axis]) * s.Half.x + Math.Abs(s.Y[axis]) * s.Half.y + Math.Abs(s.Z[axis]) * s.Half.z;

		// This collider alone; no hit when the ray starts inside it.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default;
			if (!InScene || !WorldShape().Cast(ray, out float distance, out Vector3 normal) || distance > maxDistance) return false;
			hitInfo = new RaycastHit { hitCollider = this, distance = distance, point = ray.GetPoint(distance), normal = normal };
			return true;
		}
	}
}
