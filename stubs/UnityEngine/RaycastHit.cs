// Plain stand-in for the Unity engine's RaycastHit: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	public partial struct RaycastHit
	{
		internal Collider hitCollider;

		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider => hitCollider;
		public Transform transform => hitCollider?.transform;
		public Rigidbody rigidbody => hitCollider?.attachedRigidbody;
	}
}
