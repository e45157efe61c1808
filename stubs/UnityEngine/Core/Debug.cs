// Stand-in for UnityEngine.Debug: messages go to the console and to Application.logMessageReceived;
// errors and exceptions are also kept in EngineLoop.Errors.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>Where messages are written; the host and tests may replace it.</summary>
		public static Action<LogType, string> Output = (type, text) =>
		{
			if (type == LogType.Log) Console.Out.WriteLine(text);
			else Console.Error.WriteLine("[" + type + "] " + text);
		};

		static void Write(LogType type, object message, string stack)
		{
			var text = message == null ? "Null" : message.ToString();
			if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
				EngineLoop.LogError(text);
			Output(type, text);
			Application.RaiseLog(text, stack ?? string.Empty, type);
		}

		public static void Log(object message) { Write(LogType.Log, message, null); }

		public static void Log(object message, Object context) { Write(LogType.Log, message, null); }

		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }

		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), null); }

		public static void LogError(object message) { Write(LogType.Error, message, null); }

		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace); }

		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}
}
