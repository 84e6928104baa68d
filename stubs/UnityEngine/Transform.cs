// Plain stand-in for the Unity engine's Transform: only the members the mod calls, with simple working bodies.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public partial class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		Vector3 localPos;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;
		internal readonly List<Transform> Children = new List<Transform>();

		internal Transform() { }

		// Counts writes to the pose; tests and the physics stand-in read it.
		public bool hasChanged { get; set; }
		internal int Version;

		/// <summary>
		/// Only this transform's hasChanged is set, while its own Version and every descendant's
		/// are bumped; Unity also raises hasChanged on descendants whose world pose moves with it.
		/// </summary>
		void Changed()
		{
			hasChanged = true;
			foreach (Transform t in SelfAndDescendants()) t.Version++;
		}

		public Vector3 localPosition { get => localPos; set { localPos = value; Changed(); } }
		public Quaternion localRotation { get => localRot; set { localRot = value.normalized; Changed(); } }
		public Vector3 localScale { get => localScl; set { localScl = value; Changed(); } }
		public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRotation = Quaternion.Euler(value); }

		public Vector3 position
		{
			get => parentTransform == null ? localPos : parentTransform.TransformPoint(localPos);
			set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
			set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

		// Product of the scales up the chain (exact without skew).
		public Vector3 lossyScale => parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);

		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPos, localRot, localScl);
				return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
		public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
		public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
		public Vector3 TransformVector(Vector3 vector) => localToWorldMatrix.MultiplyVector(vector);
		public Vector3 InverseTransformVector(Vector3 vector) => worldToLocalMatrix.MultiplyVector(vector);

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.rotation = rotation;
			this.position = position;
		}

		public void Translate(Vector3 translation) => Translate(translation, Space.Self);

		public void Translate(Vector3 translation, Space relativeTo) =>
			position += relativeTo == Space.World ? translation : TransformDirection(translation);

		public void LookAt(Transform target)
		{
			Vector3 dir = target.position - position;
			if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir, Vector3.up);
		}

		public Transform parent { get => parentTransform; set => SetParent(value, true); }

		public void SetParent(Transform parent) => SetParent(parent, true);

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == parentTransform) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			List<Component> before = gameObject.ActiveComponents();
			parentTransform?.Children.Remove(this);
			parentTransform = parent;
			parent?.Children.Add(this);
			if (worldPositionStays)
			{
				localPos = parent == null ? pos : parent.InverseTransformPoint(pos);
				localRot = parent == null ? rot : Quaternion.Inverse(parent.rotation) * rot;
				Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
				localScl = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Changed();
			gameObject.SendActivation(before);
		}

		static float Div(float a, float b) => b == 0f ? a : a / b;

		public Transform root => parentTransform == null ? this : parentTransform.root;
		public int childCount => Children.Count;
		/// <summary>
		/// An index out of range throws the List's ArgumentOutOfRangeException here, whereas Unity
		/// throws its own out-of-bounds exception.
		/// </summary>
		public Transform GetChild(int index) => Children[index];

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t.parentTransform)
				if (t == parent) return true;
			return false;
		}

		// A name, or a path of names split by '/', below this transform.
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				t = t.Children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public IEnumerator GetEnumerator() => Children.ToArray().GetEnumerator();

		internal IEnumerable<Transform> SelfAndDescendants()
		{
			yield return this;
			foreach (Transform c in Children.ToArray())
				foreach (Transform t in c.SelfAndDescendants()) yield return t;
		}

		internal T FindInChildren<T>(bool includeInactive) => FindAllInChildren<T>(includeInactive).FirstOrDefault();

		internal T[] FindAllInChildren<T>(bool includeInactive) =>
			SelfAndDescendants().Where(t => includeInactive || t.gameObject.activeInHierarchy)
				.SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();

		internal T FindInParent<T>() => FindAllInParent<T>(false).FirstOrDefault();

		internal T[] FindAllInParent<T>(bool includeInactive)
		{
			var found = new List<T>();
			for (Transform t = this; t != null; t = t.parentTransform)
				if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents<T>());
			return found.ToArray();
		}
	}
}
