// Plain stand-in for the Unity engine's SphereCollider: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	public partial class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override void LocalShape(out Vector3 c, out Vector3 s, out bool sphere)
		{
			c = center;
			s = Vector3.one * (radius * 2f);
			sphere = true;
		}
	}
}
