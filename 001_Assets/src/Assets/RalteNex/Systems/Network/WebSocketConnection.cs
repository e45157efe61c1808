/*
 * Defines the contract for a WebSocket connection that can also be yielded from a Unity coroutine:
 * callers Connect, Send JSON to a numbered queue, Ping, and drain received events with GetEvent
 * before calling Dispose.
 */
using System;
using System.IO.Compression;
using LitJson;
using UnityEngine;
using RalteNex;
using WebSocketSharp.Net;

namespace BravelandOnline {
  public abstract class WebSocketConnection : CustomYieldInstruction, IDisposable {
    /// <summary>
    /// A negative queue bypasses queuing, while 0 to QueueCount-1 select an ordered per-channel
    /// send queue.
    /// </summary>
    public const int NoQueue = -1;
    public const int MainQueue = 0;
    public const int LogQueue = 1;
    public const int ChatQueue = 2;

    protected const int QueueCount = 3;

    public abstract string url { get; }
    public abstract bool isActive { get; }

    public abstract WebSocketConnection Connect();
    public abstract WebSocketConnection Send(JObject value, int queue);
    public abstract WebSocketConnection Ping();
    public abstract void Disconnect(ushort closeCode = 1000, string reason = "");
    public abstract bool GetEvent(out WebSocketEvent e);

    public abstract void Dispose();
  }
}
