// Plain stand-in for the Unity engine's Object: only the members the mod calls, with simple working bodies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public partial class Object
	{
		static int nextId;
		// Every live (not destroyed) object, in creation order.
		internal static readonly List<Object> Live = new List<Object>();

		int instanceId;
		string objectName = "";
		internal bool destroyed;

		public Object() => Register();

		void Register()
		{
			instanceId = ++nextId;
			destroyed = false;
			Live.Add(this);
		}

		// A field-by-field copy that counts as a new live object.
		internal Object CloneObject()
		{
			var copy = (Object)MemberwiseClone();
			copy.Register();
			return copy;
		}

		public virtual string name { get => objectName; set => objectName = value ?? ""; }

		public int GetInstanceID() => instanceId;

		public override string ToString() => name + " (" + GetType().FullName + ")";
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
		public override int GetHashCode() => instanceId;

		static bool IsNull(Object o) => o is null || o.destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		public static implicit operator bool(Object o) => !IsNull(o);

		public static void Destroy(Object obj) => DestroyImmediate(obj);

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			if (obj is GameObject go) go.DestroyTree();
			else if (obj is Component c && c.gameObject != null) c.gameObject.RemoveComponent(c);
			else obj.MarkDestroyed();
		}

		internal void MarkDestroyed()
		{
			destroyed = true;
			Live.Remove(this);
		}

		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

		// Like the engine: only components of active objects (and active GameObjects).
		public static T[] FindObjectsOfType<T>() where T : Object =>
			Live.OfType<T>().Where(o => o is Component c ? c.gameObject != null && c.gameObject.activeInHierarchy
				: !(o is GameObject g) || g.activeInHierarchy).ToArray();

		internal static IEnumerable<T> AllLive<T>() => Live.OfType<T>().ToArray();

		// Sends a Unity message (private or public instance method, found up the type chain).
		internal static bool SendMessageTo(object target, string method, params object[] args)
		{
			for (Type t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != method || m.GetParameters().Length != args.Length) continue;
					object result;
					try { result = m.Invoke(target, args); }
					catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
					if (result is System.Collections.IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
					return true;
				}
			}
			return false;
		}
	}
}
