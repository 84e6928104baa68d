// Plain stand-in for the Unity engine's WaitForSecondsRealtime: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	public partial class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float seconds;
		float until = -1f;

		public WaitForSecondsRealtime(float time) => seconds = time;

		public override bool keepWaiting
		{
			get
			{
				if (until < 0f) until = Time.realtimeSinceStartup + seconds;
				if (Time.realtimeSinceStartup < until) return true;
				until = -1f;
				return false;
			}
		}
	}
}
