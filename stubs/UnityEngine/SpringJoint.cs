// Plain stand-in for the Unity engine's SpringJoint: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	public partial class SpringJoint : Joint
	{
		public float maxDistance { get; set; }
	}
}
