// Plain stand-in for the Unity engine's Animator: the type only, as the mod uses it.
namespace UnityEngine
{
	public partial class Animator : Behaviour { }
}
