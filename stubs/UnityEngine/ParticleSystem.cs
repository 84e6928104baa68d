// Plain stand-in for the Unity engine's ParticleSystem: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	public sealed partial class ParticleSystem : Component
	{
		bool emitting = true;

		// A handle on this system: setting enabled on any copy switches the system's emission.
		public EmissionModule emission => new EmissionModule(this);

		public partial struct EmissionModule
		{
			readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system) => this.system = system;

			public bool enabled { get => system.emitting; set => system.emitting = value; }
		}
	}
}
