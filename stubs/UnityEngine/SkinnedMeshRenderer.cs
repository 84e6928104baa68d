// Plain stand-in for the Unity engine's SkinnedMeshRenderer: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	public partial class SkinnedMeshRenderer : Renderer
	{
		public Transform rootBone { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Mesh sharedMesh { get; set; }

		internal override Bounds LocalBounds() => sharedMesh != null ? sharedMesh.bounds : default;
	}
}
