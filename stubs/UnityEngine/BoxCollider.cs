// Plain stand-in for the Unity engine's BoxCollider: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	public partial class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override void LocalShape(out Vector3 c, out Vector3 s, out bool sphere)
		{
			c = center;
			s = size;
			sphere = false;
		}
	}
}
