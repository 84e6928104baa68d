// Plain stand-in for the Unity engine's WaitForFixedUpdate: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	// Resumed by Host.FixedStep.
	public sealed partial class WaitForFixedUpdate : YieldInstruction { }
}
