// Plain stand-in for the Unity engine's Random: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	public static partial class Random
	{
		static readonly System.Random source = new System.Random(0);

		// A float in [minInclusive, maxInclusive].
		public static float Range(float minInclusive, float maxInclusive) =>
			minInclusive + (float)source.NextDouble() * (maxInclusive - minInclusive);

		// An int in [minInclusive, maxExclusive).
		public static int Range(int minInclusive, int maxExclusive) =>
			maxExclusive <= minInclusive ? minInclusive : source.Next(minInclusive, maxExclusive);
	}
}
