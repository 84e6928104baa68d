// Stand-in only (no engine counterpart): drives the plain Unity engine stand-in's frames for the example and the tests.
// It does not call Update, LateUpdate or Start: callers run the game's methods themselves.
namespace UnityEngine
{
	public static partial class Host
	{
		// One frame: frameCount++, time and realtime advance, input edges end, waiting coroutines resume.
		public static void Frame(float deltaTime = 1f / 60f)
		{
			Time.frameCount++;
			Time.unscaledDeltaTime = deltaTime;
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.unscaledTime += deltaTime;
			Time.realtimeSinceStartup += deltaTime;
			Input.ClearEdges();
			Coroutine.ResumeAll(false);
		}

		// One physics step: fixedTime advances and coroutines waiting for WaitForFixedUpdate resume.
		public static void FixedStep()
		{
			Time.inFixedTimeStep = true;
			try
			{
				Time.fixedTime += Time.fixedDeltaTime;
				Time.fixedUnscaledTime += Time.fixedDeltaTime;
				Coroutine.ResumeAll(true);
			}
			finally { Time.inFixedTimeStep = false; }
		}

		// Sends OnApplicationFocus(hasFocus) to every live MonoBehaviour that is active and enabled.
		public static void Focus(bool hasFocus)
		{
			foreach (MonoBehaviour mb in Object.AllLive<MonoBehaviour>())
				if (mb.isActiveAndEnabled) Object.SendMessageTo(mb, "OnApplicationFocus", hasFocus);
		}
	}
}
