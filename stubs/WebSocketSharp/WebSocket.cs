// Adapter for WebSocketSharp-netstandard (NuGet 1.0.1): the client socket the game calls, handing the work to the
// package, plus what the package lacks: OnPong and PingAsync (a ping answered by the server raises OnPong). The
// package's own *Async methods start delegates with BeginInvoke, which .NET does not run: they run the package's
// Connect, Send and Close on a worker thread instead.
extern alias WebSocketSharpPackage;

using System;
using System.Threading.Tasks;
using Package = WebSocketSharpPackage::WebSocketSharp;

namespace WebSocketSharp
{
	public enum WebSocketState
	{
		Connecting,
		Open,
		Closing,
		Closed
	}

	public class WebSocket : IDisposable
	{
		readonly Package.WebSocket _socket;

		public WebSocket(string url, params string[] protocols)
		{
			_socket = new Package.WebSocket(url, protocols);
			_socket.OnOpen += (sender, e) => OnOpen?.Invoke(this, e);
			_socket.OnMessage += (sender, e) => OnMessage?.Invoke(this, new MessageEventArgs(e.Data));
			_socket.OnError += (sender, e) => OnError?.Invoke(this, new ErrorEventArgs(e.Message, e.Exception));
			_socket.OnClose += (sender, e) => OnClose?.Invoke(this, new CloseEventArgs(e.Code, e.Reason));
		}

		public event EventHandler OnOpen;
		public event EventHandler<MessageEventArgs> OnMessage;
		public event EventHandler<ErrorEventArgs> OnError;
		public event EventHandler<CloseEventArgs> OnClose;
		public event EventHandler OnPong;

		public WebSocketState ReadyState
		{
			// States map by name, so a package state not named in WebSocketState makes Enum.Parse
			// throw.
			get { return (WebSocketState)Enum.Parse(typeof(WebSocketState), _socket.ReadyState.ToString()); }
		}

		public void SetProxy(string url, string username, string password)
		{
			_socket.SetProxy(url, username, password);
		}

		public void ConnectAsync()
		{
			// Exceptions from Connect stay in the task and never reach the caller.
			Task.Run(() => _socket.Connect());
		}

		public void SendAsync(string data, Action<bool> completed)
		{
			Task.Run(() =>
			{
				var sent = false;
				try
				{
					_socket.Send(data);
					sent = true;
				}
				catch (InvalidOperationException)
				{
				}
				// This runs on the worker thread, and only after Send returned or threw
				// InvalidOperationException. Any other exception skips it, while websocket-sharp's
				// own SendAsync reports every failure as false.
				completed?.Invoke(sent);
			});
		}

		public void PingAsync()
		{
			Task.Run(() =>
			{
				// Ping blocks until a pong arrives or its wait ends; OnPong is raised on the
				// worker thread.
				if (_socket.Ping())
					OnPong?.Invoke(this, EventArgs.Empty);
			});
		}

		public void CloseAsync(ushort code, string reason)
		{
			Task.Run(() => _socket.Close(code, reason));
		}

		void IDisposable.Dispose()
		{
			((IDisposable)_socket).Dispose();
		}
	}
}
