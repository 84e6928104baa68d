// Plain stand-in for the Unity engine's Rigidbody: only the members the mod calls, with simple working bodies.
// The body keeps its own pose (position, rotation), which the colliders on it use in physics queries.
// It starts at the Transform's pose and follows it again whenever the Transform (or a parent) is written.
namespace UnityEngine
{
	public partial class Rigidbody : Component
	{
		Vector3 bodyPosition;
		Quaternion bodyRotation = Quaternion.identity;
		int seenVersion = -1;

		void Sync()
		{
			if (transform == null || seenVersion == transform.Version) return;
			seenVersion = transform.Version;
			bodyPosition = transform.position;
			bodyRotation = transform.rotation;
		}

		public Vector3 position { get { Sync(); return bodyPosition; } set { Sync(); bodyPosition = value; } }
		public Quaternion rotation { get { Sync(); return bodyRotation; } set { Sync(); bodyRotation = value.normalized; } }

		public bool isKinematic { get; set; }
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public Vector3 worldCenterOfMass => position;

		// Velocity of a world point carried by the body: linear plus angular (radians per second) about its centre.
		public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);

		internal void SyncTransform() => Sync();
	}
}
