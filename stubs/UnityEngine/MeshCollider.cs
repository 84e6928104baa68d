// Plain stand-in for the Unity engine's MeshCollider: only the members the mod calls, with simple working bodies.
// Physics queries treat it as the box of its mesh's bounds.
namespace UnityEngine
{
	public partial class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }

		internal override void LocalShape(out Vector3 c, out Vector3 s, out bool sphere)
		{
			Bounds b = sharedMesh != null ? sharedMesh.bounds : default;
			c = b.center;
			s = b.size;
			sphere = false;
		}
	}
}
