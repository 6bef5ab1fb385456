// Stand-in for Unity: Debug, writing to the console (and Application.logMessageReceived).
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		static object gate => UnityHost.logged;

		internal static void Write(LogType type, string message, string stackTrace)
		{
			lock (gate)
			{
				UnityHost.logged.Add((type, message));
				string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
				Console.WriteLine(prefix + message + (type == LogType.Exception && stackTrace != null ? "\n" + stackTrace : ""));
			}
			try { Application.RaiseLog(message, stackTrace ?? "", type); }
			catch (Exception) { }
		}

		static string text(object message) => message == null ? "Null" : message is Object o && !o ? "null" : message.ToString();

		public static void Log(object message) => Write(LogType.Log, text(message), null);
		/// <summary>
		/// The context argument is ignored here; Unity uses it to link the console entry to that
		/// object in the Editor.
		/// </summary>
		public static void Log(object message, Object context) => Write(LogType.Log, text(message), null);
		public static void LogWarning(object message) => Write(LogType.Warning, text(message), null);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, text(message), null);
		public static void LogError(object message) => Write(LogType.Error, text(message), null);
		public static void LogError(object message, Object context) => Write(LogType.Error, text(message), null);
		public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace);
		public static void LogException(Exception exception, Object context) => LogException(exception);

		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, text(message), null); }
		public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message, null); }

		/// <summary>
		/// Both DrawLine overloads do nothing here, whereas Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
	}
}
