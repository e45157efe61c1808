using LitJson;

namespace BravelandOnline {
  public enum WebSocketEventType {
    Open,
    Message,
    Close,
    Error,
    Pong
  }

  /// <summary>What the socket reported: a message (its text and, when it is JSON, the parsed value), a close (code and reason), an error.</summary>
  public struct WebSocketEvent {
    public WebSocketEventType type;
    public string stringValue;
    public JValue jsonValue;
    public int intValue;
  }
}
