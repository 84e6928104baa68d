// Plain stand-in for the Unity engine's Resources: only the members the mod calls, with simple working bodies.
using System.Linq;

namespace UnityEngine
{
	public static partial class Resources
	{
		// Every live object of the type, active or not.
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.AllLive<T>().ToArray();
	}
}
