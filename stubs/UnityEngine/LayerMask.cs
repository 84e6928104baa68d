// Plain stand-in for the Unity engine's LayerMask: only the members the mod calls, with simple working bodies.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial struct LayerMask
	{
		// The stand-in's layer names (the game's "WalkCols" and "ItemInCrate" among them).
		static readonly Dictionary<int, string> names = new Dictionary<int, string>
		{
			{ 0, "Default" }, { 1, "TransparentFX" }, { 2, "Ignore Raycast" }, { 4, "Water" }, { 5, "UI" },
			{ 9, "WalkCols" }, { 26, "ItemInCrate" },
		};

		public int value { get; set; }

		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

		public static string LayerToName(int layer) => names.TryGetValue(layer, out string n) ? n : "";

		public static int NameToLayer(string layerName)
		{
			foreach (KeyValuePair<int, string> e in names)
				if (e.Value == layerName) return e.Key;
			return -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer >= 0) mask |= 1 << layer;
			}
			return mask;
		}
	}
}
