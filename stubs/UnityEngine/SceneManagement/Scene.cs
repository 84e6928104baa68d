// Plain stand-in for the Unity engine's SceneManagement.Scene: only the members the mod calls, with simple working bodies.
namespace UnityEngine.SceneManagement
{
	public partial struct Scene
	{
		// The scene new GameObjects land in (build index 0).
		internal static Scene Active => SceneManager.GetSceneByBuildIndex(0);

		internal Scene(string path, int buildIndex)
		{
			this.path = path;
			this.buildIndex = buildIndex;
		}

		public string path { get; }
		public int buildIndex { get; }
		public bool isLoaded => path != null && SceneManager.IsLoaded(buildIndex);
		public string name => System.IO.Path.GetFileNameWithoutExtension(path ?? "");
		// default(Scene), the scene of an object in no loaded scene (such as an asset), is not valid.
		public bool IsValid() => path != null;
	}
}
