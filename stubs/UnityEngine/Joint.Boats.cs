// Plain stand-in for the Unity engine's Joint, the part the boats need: a joint lets go of its connected body
// when that body's object is switched off, and holds it again only once connectedBody is set anew.
namespace UnityEngine
{
	public partial class Joint
	{
		bool lostBody;

		// Stand-in only: whether the joint holds its connected body now.
		public bool holdsConnectedBody => connected != null && !lostBody;

		internal void LoseBody() => lostBody = true;
	}
}
