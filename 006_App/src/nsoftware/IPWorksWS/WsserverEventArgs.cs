using System;
using nsoftware.IPWorksWS;
namespace nsoftware.IPWorksWS {
/// <summary>
/// Event data for a client whose WebSocket has opened.
/// </summary>
public class WsserverConnectedEventArgs : EventArgs{
  public string ConnectionId {
    get { return _ConnectionId; }
  }
  internal string _ConnectionId = null;

  public WsserverConnectedEventArgs() {}
}

/// <summary>
/// Event data for a client's request to open a WebSocket.
/// </summary>
public class WsserverWebSocketOpenRequestEventArgs : EventArgs{
  public string ConnectionId {
    get { return _ConnectionId; }
  }
  internal string _ConnectionId = null;

  public WsserverWebSocketOpenRequestEventArgs() {}
}

/// <summary>
/// Event data for a message or fragment from a client; Text decodes it using Charset.
/// </summary>
public class WsserverDataInEventArgs : EventArgs{
  public string ConnectionId {
    get { return _ConnectionId; }
  }
  internal string _ConnectionId = null;

  public string Text {
    get { return App.Values.EncodingHelper.R(_TextB, Charset); }
  }
  internal byte[] _TextB = null;

  internal string Charset = null;

  public WsserverDataInEventArgs() {}
}

/// <summary>
/// Event data for a client's connection that has closed.
/// </summary>
public class WsserverDisconnectedEventArgs : EventArgs{
  public string ConnectionId {
    get { return _ConnectionId; }
  }
  internal string _ConnectionId = null;

  public WsserverDisconnectedEventArgs() {}
}

}
