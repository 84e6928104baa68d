/*
 * Adds at most one MooredBoat per object. Each time it is enabled, it waits one frame and then
 * hands its lines to MooringRetie.AttachSprings.
 */
using System;
using System.Collections;
using HarmonyLib;
using UnityEngine;

namespace ZenraVo.Runtime;

/// <summary>
/// Attaches the springs of a boat's mooring lines again one frame after the boat is enabled.
/// </summary>
internal sealed class MooredBoat : MonoBehaviour
{
	private BoatMooringRopes boatLines;

	public static void AttachTo(BoatMooringRopes boatLines)
	{
		if (boatLines.GetComponent<MooredBoat>() == null)
		{
			boatLines.gameObject.AddComponent<MooredBoat>().boatLines = boatLines;
		}
	}

	private void OnEnable()
	{
		StartCoroutine(AttachSpringsNextFrame());
	}

	private IEnumerator AttachSpringsNextFrame()
	{
		// Yielding null resumes on the next frame.
		yield return null;
		MooringRetie.AttachSprings(boatLines);
	}
}
