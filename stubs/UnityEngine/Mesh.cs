// Plain stand-in for the Unity engine's Mesh: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	public sealed partial class Mesh : Object
	{
		public Bounds bounds { get; set; }
	}
}
