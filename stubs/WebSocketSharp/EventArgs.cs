// Adapter for WebSocketSharp-netstandard (NuGet 1.0.1): the event data of the package's socket events, copied.
using System;

namespace WebSocketSharp
{
	public class MessageEventArgs : EventArgs
	{
		internal MessageEventArgs(string data)
		{
			Data = data;
		}

		public string Data { get; }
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
		internal CloseEventArgs(ushort code, string reason)
		{
			Code = code;
			Reason = reason;
		}

		public ushort Code { get; }
		public string Reason { get; }
	}
}
namespace WebSocketSharp.Net
{
	// The package's Net namespace: one game file imports it and none calls into it.
	internal static class WebSocketSharpNetNamespace
	{
	}
}
