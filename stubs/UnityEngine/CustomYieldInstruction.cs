// Plain stand-in for the Unity engine's CustomYieldInstruction: only the members the mod calls, with simple working bodies.
using System.Collections;

namespace UnityEngine
{
	// Runs as a nested routine: it waits one frame at a time while keepWaiting is true.
	public abstract partial class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}
}
