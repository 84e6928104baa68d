// Plain stand-in for the Unity engine's CapsuleCollider: only the members the mod calls, with simple working bodies.
// Physics queries treat it as the box around the capsule.
namespace UnityEngine
{
	public partial class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		// 0, 1, 2: the capsule runs along x, y, z.
		public int direction { get; set; } = 1;

		internal override void LocalShape(out Vector3 c, out Vector3 s, out bool sphere)
		{
			c = center;
			s = Vector3.one * (radius * 2f);
			s[direction] = Mathf.Max(height, radius * 2f);
			sphere = false;
		}
	}
}
