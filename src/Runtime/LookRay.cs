/*
 * Casts a look ray that can skip the carried item and gathers hits itself when a search radius or
 * the drawn-mesh check applies; otherwise it is a single Unity raycast. Cast and CastAll share the
 * same steps. Collect fills a buffer, either through an overlap capsule with one raycast per
 * collider or through a plain cast. KeepDrawn then narrows the hits, and Cast lets Nearest pick
 * the closest. The static buffers are shared by every call and cleared after use. On any exception
 * the fix that was in play is stopped through FixGuard, and a plain raycast gives the answer.
 */
using System;
using System.Runtime.CompilerServices;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Runtime;

internal static class LookRay
{
	/// <summary>
	/// Buffer used only by Cast. Nearest reads the first count entries and clears them.
	/// </summary>
	private static readonly RaycastHit[] Hits = new RaycastHit[128];

	/// <summary>
	/// Colliders from the overlap capsule. Collect clears the used part each time, so no colliders
	/// stay referenced between calls.
	/// </summary>
	private static readonly Collider[] Nearby = new Collider[128];

	public static bool Cast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask, GoPointer holder)
	{
		Transform skippedItem = HeldItemLook.SkippedItem(holder);
		float radius = MovingBoatLook.SearchRadius(ray, maxDistance);
		// The drawn-mesh check is only made when there is no search radius, so the two modes never
		// run together.
		bool fromDrawnMeshes = radius <= 0f && AimingPlacement.ChecksDrawnHits(ray);
		// Nothing to skip, no radius and no drawn check: the plain nearest raycast already gives
		// the answer.
		if (skippedItem == null && radius <= 0f && !fromDrawnMeshes)
		{
			return Physics.Raycast(ray, out hit, maxDistance, layerMask);
		}
		try
		{
			int count = Collect(ray, maxDistance, layerMask, radius, Hits);
			if (fromDrawnMeshes)
			{
				count = KeepDrawn(ray, maxDistance, Hits, count);
			}
			return Nearest(count, skippedItem, out hit);
		}
		catch (Exception error)
		{
			// Stops whichever fixes were active for this call; both can be stopped by one failure.
			if (skippedItem != null)
			{
				FixGuard.Stop(ModConfig.FixPlacementJitter, error);
			}
			if (radius > 0f || fromDrawnMeshes)
			{
				FixGuard.Stop(ModConfig.FixAimingOnMovingBoats, error);
			}
			return Physics.Raycast(ray, out hit, maxDistance, layerMask);
		}
	}

	/// <summary>
	/// Like <see cref="Cast" /> but returning every hit.
	/// </summary>
	public static int CastAll(Ray ray, float maxDistance, int layerMask, RaycastHit[] results)
	{
		float radius = MovingBoatLook.SearchRadius(ray, maxDistance);
		bool fromDrawnMeshes = radius <= 0f && AimingPlacement.ChecksDrawnHits(ray);
		if (radius <= 0f && !fromDrawnMeshes)
		{
			return Physics.RaycastNonAlloc(ray, results, maxDistance, layerMask);
		}
		try
		{
			// Unlike Cast, this fills the caller's buffer, and nothing clears it afterwards.
			int count = Collect(ray, maxDistance, layerMask, radius, results);
			return fromDrawnMeshes ? KeepDrawn(ray, maxDistance, results, count) : count;
		}
		catch (Exception error)
		{
			FixGuard.Stop(ModConfig.FixAimingOnMovingBoats, error);
			return Physics.RaycastNonAlloc(ray, results, maxDistance, layerMask);
		}
	}

	private static int Collect(Ray ray, float maxDistance, int layerMask, float radius, RaycastHit[] results)
	{
		if (radius <= 0f)
		{
			return CastPlain(ray, maxDistance, layerMask, results);
		}
		// Finds colliders in a capsule of the given radius from the ray's origin to its far end,
		// then raycasts each one on its own.
		int nearbyCount = Physics.OverlapCapsuleNonAlloc(ray.origin, ray.GetPoint(maxDistance), radius, Nearby, layerMask);
		// A full buffer may mean colliders were left out, for example 128 found in 128 slots, so
		// the plain cast is used instead.
		if (nearbyCount >= Nearby.Length)
		{
			Array.Clear(Nearby, 0, nearbyCount);
			return CastPlain(ray, maxDistance, layerMask, results);
		}
		int count = 0;
		// Stops once the results buffer is full, so extra colliders are dropped.
		for (int i = 0; i < nearbyCount && count < results.Length; i++)
		{
			if (MovingBoatLook.Raycast(Nearby[i], ray, maxDistance, out var hit))
			{
				results[count++] = hit;
			}
		}
		Array.Clear(Nearby, 0, nearbyCount);
		return count;
	}

	private static int CastPlain(Ray ray, float maxDistance, int layerMask, RaycastHit[] results)
	{
		int count = Physics.RaycastNonAlloc(ray, results, maxDistance, layerMask);
		// A full buffer may hold only some of the hits. The nearest one is then found with a
		// single raycast and returned as the one hit.
		if (count < results.Length)
		{
			return count;
		}
		Array.Clear(results, 0, count);
		return (Physics.Raycast(ray, out results[0], maxDistance, layerMask) ? 1 : 0);
	}

	private static int KeepDrawn(Ray ray, float maxDistance, RaycastHit[] results, int count)
	{
		int kept = 0;
		for (int i = 0; i < count; i++)
		{
			RaycastHit hit = results[i];
			// Each hit's collider is cast again where it is drawn. Misses are dropped, and the
			// order of the kept hits is preserved.
			if (MovingBoatLook.RaycastWhereDrawn(hit.collider, ray, maxDistance, out var drawnHit))
			{
				results[kept++] = drawnHit;
			}
		}
		// Clears the slots the dropped hits left behind. Example: count 5, kept 3 clears slots 3
		// and 4.
		Array.Clear(results, kept, count - kept);
		return kept;
	}

	/// <summary>
	/// The nearest of the first <paramref name="count" /> entries of the shared buffer, skipping hits on the item being
	/// carried, and clears it.
	/// </summary>
	private static bool Nearest(int count, Transform skipped, out RaycastHit hit)
	{
		hit = default(RaycastHit);
		bool found = false;
		for (int i = 0; i < count; i++)
		{
			// A hit is skipped when its collider is the carried item or under it. Among the rest,
			// the smallest distance wins, and on a tie the earlier hit is kept.
			if (skipped == null || !Hits[i].collider.transform.IsChildOf(skipped))
			{
				if (found && Hits[i].distance >= hit.distance)
				{
					continue;
				}
				hit = Hits[i];
				found = true;
			}
		}
		Array.Clear(Hits, 0, count);
		return found;
	}
}
