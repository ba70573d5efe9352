/*
 * Wraps a WebSocketServerBase as a component. The Listening setter picks the TLS certificate, sets
 * the port and starts or stops listening. The server calls back through the ServerEvents methods,
 * and each one becomes an event, raised directly or through InvokeThrough. ErrorInfo thrown by the
 * listening and sending calls is rethrown as IPWorksWSException. WSConnectionMap reads the same
 * server's connection table by id and builds a new WSConnection on each lookup.
 */
using System;
using System.ComponentModel;
using App.Values;

namespace nsoftware.IPWorksWS {
/// <summary>
/// A WebSocket server component: listens on LocalPort (TLS with SSLCert when UseSSL), keeps the
/// clients' connections and raises their events, on InvokeThrough's thread when it is set.
/// </summary>
public class Wsserver : Component, ServerEvents {
  private readonly WebSocketServerBase server;

  public Wsserver() {
    server = new WebSocketServerBase(this, null);
    // Connections wraps the same server object, so its Count and lookups follow the live
    // connection table.
    Connections = new WSConnectionMap(server);
  }

  public Wsserver(IContainer container) : this() {
    container?.Add(this);
  }

  public string About { get; set; } = "";

  /// <summary>
  /// Setting true starts listening, false stops; clients already connected stay.
  /// </summary>
  public bool Listening {
    get { return server.IsOpen(); }
    set {
      try {
        if (!value) { server.StopListening(); return; }
        // With UseSSL false the certificate is set to null, so one chosen earlier is not kept.
        // With UseSSL true and no SSLCert, the ?. yields null and the next line throws error 280.
        server.ph = UseSSL ? SSLCert?.Entry.X509() : null;
        if (UseSSL && (server.ph == null || !server.ph.HasPrivateKey)) throw new ErrorInfo(280, "UseSSL needs an SSLCert with a private key.");
        server.QX(LocalPort);
        server.Listen();
      } catch (ErrorInfo e) {
        throw new IPWorksWSException(e);
      }
    }
  }

  public int LocalPort { get; set; }

  public bool UseSSL { get; set; }

  public Certificate SSLCert { get; set; }

  /// <summary>
  /// The events are raised on this object's thread.
  /// </summary>
  public ISynchronizeInvoke InvokeThrough { get; set; }

  public WSConnectionMap Connections { get; }

  public void SendText(string connectionId, string text) {
    try { server.SendText(connectionId, text); } catch (ErrorInfo e) { throw new IPWorksWSException(e); }
  }

  /// <summary>
  /// Stops listening and closes every connection.
  /// </summary>
  public void Shutdown() {
    server.Shutdown();
  }

  public event EventHandler<WsserverConnectedEventArgs> OnConnected;
  public event EventHandler<WsserverWebSocketOpenRequestEventArgs> OnWebSocketOpenRequest;
  public event EventHandler<WsserverDataInEventArgs> OnDataIn;
  public event EventHandler<WsserverDisconnectedEventArgs> OnDisconnected;

  private void Raise<T>(EventHandler<T> handler, T e) where T : EventArgs {
    if (handler == null) return;
    var target = InvokeThrough;
    // Invoke waits until the handler has run on the target's thread. With no target, or when the
    // caller is already on that thread, the handler runs on the calling thread.
    if (target != null && target.InvokeRequired) target.Invoke(handler, new object[] { this, e });
    else handler(this, e);
  }

  void ServerEvents.FireWebSocketOpenRequest(string connectionId, string path, string origin, string host, string[] protocols, string key, string version, int[] codes, string[] values) {
    // Only the connection id reaches the event; the path, origin, protocols, key, version, codes
    // and values are dropped.
    Raise(OnWebSocketOpenRequest, new WsserverWebSocketOpenRequestEventArgs { _ConnectionId = connectionId });
  }

  void ServerEvents.FireConnected(string connectionId) {
    Raise(OnConnected, new WsserverConnectedEventArgs { _ConnectionId = connectionId });
  }

  void ServerEvents.FireDataIn(string connectionId, int dataFormat, byte[] data, bool last) {
    // The bytes are handed on as they are, and Text decodes them as UTF-8 each time it is read.
    // The dataFormat and last arguments are not passed on.
    Raise(OnDataIn, new WsserverDataInEventArgs { _ConnectionId = connectionId, _TextB = data });
  }

  void ServerEvents.FireDisconnected(string connectionId, int code, string description) {
    Raise(OnDisconnected, new WsserverDisconnectedEventArgs { _ConnectionId = connectionId });
  }

  void ServerEvents.FireConnectionRequest(string address, int port, bool[] accept) {
    // every client is accepted
  }

  void ServerEvents.FireReadyToSend(string connectionId) {
    // the server sends whenever asked
  }

  void ServerEvents.FireError(string connectionId, int code, string description) {
    // Errors only go to the trace output; no event is raised for them.
    System.Diagnostics.Trace.WriteLine("Wsserver connection " + connectionId + " error " + code + ": " + description);
  }
}

/// <summary>
/// One client's connection.
/// </summary>
public class WSConnection {
  internal WSConnection(string connectionId, string remoteHost) {
    ConnectionId = connectionId;
    RemoteHost = remoteHost;
  }

  public string ConnectionId { get; }

  public string RemoteHost { get; }
}

/// <summary>
/// The server's connections by id.
/// </summary>
public class WSConnectionMap {
  private readonly WebSocketServerBase server;

  internal WSConnectionMap(WebSocketServerBase server) {
    this.server = server;
  }

  /// <summary>
  /// Count asks the server's table on each read, so it changes as clients connect and leave.
  /// </summary>
  public int Count => server.pj.Count;

  public WSConnection this[string connectionId] {
    get {
      // An unknown id gives null here and then an IPWorksWSException naming the id. Each lookup
      // builds a new WSConnection, so two lookups give equal values but different objects.
      var connection = (ConnectionBase)server.pj[connectionId];
      if (connection == null) throw new IPWorksWSException("Invalid ConnectionId: " + connectionId + ".");
      return new WSConnection(connectionId, connection.RemoteHost);
    }
  }
}
}
