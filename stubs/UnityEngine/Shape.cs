// Part of the plain Unity engine stand-in (no engine counterpart): the world shape of a collider, a box or a sphere,
// with the ray, distance and penetration math Physics and Collider use.
using System;

namespace UnityEngine
{
	internal struct Shape
	{
		public bool Sphere;
		public Vector3 Center, X, Y, Z, Half;
		public float Radius;

		public static Shape Of(Collider c, Matrix4x4 m)
		{
			c.LocalShape(out Vector3 center, out Vector3 size, out bool sphere);
			Vector3 x = m.MultiplyVector(Vector3.right), y = m.MultiplyVector(Vector3.up), z = m.MultiplyVector(Vector3.forward);
			var s = new Shape { Sphere = sphere, Center = m.MultiplyPoint3x4(center), X = x.normalized, Y = y.normalized, Z = z.normalized };
			if (sphere) s.Radius = size.x * 0.5f * Math.Max(x.magnitude, Math.Max(y.magnitude, z.magnitude));
			else s.Half = Vector3.Scale(size * 0.5f, new Vector3(x.magnitude, y.magnitude, z.magnitude));
			return s;
		}

		Vector3 Axis(int i) => i == 0 ? X : i == 1 ? Y : Z;

		// The point in (or on) the shape nearest to p.
		public Vector3 Closest(Vector3 p)
		{
			Vector3 d = p - Center;
			if (Sphere) return d.magnitude <= Radius ? p : Center + d.normalized * Radius;
			Vector3 q = Center;
			for (int i = 0; i < 3; i++) q += Axis(i) * Mathf.Clamp(Vector3.Dot(d, Axis(i)), -Half[i], Half[i]);
			return q;
		}

		public float Distance(Vector3 p) => (p - Closest(p)).magnitude;

		// Distance along the ray to where it enters the shape; false if it misses or starts inside.
		public bool Cast(Ray ray, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Vector3 o = ray.origin - Center, dir = ray.direction;
			if (Sphere)
			{
				float b = Vector3.Dot(o, dir), c = o.sqrMagnitude - Radius * Radius;
				if (c <= 0f) return false;
				float disc = b * b - c;
				if (disc < 0f || b > 0f) return false;
				distance = -b - (float)Math.Sqrt(disc);
				normal = (ray.GetPoint(distance) - Center).normalized;
				return true;
			}
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			int entryAxis = -1;
			for (int i = 0; i < 3; i++)
			{
				float oi = Vector3.Dot(o, Axis(i)), di = Vector3.Dot(dir, Axis(i));
				if (Math.Abs(di) < 1e-9f)
				{
					if (oi < -Half[i] || oi > Half[i]) return false;
					continue;
				}
				float t1 = (-Half[i] - oi) / di, t2 = (Half[i] - oi) / di;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				if (t1 > enter) { enter = t1; entryAxis = i; }
				exit = Math.Min(exit, t2);
			}
			if (entryAxis < 0 || enter > exit || enter < 0f) return false;
			distance = enter;
			normal = Axis(entryAxis) * (Vector3.Dot(dir, Axis(entryAxis)) > 0f ? -1f : 1f);
			return true;
		}

		// Least distance from the segment a-b to the shape (the distance along the segment is convex).
		public float SegmentDistance(Vector3 a, Vector3 b)
		{
			float lo = 0f, hi = 1f;
			for (int i = 0; i < 60; i++)
			{
				float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
				if (Distance(Vector3.LerpUnclamped(a, b, m1)) <= Distance(Vector3.LerpUnclamped(a, b, m2))) hi = m2;
				else lo = m1;
			}
			return Distance(Vector3.LerpUnclamped(a, b, (lo + hi) * 0.5f));
		}

		// How far (and which way) a must move to stop overlapping b. NaN or infinite sizes carry through to the answer.
		public static bool Penetration(Shape a, Shape b, out Vector3 direction, out float distance)
		{
			direction = Vector3.zero;
			distance = 0f;
			if (a.Sphere && b.Sphere)
			{
				Vector3 d = a.Center - b.Center;
				distance = a.Radius + b.Radius - d.magnitude;
				direction = d.sqrMagnitude > 0f ? d.normalized : Vector3.up;
				return !(distance <= 0f);
			}
			if (a.Sphere || b.Sphere)
			{
				Shape ball = a.Sphere ? a : b, box = a.Sphere ? b : a;
				Vector3 closest = box.Closest(ball.Center), d = ball.Center - closest;
				if (d.sqrMagnitude > 0f)
				{
					distance = ball.Radius - d.magnitude;
					direction = d.normalized;
				}
				else
				{
					Vector3 local = ball.Center - box.Center;
					distance = float.PositiveInfinity;
					for (int i = 0; i < 3; i++)
					{
						float along = Vector3.Dot(local, box.Axis(i)), depth = box.Half[i] - Math.Abs(along);
						if (depth < distance) { distance = depth; direction = box.Axis(i) * (along < 0f ? -1f : 1f); }
					}
					distance += ball.Radius;
				}
				if (!a.Sphere) direction = -direction;
				return !(distance <= 0f);
			}
			// Two boxes: separating axes (the 3 + 3 face axes and their 9 cross products).
			bool first = true;
			Vector3 between = a.Center - b.Center;
			for (int i = 0; i < 15; i++)
			{
				Vector3 l = i < 3 ? a.Axis(i) : i < 6 ? b.Axis(i - 3) : Vector3.Cross(a.Axis((i - 6) / 3), b.Axis((i - 6) % 3));
				if (l.sqrMagnitude < 1e-6f) continue;
				l = l.normalized;
				float overlap = a.Extent(l) + b.Extent(l) - Math.Abs(Vector3.Dot(between, l));
				if (overlap <= 0f) return false;
				if (first || overlap < distance)
				{
					first = false;
					distance = overlap;
					direction = Vector3.Dot(between, l) < 0f ? -l : l;
				}
			}
			return true;
		}

		float Extent(Vector3 l) =>
			Math.Abs(Vector3.Dot(X, l)) * Half.x + Math.Abs(Vector3.Dot(Y, l)) * Half.y + Math.Abs(Vector3.Dot(Z, l)) * Half.z;
	}
}
