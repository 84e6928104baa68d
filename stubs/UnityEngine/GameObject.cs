// Plain stand-in for the Unity engine's GameObject: only the members the mod calls, with simple working bodies.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		bool active = true;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Transform t = new Transform();
			t.Attach(this);
			this.components.Add(t);
			transform = t;
			foreach (Type c in components) AddComponent(c);
		}

		public Transform transform { get; }
		public GameObject gameObject => this;
		/// <summary>
		/// Any int is stored here, while Unity accepts only layers 0 to 31 and reports an error for
		/// any other value.
		/// </summary>
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public Scene scene { get; set; } = Scene.Active;

		public bool CompareTag(string tag) => this.tag == tag;

		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (active == value) return;
			List<Component> before = ActiveComponents();
			active = value;
			SendActivation(before);
		}

		internal void SetActiveQuietly(bool value) => active = value;

		// Behaviours below this object that are live now; used to compare before and after a change.
		internal List<Component> ActiveComponents() =>
			transform.SelfAndDescendants().Where(t => t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.components).ToList();

		internal void SendActivation(List<Component> before)
		{
			List<Component> after = ActiveComponents();
			foreach (Component c in before.Where(c => !after.Contains(c)))
				if (!(c is Behaviour b) || b.enabled) SendMessageTo(c, "OnDisable");
			foreach (Component c in after.Where(c => !before.Contains(c)))
			{
				if (c.destroyed) continue;
				c.Wake();
				if (!(c is Behaviour b) || b.enabled) SendMessageTo(c, "OnEnable");
			}
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			// Unlike Unity, this stub does not check DisallowMultipleComponent, so a second copy
			// of such a component is simply added.
			var c = (Component)Activator.CreateInstance(type, true);
			c.Attach(this);
			components.Add(c);
			foreach (object attr in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type need in ((RequireComponent)attr).Types)
					if (need != null && GetComponent(need) == null) AddComponent(need);
			if (activeInHierarchy)
			{
				c.Wake();
				if (!c.destroyed && (!(c is Behaviour b) || b.enabled)) SendMessageTo(c, "OnEnable");
			}
			return c;
		}

		internal void RemoveComponent(Component c)
		{
			if (activeInHierarchy && (!(c is Behaviour b) || b.enabled)) SendMessageTo(c, "OnDisable");
			SendMessageTo(c, "OnDestroy");
			components.Remove(c);
			c.MarkDestroyed();
		}

		/// <summary>
		/// Object.Destroy also leads here, so the tree goes at once rather than at the end of the
		/// frame as with Unity's Destroy.
		/// </summary>
		internal void DestroyTree()
		{
			if (destroyed) return;
			foreach (Transform child in transform.Children.ToArray()) child.gameObject.DestroyTree();
			bool wasActive = activeInHierarchy;
			foreach (Component c in components.ToArray())
			{
				if (wasActive && (!(c is Behaviour b) || b.enabled)) SendMessageTo(c, "OnDisable");
				SendMessageTo(c, "OnDestroy");
				c.MarkDestroyed();
			}
			if (transform.parent != null) transform.parent.Children.Remove(transform);
			MarkDestroyed();
		}

		public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => transform.FindInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.FindAllInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => transform.FindInParent<T>();
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => transform.FindAllInParent<T>(includeInactive);
	}
}
