// Plain stand-in for the Unity engine's Input: only the members the mod calls, with simple working bodies.
// Stand-in only: Press and Release; GetKeyDown/GetKeyUp are edges that last until the next Host.Frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

		// Stand-in only: the key goes down now (held from now on, a down edge this frame).
		public static void Press(KeyCode key)
		{
			if (held.Add(key)) down.Add(key);
		}

		// Stand-in only: the key comes up now (an up edge this frame).
		public static void Release(KeyCode key)
		{
			if (held.Remove(key)) up.Add(key);
		}

		internal static void ClearEdges()
		{
			down.Clear();
			up.Clear();
		}
	}
}
