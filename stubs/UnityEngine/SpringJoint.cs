// Plain stand-in for the Unity engine's SpringJoint: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	public partial class SpringJoint : Joint
	{
		public float spring { get; set; } = 10f;
		public float damper { get; set; } = 0.2f;
		public float minDistance { get; set; }
		public float maxDistance { get; set; }
	}
}
