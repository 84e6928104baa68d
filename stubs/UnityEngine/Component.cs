// Plain stand-in for the Unity engine's Component: only the members the mod calls, with simple working bodies.
using System;

namespace UnityEngine
{
	public partial class Component : Object
	{
		/// <summary>
		/// Forwards name, tag and component lookups to the owning GameObject that Attach sets; Wake
		/// sends Awake only once, until ResetAwake clears the flag.
		/// </summary>
		GameObject owner;
		bool awake;

		internal void Attach(GameObject go) => owner = go;
		internal void ResetAwake() => awake = false;

		// Awake once, the first time the object is active.
		internal void Wake()
		{
			if (awake) return;
			awake = true;
			SendMessageTo(this, "Awake");
		}

		public GameObject gameObject => owner;
		public Transform transform => owner?.transform;
		public override string name { get => owner?.name ?? ""; set { if (owner != null) owner.name = value; } }
		public string tag { get => owner.tag; set => owner.tag = value; }
		public bool CompareTag(string tag) => owner.CompareTag(tag);

		public Component GetComponent(Type type) => owner.GetComponent(type);
		public T GetComponent<T>() => owner.GetComponent<T>();
		public T[] GetComponents<T>() => owner.GetComponents<T>();
		public T GetComponentInChildren<T>() => transform.FindInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => transform.FindInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => transform.FindAllInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.FindAllInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => transform.FindInParent<T>();
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => transform.FindAllInParent<T>(includeInactive);
	}
}
