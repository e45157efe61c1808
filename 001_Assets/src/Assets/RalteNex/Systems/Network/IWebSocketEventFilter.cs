/*
 * Declares a per-connection filter that may rewrite an event by reference.
 */
namespace BravelandOnline {
  public interface IWebSocketEventFilter {
    bool Filter(ref WebSocketEvent e, WebSocketConnection connection);
  }
}
