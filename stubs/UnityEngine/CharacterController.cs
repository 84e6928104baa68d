// Plain stand-in for the Unity engine's CharacterController: only the members the mod calls, with simple working bodies.
// Physics queries treat it as the box around its capsule.
namespace UnityEngine
{
	public partial class CharacterController : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;

		internal override void LocalShape(out Vector3 c, out Vector3 s, out bool sphere)
		{
			c = center;
			s = new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f);
			sphere = false;
		}
	}
}
