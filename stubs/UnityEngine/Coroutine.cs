// Plain stand-in for the Unity engine's Coroutine (and the runner behind StartCoroutine): only the members the mod calls, with simple working bodies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed partial class Coroutine : YieldInstruction
	{
		internal static readonly List<Coroutine> Running = new List<Coroutine>();

		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitingOn;
		float waitUntil;
		internal readonly MonoBehaviour Owner;
		internal readonly IEnumerator Routine;
		internal bool Done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Owner = owner;
			Routine = routine;
			stack.Push(routine);
			Running.Add(this);
		}

		internal void Stop()
		{
			Done = true;
			Running.Remove(this);
		}

		internal static void StopWhere(Func<Coroutine, bool> match)
		{
			foreach (Coroutine c in Running.Where(match).ToArray()) c.Stop();
		}

		// Whether the thing this coroutine waits for is over; fixedStep is true during Host.FixedStep.
		bool Ready(bool fixedStep)
		{
			switch (waitingOn)
			{
				case WaitForFixedUpdate _: return fixedStep;
				case Coroutine inner: return !fixedStep && inner.Done;
				case WaitForSeconds _: return !fixedStep && Time.time >= waitUntil;
				default: return !fixedStep;
			}
		}

		internal static void ResumeAll(bool fixedStep)
		{
			foreach (Coroutine c in Running.ToArray())
			{
				if (c.Done) continue;
				if (c.Owner == null || !c.Owner.gameObject.activeInHierarchy) { c.Stop(); continue; }
				if (c.Ready(fixedStep)) c.Step();
			}
		}

		// Runs until the next yield that waits; a yielded IEnumerator runs nested in this one.
		internal void Step()
		{
			while (!Done)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) { Stop(); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { stack.Push(nested); continue; }
				waitingOn = y;
				if (y is WaitForSeconds s) waitUntil = Time.time + s.Seconds;
				if (y is Coroutine inner && inner.Done) continue;
				return;
			}
		}
	}
}
