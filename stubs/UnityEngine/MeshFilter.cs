// Plain stand-in for the Unity engine's MeshFilter: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	public sealed partial class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
	}
}
