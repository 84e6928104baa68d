// Plain stand-in for the Unity engine's Camera: only the members the mod calls, with simple working bodies.
using System.Linq;

namespace UnityEngine
{
	public partial class Camera : Behaviour
	{
		// The first enabled camera tagged "MainCamera" on an active object.
		public static Camera main =>
			Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

		// Stand-in only: how many times Render ran.
		public int renderCount { get; private set; }

		// Draws the view at once (the stand-in only counts it).
		public void Render() => renderCount++;
	}
}
