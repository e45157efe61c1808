/*
 * Wraps a WebSocketSharp socket behind the WebSocketConnection contract. Each socket callback
 * turns what happened into a WebSocketEvent and pushes it onto a lock-free queue, which the game
 * drains through GetEvent. keepWaiting lets a coroutine yield until an event is queued or the
 * connection is disposed. Outgoing JSON goes either straight to SendAsync or through a per-index
 * SendQueue. A SendQueue keeps at most one async send in flight and starts the next queued message
 * from the completion callback, so messages on one queue leave in order.
 */
using System;
using System.Collections.Generic;
using LitJson;
using WebSocketSharp;
using UnityEngine;
using RalteNex;

namespace BravelandOnline {
  public sealed class WebSocketSharpConnection : WebSocketConnection {
    private string _url;
    private bool _disposed;
    private WebSocket _socket;
    private LockFreeQueue<WebSocketEvent> _events;
    /// <summary>
    /// One slot per queue index, created lazily on the first Send to that index.
    /// </summary>
    private SendQueue[] _sendQueues = new SendQueue[QueueCount];

    public WebSocketSharpConnection(string url) {
      _url = url;
      _events = new LockFreeQueue<WebSocketEvent>();
      _socket = new WebSocket(url);
      string proxy;
      // The proxy is set in the constructor, so it is in place before Connect opens the socket.
      if (PlatformUtilities.GetProxy(url, out proxy)) {
        Debug.Log("setting proxy: " + proxy);
        _socket.SetProxy(proxy, string.Empty, string.Empty);
      }
      _socket.OnOpen += socket_OnOpen;
      _socket.OnClose += socket_OnClose;
      _socket.OnMessage += socket_OnMessage;
      _socket.OnError += socket_OnError;
      _socket.OnPong += socket_OnPong;
    }

    public override string url { get { return _url; } }
    /// <summary>
    /// A coroutine that yields this object resumes once an event is queued, or immediately after
    /// Dispose.
    /// </summary>
    public override bool keepWaiting { get { return !_disposed && _events.IsEmpty; } }
    public override bool isActive { get { return !_disposed && _socket.ReadyState == WebSocketState.Open; } }

    public override WebSocketConnection Connect() {
      _socket.ConnectAsync();
      return this;
    }

    private static Action<bool> s_dummyCallback = (b) => { };

    public override WebSocketConnection Send(JObject value, int queue) {
      if (value == null)
        throw new ArgumentNullException("value");
      // Only indexes past the top are rejected; any negative value, not just NoQueue, falls
      // through to an unqueued send.
      if (queue >= _sendQueues.Length) {
        throw new IndexOutOfRangeException();
      }
      // Messages sent while the socket is not open are dropped without error, and the connection
      // is still returned for chaining.
      if (_socket.ReadyState != WebSocketState.Open) return this;
      var msgData = value.ToJson();
      SendQueue sendQueue = null;
      if (queue >= 0) {
        sendQueue = _sendQueues[queue];
        if (sendQueue == null) {
          _sendQueues[queue] = sendQueue = new SendQueue(_socket);
        }
        // Checking and setting working under the lock lets only one caller start the send chain;
        // later callers enqueue, and OnSend picks their messages up.
        lock (sendQueue) {
          if (sendQueue.working) {
            sendQueue.Enqueue(msgData);
            return this;
          }
          sendQueue.working = true;
        }
      }
      try {
        if (sendQueue != null) {
          sendQueue.Send(msgData);
        } else {
          _socket.SendAsync(msgData, s_dummyCallback);
        }
      } catch {
        if (sendQueue != null) {
          lock (sendQueue) {
            sendQueue.working = false;
          }
        }
      }
      return this;
    }

    /// <summary>
    /// The queue object is itself the lock shared by Send in the outer class and OnSend, which runs
    /// on completion.
    /// </summary>
    private class SendQueue : Queue<string> {
      public volatile bool working;
      private WebSocket _socket;
      private string _msg;

      public SendQueue(WebSocket socket) {
        _socket = socket;
      }

      public void Send(string msgData) {
        _msg = msgData;
        _socket.SendAsync(msgData, OnSend);
      }

      /// <summary>
      /// The success flag is ignored. Under the lock, the next message is taken, or working is
      /// cleared when the queue is empty. If SendAsync throws, the loop moves on to the following
      /// message, so one bad send does not stall the queue.
      /// </summary>
      private void OnSend(bool success) {
        _msg = null;
        lock (this) {
          if (Count == 0) {
            working = false;
            return;
          }
          _msg = Dequeue();
        }
        for (;;) {
          try {
            _socket.SendAsync(_msg, OnSend);
          } catch {
            _msg = null;
            lock (this) {
              if (Count != 0) {
                _msg = Dequeue();
                continue;
              }
              working = false;
            }
          }
          break;
        }
      }
    }

    public override WebSocketConnection Ping() {
      if (_disposed || _socket.ReadyState != WebSocketState.Open)
        return this;
      _socket.PingAsync();
      return this;
    }

    public override void Disconnect(ushort closeCode, string reason) {
      _socket.CloseAsync(closeCode, reason);
    }

    public override bool GetEvent(out WebSocketEvent e) {
      return _events.Dequeue(out e);
    }

    /// <summary>
    /// Once _disposed is set, keepWaiting and isActive both report false.
    /// </summary>
    public override void Dispose() {
      ((IDisposable) _socket).Dispose();
      _disposed = true;
    }

    private void socket_OnPong(object sender, EventArgs e) {
      _events.Enqueue(new WebSocketEvent() {
        type = WebSocketEventType.Pong
      });
    }

    private void socket_OnError(object sender, ErrorEventArgs e) {
      if (e.Exception != null) {
        Debug.LogException(e.Exception);
      } else {
        Debug.LogError("socket error: " + e.Message);
      }
      _events.Enqueue(new WebSocketEvent() {
        type = WebSocketEventType.Error,
        stringValue = e.Message
      });
    }

    private void socket_OnMessage(object sender, MessageEventArgs e) {
      var result = new WebSocketEvent() {
        type = WebSocketEventType.Message,
        stringValue = e.Data
      };
      try {
        // A payload that is not valid JSON still produces a Message event, with only stringValue
        // set.
        result.jsonValue = JValue.FromJson(result.stringValue);
      } catch {
      }
      _events.Enqueue(result);
    }

    private void socket_OnClose(object sender, CloseEventArgs e) {
      _events.Enqueue(new WebSocketEvent() {
        type = WebSocketEventType.Close,
        intValue = e.Code,
        stringValue = e.Reason
      });
    }

    private void socket_OnOpen(object sender, EventArgs e) {
      _events.Enqueue(new WebSocketEvent() {
        type = WebSocketEventType.Open
      });
    }
  }
}
