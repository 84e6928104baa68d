/*
 * Lets starting islands go during a load once a save has gone in. OnSaveApplied marks the frame,
 * and ShouldRelease answers true only on later frames while loading. It clears the mark once
 * loading ends, so each load needs a fresh save. The island's private fields are reached through
 * Harmony field refs.
 */
using BepInEx;
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZenraVo.Runtime;

/// <summary>
/// Lets go of the starting islands once a save has gone in while the scene is still loading.
/// </summary>
internal static class MenuIslands
{
	private const int NoSaveApplied = -1;

	private static readonly AccessTools.FieldRef<IslandHorizon, float> LoadUnloadCooldown = Find<float>("loadUnloadCoolown");

	private static readonly AccessTools.FieldRef<IslandHorizon, bool> SceneLoaded = Find<bool>("sceneLoaded");

	/// <summary>
	/// -1 when no save has gone in during the current load.
	/// </summary>
	private static int saveAppliedFrame = NoSaveApplied;

	/// <summary>Whether the island fields this needs were found.</summary>
	public static bool IsSupported
	{
		get
		{
			if (LoadUnloadCooldown != null)
			{
				return SceneLoaded != null;
			}
			return false;
		}
	}

	public static void OnSaveApplied()
	{
		saveAppliedFrame = Time.frameCount;
	}

	/// <summary>
	/// Whether to let go of <paramref name="island" />: the scene is still loading, a save went in on an earlier frame,
	/// and it is a starting island.
	/// </summary>
	public static bool ShouldRelease(IslandHorizon island)
	{
		if (!GameState.currentlyLoading)
		{
			// Loading is over, so the mark is dropped and a later load must wait for its own save.
			saveAppliedFrame = NoSaveApplied;
			return false;
		}
		// Needs a strictly later frame than the save. On the save's own frame, the answer is
		// false.
		if (saveAppliedFrame == NoSaveApplied || Time.frameCount <= saveAppliedFrame || !island.startingIsland || !FixGuard.IsOn(ModConfig.FixMenuIslandsStayingLoaded))
		{
			return false;
		}
		// The cooldown is zeroed only when the island's own loaded flag agrees with whether its
		// scene is really loaded. True is returned either way.
		if (SceneLoaded(island) == SceneManager.GetSceneByBuildIndex(island.islandIndex).isLoaded)
		{
			LoadUnloadCooldown(island) = 0f;
		}
		return true;
	}

	/// <summary>
	/// Null when the field is missing or of another type, which IsSupported reports.
	/// </summary>
	private static AccessTools.FieldRef<IslandHorizon, T> Find<T>(string name)
	{
		System.Reflection.FieldInfo fieldInfo = AccessTools.Field(typeof(IslandHorizon), name);
		if (fieldInfo != null)
		{
			if (fieldInfo.FieldType == typeof(T))
			{
				return AccessTools.FieldRefAccess<IslandHorizon, T>(fieldInfo);
			}
		}
		return null;
	}
}
