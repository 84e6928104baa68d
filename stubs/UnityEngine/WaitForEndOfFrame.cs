// Plain stand-in for the Unity engine's WaitForEndOfFrame: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	// The stand-in ends a frame at the next Host.Frame.
	public sealed partial class WaitForEndOfFrame : YieldInstruction { }
}
