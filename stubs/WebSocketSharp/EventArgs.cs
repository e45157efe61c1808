// Adapter for WebSocketSharp-netstandard (NuGet 1.0.1): the event data of the package's socket events, copied.
using System;

namespace WebSocketSharp
{
	public class MessageEventArgs : EventArgs
	{
		internal MessageEventArgs(string data, byte[] rawData, bool isText)
		{
			Data = data;
			RawData = rawData;
			IsText = isText;
		}

		public string Data { get; }
		public byte[] RawData { get; }
		public bool IsText { get; }
	}

	public class ErrorEventArgs : EventArgs
	{
		internal ErrorEventArgs(string message, Exception exception)
		{
			Message = message;
			Exception = exception;
		}

		public string Message { get; }
		public Exception Exception { get; }
	}

	public class CloseEventArgs : EventArgs
	{
		internal CloseEventArgs(ushort code, string reason, bool wasClean)
		{
			Code = code;
			Reason = reason;
			WasClean = wasClean;
		}

		public ushort Code { get; }
		public string Reason { get; }
		public bool WasClean { get; }
	}
}
namespace WebSocketSharp.Net
{
	// The package's Net namespace: one game file imports it and none calls into it.
	internal static class WebSocketSharpNetNamespace
	{
	}
}
