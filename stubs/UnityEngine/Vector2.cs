// Plain stand-in for the Unity engine's Vector2: only the members the mod calls, with simple working bodies.
using System;

namespace UnityEngine
{
	public partial struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public float sqrMagnitude => x * x + y * y;
		public float magnitude => (float)Math.Sqrt(sqrMagnitude);
		public override string ToString() => $"({x:F2}, {y:F2})";
	}
}
