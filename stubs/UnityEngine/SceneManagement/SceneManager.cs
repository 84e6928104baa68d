// Plain stand-in for the Unity engine's SceneManagement.SceneManager: only the members the mod calls, with simple working bodies.
// Stand-in only: SetLoaded marks a build index as loaded or not.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public static partial class SceneManager
	{
		static readonly HashSet<int> loaded = new HashSet<int> { 0 };

		public static Scene GetSceneByBuildIndex(int buildIndex) =>
			new Scene("Assets/Scenes/Scene" + buildIndex + ".unity", buildIndex);

		internal static bool IsLoaded(int buildIndex) => loaded.Contains(buildIndex);

		public static void SetLoaded(int buildIndex, bool isLoaded)
		{
			if (isLoaded) loaded.Add(buildIndex);
			else loaded.Remove(buildIndex);
		}
	}
}
