// Plain stand-in for the Unity engine's WaitForSeconds: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal readonly float Seconds;
		public WaitForSeconds(float seconds) => Seconds = seconds;
	}
}
