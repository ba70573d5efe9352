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
}

/// <summary>
/// Event data for a client's request to open a WebSocket.
/// </summary>
public class WsserverWebSocketOpenRequestEventArgs : EventArgs{
  public string ConnectionId {
    get { return _ConnectionId; }
  }
  internal string _ConnectionId = null;
}

/// <summary>
/// Event data for a message or fragment from a client; Text decodes it as UTF-8.
/// </summary>
public class WsserverDataInEventArgs : EventArgs{
  public string ConnectionId {
    get { return _ConnectionId; }
  }
  internal string _ConnectionId = null;

  public string Text {
    get { return App.Values.EncodingHelper.R(_TextB, null); }
  }
  internal byte[] _TextB = null;
}

/// <summary>
/// Event data for a client's connection that has closed.
/// </summary>
public class WsserverDisconnectedEventArgs : EventArgs{
  public string ConnectionId {
    get { return _ConnectionId; }
  }
  internal string _ConnectionId = null;
}

}
