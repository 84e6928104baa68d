// Plain stand-in for the Unity engine's SceneManagement.SceneManager: only the members the mod and the game stand-in call,
// with simple working bodies. It keeps which build indexes are loaded; scene 0 is loaded from the start.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public static partial class SceneManager
	{
		static readonly HashSet<int> loaded = new HashSet<int> { 0 };

		public static Scene GetSceneByBuildIndex(int buildIndex) =>
			new Scene("Assets/Scenes/Scene" + buildIndex + ".unity", buildIndex);

		internal static bool IsLoaded(int buildIndex) => loaded.Contains(buildIndex);

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single) loaded.Clear();
			loaded.Add(sceneBuildIndex);
		}

		// Stand-in only: marks a build index as loaded or not.
		public static void SetLoaded(int buildIndex, bool isLoaded)
		{
			if (isLoaded) loaded.Add(buildIndex);
			else loaded.Remove(buildIndex);
		}

		// Done at once.
		public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
		{
			loaded.Remove(sceneBuildIndex);
			return new AsyncOperation();
		}
	}
}
