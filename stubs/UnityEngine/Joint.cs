// Plain stand-in for the Unity engine's Joint: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	public partial class Joint : Component
	{
		Rigidbody connected;

		public Vector3 anchor { get; set; }
		public Vector3 connectedAnchor { get; set; }
		public bool autoConfigureConnectedAnchor { get; set; } = true;

		// With autoConfigureConnectedAnchor, connecting a body moves connectedAnchor to where this joint's
		// anchor lies, in the connected body's space (in world space when none).
		public Rigidbody connectedBody
		{
			get => connected;
			set
			{
				connected = value;
				lostBody = false;
				if (!autoConfigureConnectedAnchor || transform == null) return;
				Vector3 world = transform.TransformPoint(anchor);
				connectedAnchor = value != null ? value.transform.InverseTransformPoint(world) : world;
			}
		}
	}
}
