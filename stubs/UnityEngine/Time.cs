// Plain stand-in for the Unity engine's Time: only the members the mod calls, with simple working bodies.
// Host.Frame and Host.FixedStep advance it; tests may also set the values directly.
namespace UnityEngine
{
	public static partial class Time
	{
		public static int frameCount { get; set; }
		public static float time { get; set; }
		public static float unscaledTime { get; set; }
		public static float deltaTime { get; set; } = 1f / 60f;
		public static float unscaledDeltaTime { get; set; } = 1f / 60f;
		public static float realtimeSinceStartup { get; set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get; set; }
		public static float fixedUnscaledTime { get; set; }
		public static bool inFixedTimeStep { get; set; }
	}
}
