// Plain stand-in for the Unity engine's MonoBehaviour: only the members the mod calls, with simple working bodies.
using System.Collections;

namespace UnityEngine
{
	public partial class MonoBehaviour : Behaviour
	{
		// Runs the routine to its first yield now; Host.Frame / Host.FixedStep resume it later.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine(this, routine);
			co.Step();
			return co;
		}

		public void StopCoroutine(Coroutine routine) => routine?.Stop();
		public void StopCoroutine(IEnumerator routine) => Coroutine.StopWhere(c => c.Owner == this && c.Routine == routine);
		public void StopAllCoroutines() => Coroutine.StopWhere(c => c.Owner == this);
	}
}
