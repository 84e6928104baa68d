// Plain stand-in for the Unity engine's Rigidbody, the part the boats need: switching the body's object off
// makes the joints connected to it let go (see Joint.Boats.cs).
namespace UnityEngine
{
	public partial class Rigidbody
	{
		void OnDisable()
		{
			foreach (Joint joint in AllLive<Joint>())
				if (joint.connectedBody == this) joint.LoseBody();
		}
	}
}
