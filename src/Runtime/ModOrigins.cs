/*
 * Keeps, in memory, the mod behind each modded prefab index and each saved object's scene index.
 * These notes are read once, lazily, from a tab-separated cache file. While objects are added,
 * OnObjectAdded notes the plugin found on the call stack. Update checks the prefab directory
 * entries that differ from the remembered game copy and the current saved objects. It matches them
 * through the loaded bundles and plugin folders and rewrites the file only when a note changed.
 * Notes are never removed, only replaced. Any exception sets broken, and after that nothing more
 * is noted, read or written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace ZenraVo.Runtime;

/// <summary>
/// Remembers which mod each modded item and each saved object came from, and keeps that in a file in the cache.
/// </summary>
/// <remarks>
/// An item is matched by its name to the assets of the loaded bundles a mod's folder holds, and by the assemblies of
/// its scripts as a last resort. An object goes to the mod whose code added it, or else to the bundle its scene is in.
/// </remarks>
internal static class ModOrigins
{
	private const string ItemKind = "item";

	private const string ObjectKind = "object";

	private const string BoatType = "boat";

	private const string OtherType = "other";

	private static readonly string FilePath = Path.Combine(Path.Combine(Paths.CachePath, "ZenraVo"), "mod-origins.tsv");

	/// <summary>
	/// Keyed by index in the prefab directory.
	/// </summary>
	private static readonly Dictionary<int, string> ItemMods = new Dictionary<int, string>();

	/// <summary>
	/// Keyed by scene index. Entries read from the file stay even when the current save has no such
	/// object.
	/// </summary>
	private static readonly Dictionary<int, SavedObjectOrigin> Objects = new Dictionary<int, SavedObjectOrigin>();

	/// <summary>
	/// Held only for this session and never written. NoteObjects consults it before the bundle
	/// scenes.
	/// </summary>
	private static readonly Dictionary<int, string> ObjectCreators = new Dictionary<int, string>();

	/// <summary>
	/// May be null. LinkedBoat then ignores anchors.
	/// </summary>
	private static readonly FieldInfo AnchorBoat = AccessTools.Field(typeof(Anchor), "boatSaveable");

	/// <summary>
	/// Null until RememberGameItems runs, and NoteItems does nothing before then.
	/// </summary>
	private static UnityEngine.GameObject[] vanillaItems;

	/// <summary>
	/// Built once, on first use, from the plugins loaded at that moment.
	/// </summary>
	private static PluginIndex plugins;

	/// <summary>
	/// Set before reading, so a failed or missing file is not read again.
	/// </summary>
	private static bool read;

	/// <summary>
	/// Never reset, so one failure turns tracking off for the rest of the session.
	/// </summary>
	private static bool broken;

	/// <summary>
	/// Notes the mod whose code is adding <paramref name="saved" />, found on the call stack.
	/// </summary>
	public static void OnObjectAdded(SaveableObject saved)
	{
		if (broken || saved == null)
		{
			return;
		}
		try
		{
			// With no plugin on the stack, nothing is noted. A later add for the same scene index
			// overwrites the earlier creator.
			string mod = Plugins().CallingMod();
			if (mod != null)
			{
				ObjectCreators[saved.sceneIndex] = mod;
			}
		}
		catch (Exception error)
		{
			Break(error);
		}
	}

	/// <summary>The mod the prefab at that index came from, or null.</summary>
	public static string ItemMod(int prefabIndex)
	{
		// Reads the file first, so notes from earlier sessions answer even before any Update.
		ReadOnce();
		if (!ItemMods.TryGetValue(prefabIndex, out var value))
		{
			return null;
		}
		return value;
	}

	/// <summary>The mod that added the object in the saved slot, and what it was, or null.</summary>
	public static SavedObjectOrigin Object(int sceneIndex)
	{
		ReadOnce();
		if (!Objects.TryGetValue(sceneIndex, out var value))
		{
			return null;
		}
		return value;
	}

	/// <summary>
	/// Keeps a copy of the game's own prefab list the first time it is seen, so what a mod adds to that list can be
	/// told apart.
	/// </summary>
	public static void RememberGameItems(UnityEngine.GameObject[] directory)
	{
		if (vanillaItems == null && directory != null)
		{
			// Copies the array so that later changes to the live directory do not show here.
			// NoteItems compares the entries by identity.
			vanillaItems = (UnityEngine.GameObject[])directory.Clone();
		}
	}

	/// <summary>
	/// Works out where modded items and saved objects came from, writes the file when anything changed, and logs how
	/// many were found.
	/// </summary>
	public static void Update()
	{
		if (broken)
		{
			return;
		}
		try
		{
			ReadOnce();
			BundleAssets assets = new BundleAssets(Plugins());
			Tally tally = new Tally();
			// The single | runs both passes, so objects are tallied and noted even when items
			// already changed.
			if (NoteItems(assets, tally) | NoteObjects(assets, tally))
			{
				Write();
			}
			Plugin.Log.LogInfo($"Found the mod of {tally.KnownItems} of {tally.Items} modded item(s); {tally.KnownObjects} of {tally.Objects} saved object(s) came from a mod; kept in {SaveRepairText.HideUserName(FilePath)}.");
		}
		catch (Exception error)
		{
			Break(error);
		}
	}

	/// <summary>Whether <paramref name="saved" /> is a boat, that is has a boat customization of its own.</summary>
	public static bool IsBoat(SaveableObject saved)
	{
		return saved.GetComponent<SaveableBoatCustomization>() != null;
	}

	/// <summary>
	/// The name of a saved object stripped back to its prefab's: without <c>(Clone)</c>, a leading <c>BOAT</c> and a
	/// trailing number in brackets, and with underscores as spaces.
	/// </summary>
	public static string ObjectName(string objectName)
	{
		string name = CleanName(objectName);
		if (name.StartsWith("BOAT ", StringComparison.OrdinalIgnoreCase))
		{
			name = name.Substring("BOAT ".Length);
		}
		int bracket = name.LastIndexOf(" (", StringComparison.Ordinal);
		// Example: "BOAT Dhow (2)(Clone)" becomes "BOAT Dhow (2)", then "Dhow (2)", then "Dhow". A
		// "BOAT_" prefix is not stripped, because underscores are replaced only at the end.
		if (bracket > 0 && name.EndsWith(")", StringComparison.Ordinal) && name.Substring(bracket + 2, name.Length - bracket - 3).All(char.IsDigit))
		{
			name = name.Substring(0, bracket);
		}
		return name.Replace('_', ' ').Trim();
	}

	private static bool NoteItems(BundleAssets assets, Tally tally)
	{
		UnityEngine.GameObject[] directory = (PrefabsDirectory.instance != null) ? PrefabsDirectory.instance.directory : null;
		if (directory == null || vanillaItems == null)
		{
			return false;
		}
		bool changed = false;
		for (int i = 0; i < directory.Length; i++)
		{
			UnityEngine.GameObject prefab = directory[i];
			// Skips an entry that is the same object the game had at that index. Anything past the
			// game's length, or any other object there, counts as modded.
			if (prefab == null || (i < vanillaItems.Length && vanillaItems[i] == prefab))
			{
				continue;
			}
			// The asset name in a mod's bundle comes first. The prefab's script assemblies are the
			// fallback.
			string mod = assets.ModOf(CleanName(prefab.name)) ?? Plugins().ComponentMod(prefab);
			tally.Items++;
			if (mod != null)
			{
				tally.KnownItems++;
			}
			// Only a found mod is noted. An item with no match keeps any note it had.
			if (mod != null && (!ItemMods.TryGetValue(i, out var known) || !(known == mod)))
			{
				ItemMods[i] = mod;
				changed = true;
			}
		}
		return changed;
	}

	private static bool NoteObjects(BundleAssets assets, Tally tally)
	{
		bool changed = false;
		foreach (SaveableObject currentObject in SaveLoadManager.instance.GetCurrentObjects())
		{
			if (currentObject == null)
			{
				continue;
			}
			tally.Objects++;
			// A creator seen this session wins over the bundle its scene came from.
			if (!ObjectCreators.TryGetValue(currentObject.sceneIndex, out var mod))
			{
				mod = assets.SceneMod(currentObject.gameObject.scene.path);
			}
			if (mod != null)
			{
				tally.KnownObjects++;
				SavedObjectOrigin origin = new SavedObjectOrigin(IsBoat(currentObject), ObjectName(currentObject.name), mod, OwnerBoat(currentObject));
				// Replaced when new or different, unless the only change is that the new note lost
				// the boat.
				if (!Objects.TryGetValue(currentObject.sceneIndex, out var known) || (!known.Equals(origin) && !KeepsOwner(known, origin)))
				{
					Objects[currentObject.sceneIndex] = origin;
					changed = true;
				}
			}
		}
		return changed;
	}

	/// <summary>
	/// Whether a note that names the boat an object is on is kept rather than replaced by an otherwise equal one that
	/// found no boat.
	/// </summary>
	private static bool KeepsOwner(SavedObjectOrigin known, SavedObjectOrigin found)
	{
		// Example: known owner 7, found owner 0, same kind, name and mod: the old note is kept.
		if (found.OwnerBoat == 0 && known.OwnerBoat > 0 && known.IsBoat == found.IsBoat && known.Name == found.Name)
		{
			return known.Mod == found.Mod;
		}
		return false;
	}

	/// <summary>
	/// The save index of the boat an object is on, or 0 for anything not on one.
	/// </summary>
	private static int OwnerBoat(SaveableObject saved)
	{
		// The rope or anchor link comes first, then the nearest saved object at or above the
		// parent. Either one counts only if it is a boat.
		SaveableObject owner = LinkedBoat(saved);
		if (owner == null)
		{
			UnityEngine.Transform parent = saved.transform.parent;
			owner = ((parent != null) ? parent.GetComponentInParent<SaveableObject>() : null);
		}
		if (owner == null || !IsBoat(owner))
		{
			return 0;
		}
		return owner.sceneIndex;
	}

	/// <summary>
	/// The object a mooring line is tied to, through its boat's rigidbody, or the boat an anchor belongs to, or null.
	/// </summary>
	private static SaveableObject LinkedBoat(SaveableObject saved)
	{
		PickupableBoatMooringRope rope = saved.GetComponent<PickupableBoatMooringRope>();
		// A rope's boat is the saved object at or above the rope's boat rigidbody.
		UnityEngine.Rigidbody boatBody = ((rope != null) ? rope.GetBoatRigidbody() : null);
		if (boatBody != null)
		{
			return boatBody.GetComponentInParent<SaveableObject>();
		}
		Anchor anchor = saved.GetComponent<Anchor>();
		if (anchor == null || AnchorBoat == null)
		{
			return null;
		}
		// The as cast gives null when the field holds no SaveableObject.
		return AnchorBoat.GetValue(anchor) as SaveableObject;
	}

	private static string CleanName(string name)
	{
		// Strips repeated suffixes: "Oar(Clone)(Clone)" becomes "Oar".
		while (name.EndsWith("(Clone)", StringComparison.Ordinal))
		{
			name = name.Substring(0, name.Length - "(Clone)".Length).TrimEnd();
		}
		return name;
	}

	private static PluginIndex Plugins()
	{
		return plugins ?? (plugins = new PluginIndex());
	}

	private static void ReadOnce()
	{
		if (read || broken)
		{
			return;
		}
		read = true;
		try
		{
			// With no file, the notes start empty.
			if (!File.Exists(FilePath))
			{
				return;
			}
			foreach (string line in File.ReadAllLines(FilePath))
			{
				// Header lines starting with # have no tabs, so ReadLine skips them.
				ReadLine(line.Split('\t'));
			}
		}
		catch (Exception error)
		{
			Break(error);
		}
	}

	private static void ReadLine(string[] fields)
	{
		// Every line needs a kind, a numeric index and a value. Lines that are short or malformed
		// are skipped.
		if (fields.Length < 3 || !int.TryParse(fields[1], out var index))
		{
			return;
		}
		if (fields[0] == ItemKind)
		{
			ItemMods[index] = fields[2];
		}
		else if (fields[0] == ObjectKind && fields.Length >= 6 && int.TryParse(fields[5], out var ownerBoat))
		{
			Objects[index] = new SavedObjectOrigin(fields[2] == BoatType, fields[3], fields[4], ownerBoat);
		}
	}

	private static void Write()
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		stringBuilder.AppendLine("# ZenraVo: the mods that items and saved objects came from");
		stringBuilder.AppendLine("# item <prefab index> <mod>");
		stringBuilder.AppendLine("# object <save index> <boat or other> <name> <mod> <save index of its boat, or 0>");
		// Sorted by key, so the same notes always write the same file.
		foreach (KeyValuePair<int, SavedObjectOrigin> objectNote in Objects.OrderBy((KeyValuePair<int, SavedObjectOrigin> entry) => entry.Key).ToList())
		{
			stringBuilder.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", ObjectKind, objectNote.Key, objectNote.Value.IsBoat ? BoatType : OtherType, Field(objectNote.Value.Name), Field(objectNote.Value.Mod), objectNote.Value.OwnerBoat).AppendLine();
		}
		foreach (KeyValuePair<int, string> itemNote in ItemMods.OrderBy((KeyValuePair<int, string> entry) => entry.Key).ToList())
		{
			stringBuilder.AppendFormat("{0}\t{1}\t{2}", ItemKind, itemNote.Key, Field(itemNote.Value)).AppendLine();
		}
		// Writes to a .tmp file first, so a failed write leaves the previous file in place. The
		// old file is deleted before the move because File.Move does not overwrite.
		Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
		string tempPath = FilePath + ".tmp";
		File.WriteAllText(tempPath, stringBuilder.ToString());
		if (File.Exists(FilePath))
		{
			File.Delete(FilePath);
		}
		File.Move(tempPath, FilePath);
	}

	private static string Field(string value)
	{
		// Tabs and line breaks would split a field or a line when the file is read back.
		return value.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
	}

	private static void Break(Exception error)
	{
		broken = true;
		Plugin.Log.LogError("Could not keep track of which mods items and saved objects came from: " + error);
	}

	private sealed class Tally
	{
		public int Items { get; set; }

		public int KnownItems { get; set; }

		public int Objects { get; set; }

		public int KnownObjects { get; set; }
	}

	/// <summary>The loaded plugins, by the assembly they run from and by the folder they sit in.</summary>
	private sealed class PluginIndex
	{
		/// <summary>
		/// Built on first use by Files. Maps a lowercase file name, with and without extension, to
		/// every path under the plugin folder.
		/// </summary>
		private Dictionary<string, List<string>> filesByName;

		/// <summary>
		/// This mod's own assembly is left out, so it is never credited with anything.
		/// </summary>
		private readonly Dictionary<Assembly, string> byAssembly = new Dictionary<Assembly, string>();

		private readonly Dictionary<string, string> byFolder = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		private readonly Assembly own = typeof(ModOrigins).Assembly;

		public PluginIndex()
		{
			// The plugin root is left out, so a plugin placed directly in it cannot claim every
			// file below.
			string pluginFolder = Path.GetFullPath(Paths.PluginPath).TrimEnd(Path.DirectorySeparatorChar);
			foreach (PluginInfo info in Chainloader.PluginInfos.Values)
			{
				if (info == null || info.Metadata == null)
				{
					continue;
				}
				string name = info.Metadata.Name;
				if (info.Instance != null)
				{
					Assembly assembly = info.Instance.GetType().Assembly;
					// When plugins share an assembly, the first one wins.
					if (assembly != own && !byAssembly.ContainsKey(assembly))
					{
						byAssembly[assembly] = name;
					}
				}
				string folder = string.IsNullOrEmpty(info.Location) ? null : Path.GetFullPath(Path.GetDirectoryName(info.Location)).TrimEnd(Path.DirectorySeparatorChar);
				if (folder != null && !string.Equals(folder, pluginFolder, StringComparison.OrdinalIgnoreCase) && !byFolder.ContainsKey(folder))
				{
					byFolder[folder] = name;
				}
			}
		}

		/// <summary>The first plugin on the call stack, or null.</summary>
		public string CallingMod()
		{
			// Walks from the innermost frame outward. GetFrames can give null, which is read as no
			// frames.
			foreach (StackFrame frame in new StackTrace(false).GetFrames() ?? new StackFrame[0])
			{
				MethodBase method = frame.GetMethod();
				Assembly assembly = (method != null && method.DeclaringType != null) ? method.DeclaringType.Assembly : null;
				if (assembly != null && byAssembly.TryGetValue(assembly, out var mod))
				{
					return mod;
				}
			}
			return null;
		}

		/// <summary>The one plugin whose scripts are on the prefab, or null for none or more than one.</summary>
		public string ComponentMod(UnityEngine.GameObject prefab)
		{
			string found = null;
			// Includes inactive children, so scripts on disabled parts count too.
			foreach (MonoBehaviour behaviour in prefab.GetComponentsInChildren<MonoBehaviour>(true))
			{
				if (behaviour == null || !byAssembly.TryGetValue(behaviour.GetType().Assembly, out var mod))
				{
					continue;
				}
				// Two different plugins make the answer null.
				if (found != null && found != mod)
				{
					return null;
				}
				found = mod;
			}
			return found;
		}

		/// <summary>The one plugin whose folder holds a file of the bundle's name, or null.</summary>
		public string FolderModOf(string bundleName)
		{
			if (string.IsNullOrEmpty(bundleName))
			{
				return null;
			}
			// Matches either full file names or names without extension. For example, bundle
			// "props" matches a file "props" or "props.bundle".
			if (!Files().TryGetValue(Path.GetFileName(bundleName).ToLowerInvariant(), out var paths))
			{
				return null;
			}
			HashSet<string> mods = new HashSet<string>();
			foreach (string path in paths)
			{
				string mod = ModOfFolder(Path.GetDirectoryName(path));
				if (mod != null)
				{
					mods.Add(mod);
				}
			}
			// None, or more than one plugin folder holding that name, gives null.
			if (mods.Count != 1)
			{
				return null;
			}
			return mods.First();
		}

		private string ModOfFolder(string folder)
		{
			string pluginFolder = Path.GetFullPath(Paths.PluginPath).TrimEnd(Path.DirectorySeparatorChar);
			// Walks up from the file's folder and stops at the plugin root. Example:
			// plugins/A/assets gives the mod at plugins/A if one is known there.
			while (!string.IsNullOrEmpty(folder))
			{
				string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar);
				if (string.Equals(fullFolder, pluginFolder, StringComparison.OrdinalIgnoreCase))
				{
					return null;
				}
				if (byFolder.TryGetValue(fullFolder, out var mod))
				{
					return mod;
				}
				folder = Path.GetDirectoryName(fullFolder);
			}
			return null;
		}

		private Dictionary<string, List<string>> Files()
		{
			if (filesByName != null)
			{
				return filesByName;
			}
			filesByName = new Dictionary<string, List<string>>();
			foreach (string path in Directory.GetFiles(Paths.PluginPath, "*", SearchOption.AllDirectories))
			{
				AddFile(Path.GetFileName(path), path);
				AddFile(Path.GetFileNameWithoutExtension(path), path);
			}
			return filesByName;
		}

		private void AddFile(string name, string path)
		{
			string key = name.ToLowerInvariant();
			if (!filesByName.TryGetValue(key, out var paths))
			{
				filesByName[key] = paths = new List<string>();
			}
			// A name without an extension adds the same path under one key twice, so duplicates
			// are kept out.
			if (!paths.Contains(path))
			{
				paths.Add(path);
			}
		}
	}

	/// <summary>The assets and scenes of the loaded bundles, each with the one mod its bundle came from.</summary>
	private sealed class BundleAssets
	{
		/// <summary>
		/// Lowercase asset names without extension. A null value means more than one mod has that
		/// name.
		/// </summary>
		private readonly Dictionary<string, string> assets = new Dictionary<string, string>();

		private readonly Dictionary<string, string> scenes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public BundleAssets(PluginIndex plugins)
		{
			foreach (AssetBundle bundle in AssetBundle.GetAllLoadedAssetBundles())
			{
				// Bundles whose mod cannot be told are skipped entirely.
				string mod = (bundle != null) ? plugins.FolderModOf(bundle.name) : null;
				if (mod == null)
				{
					continue;
				}
				foreach (string assetName in bundle.GetAllAssetNames())
				{
					// Keyed the same way as the cleaned prefab names that ModOf looks up.
					Add(assets, Path.GetFileNameWithoutExtension(assetName).ToLowerInvariant(), mod);
				}
				foreach (string scenePath in bundle.GetAllScenePaths())
				{
					Add(scenes, scenePath, mod);
				}
			}
		}

		public string ModOf(string name)
		{
			if (!assets.TryGetValue(name.ToLowerInvariant(), out var mod))
			{
				return null;
			}
			return mod;
		}

		public string SceneMod(string path)
		{
			if (string.IsNullOrEmpty(path) || !scenes.TryGetValue(path, out var mod))
			{
				return null;
			}
			return mod;
		}

		/// <summary>Notes the mod for the name, or null once two mods have it.</summary>
		private static void Add(Dictionary<string, string> names, string name, string mod)
		{
			// Once a name is marked null, it stays null, whatever mod comes next.
			if (!names.TryGetValue(name, out var known))
			{
				names[name] = mod;
			}
			else if (known != null && known != mod)
			{
				names[name] = null;
			}
		}
	}
}
