// Plain stand-in for the Unity engine's MeshRenderer: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	public partial class MeshRenderer : Renderer { }
}
