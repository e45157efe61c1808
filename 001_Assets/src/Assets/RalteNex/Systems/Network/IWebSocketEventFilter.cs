namespace BravelandOnline {
  /// <summary>Takes the socket's events meant for it; true when the event is handled and the next filters skip it.</summary>
  public interface IWebSocketEventFilter {
    bool Filter(ref WebSocketEvent e, WebSocketConnection connection);
  }
}
