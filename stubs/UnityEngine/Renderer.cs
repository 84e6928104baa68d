// Plain stand-in for the Unity engine's Renderer: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	public partial class Renderer : Component
	{
		public bool enabled { get; set; } = true;

		// The mesh this renderer draws, in its own space: a TextMesh's text block, else the MeshFilter's mesh.
		internal virtual Bounds LocalBounds()
		{
			TextMesh text = GetComponent<TextMesh>();
			if (text != null) return text.LocalBounds();
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : default;
		}

		// World box around the drawn mesh.
		public Bounds bounds => LocalBounds().Through(transform.localToWorldMatrix);
	}
}
