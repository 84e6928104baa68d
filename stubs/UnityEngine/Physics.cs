// Plain stand-in for the Unity engine's Physics: only the members the mod calls, with simple working bodies.
// Queries see the enabled colliders on active GameObjects, in their physics pose, on the layers in the mask.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static partial class Physics
	{
		public static bool queriesHitTriggers { get; set; } = true;

		static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction triggers)
		{
			bool withTriggers = triggers == QueryTriggerInteraction.Collide || triggers == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
			return Object.AllLive<Collider>().Where(c => c.InScene && (layerMask & (1 << c.gameObject.layer)) != 0 && (withTriggers || !c.isTrigger));
		}

		// Every hit, nearest first.
		static RaycastHit[] Hits(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Colliders(layerMask, triggers))
				if (c.Raycast(ray, out RaycastHit hit, maxDistance)) hits.Add(hit);
			return hits.OrderBy(h => h.distance).ToArray();
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			RaycastHit[] hits = Hits(ray, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
			hitInfo = hits.FirstOrDefault();
			return hits.Length > 0;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
			Hits(ray, maxDistance, layerMask, queryTriggerInteraction);

		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask) =>
			Fill(Hits(ray, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal), results);

		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask,
			QueryTriggerInteraction queryTriggerInteraction) =>
			Fill(Hits(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction), results);

		// Colliders within radius of the segment point0-point1.
		public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask) =>
			Fill(Colliders(layerMask, QueryTriggerInteraction.UseGlobal)
				.Where(c => c.WorldShape().SegmentDistance(point0, point1) <= radius).ToArray(), results);

		static int Fill<T>(T[] found, T[] results)
		{
			int n = System.Math.Min(found.Length, results.Length);
			System.Array.Copy(found, results, n);
			return n;
		}

		// Each collider placed at the given pose (keeping its Transform's scale); true when they overlap.
		public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
			Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
		{
			Shape a = Shape.Of(colliderA, Matrix4x4.TRS(positionA, rotationA, colliderA.transform.lossyScale));
			Shape b = Shape.Of(colliderB, Matrix4x4.TRS(positionB, rotationB, colliderB.transform.lossyScale));
			if (Shape.Penetration(a, b, out direction, out distance)) return true;
			direction = Vector3.zero;
			distance = 0f;
			return false;
		}

		// Bodies take up their Transforms' poses at once when these are written, so there is nothing left to push.
		public static void SyncTransforms()
		{
			foreach (Rigidbody body in Object.AllLive<Rigidbody>()) body.SyncTransform();
		}
	}
}
