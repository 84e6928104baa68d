/*
 * Reaches private members of PickupableBoatMooringRope through Harmony field refs and a delegate
 * bound to its distance method. Each one is null when the member is missing or of another type or
 * shape. A call through one that is null throws, so AreFound must be checked first. SetLength
 * keeps the spring's limit and the line's length in step.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ZenraVo.Runtime;

/// <summary>
/// The private parts of a mooring line: the spring it is moored with, the parent it started under, whether it was
/// kinematic, and how far apart its ends are.
/// </summary>
internal static class MooringLineFields
{
	public static readonly AccessTools.FieldRef<PickupableBoatMooringRope, SpringJoint> MooredSpring = Find<SpringJoint>("mooredToSpring");

	public static readonly AccessTools.FieldRef<PickupableBoatMooringRope, bool> IsLengthDue = Find<bool>("wasKinematic");

	/// <summary>
	/// The parent the line started out under.
	/// </summary>
	public static readonly AccessTools.FieldRef<PickupableBoatMooringRope, Transform> HomeParent = Find<Transform>("initialParent");

	/// <summary>
	/// Bound to the method's instance, so each call passes the line as the target.
	/// </summary>
	private static readonly System.Func<PickupableBoatMooringRope, float> CurrentDistanceSquared = FindDistanceMeasure();

	/// <summary>
	/// Whether all of the line's members this needs were found.
	/// </summary>
	public static bool AreFound => MooredSpring != null && HomeParent != null && IsLengthDue != null && CurrentDistanceSquared != null;

	/// <summary>
	/// The spring the line is moored with, or null when there is none or its boat has no rigidbody or a kinematic one.
	/// </summary>
	public static SpringJoint AwakeSpring(PickupableBoatMooringRope line)
	{
		SpringJoint springJoint = MooredSpring(line);
		// The boat's rigidbody is looked up only when there is a spring.
		Rigidbody boatRigidbody = (springJoint != null) ? line.GetBoatRigidbody() : null;
		if (boatRigidbody == null || boatRigidbody.isKinematic)
		{
			return null;
		}
		return springJoint;
	}

	/// <summary>
	/// How far apart the rope's two ends are right now.
	/// </summary>
	public static float MeasureDistance(PickupableBoatMooringRope line)
	{
		// The method gives a squared distance. Example: 9 gives 3.
		return Mathf.Sqrt(CurrentDistanceSquared(line));
	}

	/// <summary>
	/// Lets the spring out to this length and records it as the line's length, the spring first.
	/// </summary>
	public static void SetLength(PickupableBoatMooringRope line, SpringJoint spring, float length)
	{
		spring.maxDistance = length;
		// Stored squared. Example: a length of 4 is stored as 16.
		line.currentRopeLengthSquared = length * length;
	}

	private static AccessTools.FieldRef<PickupableBoatMooringRope, T> Find<T>(string name)
	{
		FieldInfo fieldInfo = AccessTools.Field(typeof(PickupableBoatMooringRope), name);
		if (fieldInfo != null)
		{
			if (fieldInfo.FieldType == typeof(T))
			{
				return AccessTools.FieldRefAccess<PickupableBoatMooringRope, T>(fieldInfo);
			}
		}
		return null;
	}

	private static System.Func<PickupableBoatMooringRope, float> FindDistanceMeasure()
	{
		MethodInfo methodInfo = AccessTools.Method(typeof(PickupableBoatMooringRope), "GetCurrentDistanceSquared");
		// Only an instance method that returns float and takes no parameters fits
		// Func<PickupableBoatMooringRope, float>, so any other shape gives null.
		if (methodInfo != null && !methodInfo.IsStatic && methodInfo.ReturnType == typeof(float) && methodInfo.GetParameters().Length == 0)
		{
			return (System.Func<PickupableBoatMooringRope, float>)Delegate.CreateDelegate(typeof(System.Func<PickupableBoatMooringRope, float>), methodInfo);
		}
		return null;
	}
}
