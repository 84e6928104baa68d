// Plain stand-in for the Unity engine's Debug: only the members the mod calls, with simple working bodies (they write to the console).
using System;

namespace UnityEngine
{
	public static partial class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
		public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
	}
}
