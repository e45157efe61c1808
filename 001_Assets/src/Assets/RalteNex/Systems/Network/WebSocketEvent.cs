/*
 * Carries one socket event as a type tag plus string, JSON and integer payload fields.
 */
using LitJson;

namespace BravelandOnline {
  public enum WebSocketEventType {
    Open,
    Message,
    Close,
    Error,
    Pong
  }

  public struct WebSocketEvent {
    public WebSocketEventType type;
    public string stringValue;
    public JValue jsonValue;
    public int intValue;
  }
}
