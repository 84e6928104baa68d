// Plain stand-in for the Unity engine's Application: only the members the mod calls, with simple working bodies.
// Quit raises quitting and marks the application as quit; it does not end the process.
using System;

namespace UnityEngine
{
	public static partial class Application
	{
		public static event Action quitting;

		// Stand-in only: set once Quit has run.
		public static bool hasQuit { get; private set; }

		public static void Quit()
		{
			if (hasQuit) return;
			hasQuit = true;
			quitting?.Invoke();
		}
	}
}
