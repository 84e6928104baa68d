// Plain stand-in for the Unity engine's YieldInstruction: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	public partial class YieldInstruction { }
}
