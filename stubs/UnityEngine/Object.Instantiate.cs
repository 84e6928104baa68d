// Plain stand-in for the Unity engine's Object.Instantiate: copies a GameObject tree with its components, with simple working bodies.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public partial class Object
	{
		public static T Instantiate<T>(T original) where T : Object =>
			Copy(original, null, t => { t.position = Root(original).position; t.rotation = Root(original).rotation; });

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
			Copy(original, null, t => t.SetPositionAndRotation(position, rotation));

		public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
			Copy(original, parent, t =>
			{
				Transform src = Root(original);
				t.localPosition = src.localPosition;
				t.localRotation = src.localRotation;
				t.localScale = src.localScale;
				t.SetParent(parent, false);
				if (worldPositionStays) t.SetPositionAndRotation(src.position, src.rotation);
			});

		/// <summary>
		/// An Object that is neither a GameObject nor a Component, such as a ScriptableObject,
		/// fails this cast, whereas Unity's Instantiate copies such objects too.
		/// </summary>
		static Transform Root(Object original) => original is GameObject g ? g.transform : ((Component)original).transform;

		// Copies the tree inactive, points copied references that lead into the tree at the copies,
		// places the root, then activates it (Awake and OnEnable run then).
		static T Copy<T>(T original, Transform parent, Action<Transform> place) where T : Object
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcRoot = Root(original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject root = CopyTree(srcRoot, map);
			foreach (Object copy in map.Values)
				if (copy is Component c && !(c is Transform)) Remap(c, map);
			place(root.transform);
			root.name = srcRoot.name + "(Clone)";
			root.SetActive(srcRoot.activeSelf);
			return (T)map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, scene = src.scene };
			go.SetActiveQuietly(false);
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				// Every field is copied shallowly, so lists and nested objects stay shared with
				// the original, while Unity copies only serialized fields and duplicates
				// serialized lists and nested classes.
				var copy = (Component)c.CloneObject();
				copy.Attach(go);
				copy.ResetAwake();
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in src.transform.Children)
			{
				GameObject childCopy = CopyTree(child.gameObject, map);
				childCopy.transform.SetParent(go.transform, false);
				childCopy.SetActiveQuietly(child.gameObject.activeSelf);
			}
			return go;
		}

		static void Remap(Component copy, Dictionary<Object, Object> map)
		{
			for (Type t = copy.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = f.GetValue(copy);
					if (value is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(copy, mapped);
					else if (value is Object[] array && !f.IsInitOnly)
					{
						var fresh = (Object[])array.Clone();
						for (int i = 0; i < fresh.Length; i++)
							if (fresh[i] != null && map.TryGetValue(fresh[i], out Object m)) fresh[i] = m;
						f.SetValue(copy, fresh);
					}
				}
		}
	}
}
