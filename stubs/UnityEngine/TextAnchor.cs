// Plain stand-in for the Unity engine's TextAnchor: rows upper, middle, lower of left, center, right.
namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft, UpperCenter, UpperRight,
		MiddleLeft, MiddleCenter, MiddleRight,
		LowerLeft, LowerCenter, LowerRight,
	}
}
