// Plain stand-in for the Unity engine's AssetBundle: only the members the mod calls, with simple working bodies.
// Stand-in only: a bundle is made with its names and counts as loaded until Unload.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public partial class AssetBundle : Object
	{
		static readonly List<AssetBundle> loaded = new List<AssetBundle>();
		readonly string[] assetNames, scenePaths;

		public AssetBundle(string name, string[] assetNames, string[] scenePaths)
		{
			this.name = name;
			this.assetNames = assetNames ?? new string[0];
			this.scenePaths = scenePaths ?? new string[0];
			loaded.Add(this);
		}

		public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => loaded.ToArray();
		public string[] GetAllAssetNames() => assetNames.ToArray();
		public string[] GetAllScenePaths() => scenePaths.ToArray();

		public void Unload(bool unloadAllLoadedObjects)
		{
			loaded.Remove(this);
			MarkDestroyed();
		}
	}
}
