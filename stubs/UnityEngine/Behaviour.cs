// Plain stand-in for the Unity engine's Behaviour: only the members the mod calls, with simple working bodies.
namespace UnityEngine
{
	public partial class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get => isEnabled;
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (gameObject == null || !gameObject.activeInHierarchy || destroyed) return;
				Wake();
				SendMessageTo(this, value ? "OnEnable" : "OnDisable");
			}
		}

		public bool isActiveAndEnabled => isEnabled && gameObject != null && gameObject.activeInHierarchy && !destroyed;
	}
}
