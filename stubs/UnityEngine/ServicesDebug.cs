// Stand-in for UnityEngine.Debug (the log, to standard error), PropertyAttribute and
// MultilineAttribute (inspector hints, no effect here).
using System;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
	public class Debug
	{
		/// <summary>A development build: the engine stand-in itself was built for debugging (the Debug configuration).</summary>
		public static bool isDebugBuild { get; } = typeof(Debug).Assembly.GetCustomAttribute<DebuggableAttribute>()?.IsJITOptimizerDisabled == true;

		static void Write(string prefix, object message) { Console.Error.WriteLine(prefix + (message ?? "Null")); }
		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }
		/// <summary>Nothing is drawn.</summary>
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public abstract class PropertyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class MultilineAttribute : PropertyAttribute { }
}
