// Plain stand-in for the Unity engine's Space: the two values the mod names.
namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1,
	}
}
