// Stand-in for Unity's Debug: logs to stderr (Log only when Engine.Verbose).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { if (Engine.Verbose) Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Engine.LogException(exception); }
	}
}
