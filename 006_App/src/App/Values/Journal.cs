/*
 * Runs a WebSocket server that relays each client connection to a configured host and port and
 * passes data both ways. ForwardingServer builds one ForwardingConnection per accepted socket,
 * giving it the host and port current at that moment. Each connection owns a ForwardingBridge,
 * whose SendFrame, OnClose and LogMessage callbacks route back into that connection.
 * WebSocketServerBase holds the close and framing settings read and written through ApplyConfig.
 * It also passes server events to an optional ServerEvents component, while ForwardingServer
 * passes its own events to an optional ForwardingEvents component.
 */
namespace App.Values {
using System;
using nsoftware.IPWorksWS;

/// <summary>
/// Pairs one WebSocket client with one bridge to the forwarding host. Failures on either side raise
/// an error event with a code from 4201 to 4203, then close the client with status 1011.
/// </summary>
internal sealed class ForwardingConnection : App.Values.ServerConnection, System.ICloneable
{
  /// <summary>
  /// Target for this connection's bridge, copied from the server at construction and replaceable
  /// during the open request.
  /// </summary>
  private string forwardHost = "";
  private int forwardPort = 0;
  /// <summary>
  /// Created once in the constructor and never replaced, so every method below works with the same
  /// bridge.
  /// </summary>
  private App.Values.ConnectionBase bridge = null;

  public ForwardingConnection(WebSocketServerBase server, System.Net.Sockets.Socket socket, string connectionId, string host, int port) : base(server, socket, connectionId)
  {
    forwardHost = host;
    forwardPort = port;
    this.bridge = new App.Values.ForwardingBridge(this, this.f);
  }

  internal string GetForwardHost() { return forwardHost; }

  internal int GetForwardPort() { return forwardPort; }

  /// <summary>
  /// Closes the client first, then always closes the bridge with the same code.
  /// </summary>
  public override void Disconnect(int code)
  {
    base.Disconnect(code);
    bridge.Disconnect(code);
  }

  private App.Values.ForwardingServer Server() { return ((App.Values.ForwardingServer)afx); }
    
  /// <summary>
  /// Unlike the overload above, the bridge is touched only when xO() reports true, and any
  /// exception from it is swallowed so the client-side disconnect still completes.
  /// </summary>
  public override void Disconnect(int code, string description)
  {
    base.Disconnect(code, description);
    if (bridge.xO())
    {
        try
        {
            bridge.J(false, false);
        }
        catch (Exception) {}
    }
  }
  
  /// <summary>
  /// The bridge is configured and opened before base.Connect runs, so the client side only proceeds
  /// once the forwarding side is set up; any exception skips base.Connect entirely.
  /// </summary>
  protected internal override void Connect()
  {
    try
    {
      bridge.Ir(forwardHost);
      bridge.IC(forwardPort);  
      bridge.Ie(Server().xS());
      bridge.Disconnect(Server().H());
      bridge.J(true, true);
      base.Connect();
    }
    catch (Exception e)
    {
      // 1011 is the WebSocket close status for an unexpected server condition (RFC 6455).
      Server().OnError(F, 4201, "Unable to establish connection to forwarding host. " + App.Values.ForwardingConnection.GetErrorMessage(e));
      i(1011, "", false);
    }
  }

  /// <summary>
  /// The host and port go out in single-element arrays so an open-request handler can overwrite
  /// them. For example, if a handler sets hosts[0] to "backend" and ports[0] to 8080, Connect later
  /// uses those values. Changes take effect only if this runs before Connect, since Connect reads
  /// the fields.
  /// </summary>
  protected internal override void HandleOpenRequest(string path, string origin, string host, string[] protocols, string key, string version, int[] codes, string[] values)
  {
    
    string[] hosts;   
    string[] hostValues = new string[1];
    hostValues[0] = forwardHost;
    hosts = hostValues;
    int[] ports;    
    int[] portValues = new int[1];
    portValues[0] = forwardPort;
    ports = portValues;
    
    Server().RaiseOpenRequest(F, path, origin, host, protocols, key, version, codes, values, hosts, ports);
    // Read back even when no ForwardingEvents handler exists; in that case the arrays still hold
    // the original values.
    forwardHost = hosts[0];
    forwardPort = ports[0];
  }

  /// <summary>
  /// The data is reported with direction 0 before it is written to the bridge, so the event fires
  /// even when the write then fails.
  /// </summary>
  public override void SendData(int opcode, byte[] data, bool last)
  {
    Server().RaiseDataIn(F, data, 0);
    try
    {
      bridge.Is(false);
      bridge.h(data, 1);
    }
    catch (Exception e)
    {
      Server().OnError(F, 4203, "Send data to forwarding host failed. " + App.Values.ForwardingConnection.GetErrorMessage(e));
      i(1011, "", false);
    }
    finally
    {
      // Runs on both success and failure, so Is(false) is always paired with Is(true).
      bridge.Is(true);  
    }
  }
  
  /// <summary>
  /// Called from the bridge's SendFrame. The data is reported with direction 1 (toward the client),
  /// mirroring direction 0 in SendData.
  /// </summary>
  internal void SendToClient(byte[] data, bool last)
  {
    Server().RaiseDataIn(F, data, 1);
    try
    {
      Is(false);
      IK(data);
    }
    catch (Exception e) 
    {
      Server().OnError(F, 4202, "Send data to WebSocket client error. " + App.Values.ForwardingConnection.GetErrorMessage(e));
      i(1011, "", false);
    }
    finally
    {
      Is(true);
    }
  }

  /// <summary>
  /// Called from the bridge's OnClose. The bridge's code and reason are not passed on: the client
  /// is closed with 1001 ("going away") only when B() is true.
  /// </summary>
  internal void HandleClose(int code, string reason)
  {
    if (B())
    {
      i(1001, "", false);  
    }
  }
  
  internal static string GetErrorMessage(System.Exception error)
  {
    return error.Message; 
  }  
}

    
/// <summary>
/// Outbound side of a ForwardingConnection. It is built with a null server, and every callback it
/// overrides is delegated to its owner.
/// </summary>
internal sealed class ForwardingBridge : App.Values.ConnectionBase
{
  private App.Values.ForwardingConnection owner = null;

  public ForwardingBridge(App.Values.ForwardingConnection connection, object state) : base(null, state)
  {
    owner = connection;
    K(false);
    Iy(App.Values.ProtocolBase.u);   
  }
 
  public override void SendFrame(byte[] data, bool last)
  {
    owner.SendToClient(data, last);
  }

  public override void OnClose(int code, string reason)
  {
    owner.HandleClose(code, reason);
  }
  
  public override void LogMessage(int code, string message)
  {
    // Folds the bridge's own code into the text and logs under 4204. For example, code 3 with
    // message "x" becomes "3: x".
    owner.LogMessage(4204, "" + code + ": " + message);
  }
   
}

/// <summary>
/// Common server layer. Events are raised only through the ServerEvents component, if the component
/// passed in implements it; otherwise every On* handler here does nothing.
/// </summary>
internal class WebSocketServerBase : App.Values.ServerBase
{
  /// <summary>
  /// Applies to the next CloseConnection only; it is reset to -1 afterwards.
  /// </summary>
  private int disconnectStatusCode = -1;
  private string disconnectStatusDescription = "";
  private int maxFrameSize = 131072;
  private bool bufferMessage = false;
  private bool waitForCloseResponse = true;
  private App.Values.ServerEvents events = null;

  public WebSocketServerBase(object component, object context) : base(component, context)
  {
    if (component is App.Values.ServerEvents) {events = (App.Values.ServerEvents)component;}
    i(60);
    this.SetBlocking(false);
  }

  /// <summary>
  /// Maps true to mode 1 and false to mode 3. The constructor calls it with false.
  /// </summary>
  internal void SetBlocking(bool blocking) { o(blocking ? 1 : 3);  }

  internal bool IsOpen() { return (xx() != 3); }

  internal int GetMaxFrameSize() { return maxFrameSize; }

  internal bool GetBufferMessage() { return bufferMessage; }

  internal bool GetWaitForCloseResponse() { return waitForCloseResponse; }

  internal void SendText(object connectionId, string text) 
  {
    GetConnection(connectionId).R(text);
  }

  internal void SendMessage(object connectionId, string text) 
  { 
    GetConnection(connectionId).o(text); 
  }

  /// <summary>
  /// The configured status code and description are used for one close. The finally block restores
  /// the defaults even if the close throws, so a stale code never carries over to the next
  /// connection.
  /// </summary>
  internal void CloseConnection(object connectionId) 
  {
    try 
    {
     GetConnection(connectionId).i(disconnectStatusCode, disconnectStatusDescription, true);
    }
    finally  
    {
      disconnectStatusCode = -1;
      disconnectStatusDescription = "";
    }
  }

  protected internal override App.Values.ConnectionBase CreateConnection(System.Net.Sockets.Socket socket, string connectionId)
  {
    App.Values.ServerConnection connection = new App.Values.ServerConnection(this, socket, connectionId);
    connection.Ig(ph);
    return connection;
  }

  /// <summary>
  /// For each known key, U() selects read or write. A read returns the current value as text; for
  /// example, MaxFrameSize gives "131072" by default and BufferMessage gives "False". A write
  /// stores the new value and returns "". Unknown keys go to the base class.
  /// </summary>
  protected internal override string ApplyConfig(App.Values.HttpMessage setting)
  {
    
    if (setting.x("DisconnectStatusCode"))
    {
      if (setting.U()) 
      {
        return "" + disconnectStatusCode;
      }
      disconnectStatusCode = setting.g();
    }
    else if (setting.x("DisconnectStatusDescription"))
    {
      if (setting.U()) 
      {
        return disconnectStatusDescription;
      }
      disconnectStatusDescription = setting.B();
    }
    else if (setting.x("MaxFrameSize"))
    {
      if (setting.U()) 
      {
        return "" + maxFrameSize;
      }
      maxFrameSize = setting.g();
    }
    else if (setting.x("BufferMessage"))
    {
      if (setting.U()) 
      {
        return "" + bufferMessage;
      }
      bufferMessage = setting.F();
    }
    else if (setting.x("WaitForCloseResponse"))
    {
      if (setting.U()) 
      {
        return "" + waitForCloseResponse;
      }
      waitForCloseResponse = setting.F();
    }
    else 
    {
      return base.ApplyConfig(setting);
    }
    return "";
  }

  /// <summary>
  /// J runs under the connection's l() lock, so it does not overlap other code that locks the same
  /// object. d() runs before the lock is taken.
  /// </summary>
  protected internal override void FlushConnection(object state) 
  {
    App.Values.ServerConnection connection = (App.Values.ServerConnection)state;
    connection.d(); 

    lock (connection.l())
    {   
      connection.J(true, false);     
    }
  }

  private App.Values.ServerConnection GetConnection(object connectionId) 
  { 
    return (App.Values.ServerConnection)q(connectionId); 
  }
  
  public virtual void OnWebSocketOpenRequest(string connectionId, string path, string origin, string host, string[] protocols, string key, string version, int[] codes, string[] values)
  {
    
    if (events != null)
    {
      events.FireWebSocketOpenRequest(connectionId, path, origin, host, protocols, key, version, codes, values);
    }      
  } 

  public virtual void OnConnected(string connectionId) 
  {
    // The id is tracked in pk; OnDisconnected removes it from there.
    pk.Add(connectionId);

    if (events != null)
    {
      events.FireConnected(connectionId);
    }      
  }  

  public virtual void OnDataIn(string connectionId, int dataFormat, byte[] data, bool last) 
  {
    if (events != null)
    {
      events.FireDataIn(connectionId, dataFormat, data, last);
    }
  }
  
  public virtual void OnDisconnected(string connectionId, int code, string description)
  {    
    // The id is removed from pk only when pj also holds it. Events fire whether or not the id was
    // tracked.
    if (pj.ContainsKey(connectionId))
    {
      if (pk.Contains(connectionId))
      {
        pk.x(connectionId);  
      }
      pj.Remove(connectionId);
    }      
    
    if (events != null)
    {
      events.FireDisconnected(connectionId, code, description);  
    }      
  }  

  protected internal override void OnConnectionRequest(string address, int port, bool[] accept)
  {
    if (events != null)
    {
      events.FireConnectionRequest(address, port, accept);  
    }      
  }
    
  public override void OnReadyToSend(string connectionId)
  {
    if (events != null)
    {
      events.FireReadyToSend(connectionId);  
    }      
  }

  protected internal override void OnError(string connectionId, int code, string description)
  {
    if (events != null)
    {
      events.FireError(connectionId, code, description);
    }      
  }  
}

/// <summary>
/// Adds the forwarding target and routes connect, disconnect, error and data events to a
/// ForwardingEvents component. The base constructor may also attach ServerEvents, but OnConnected,
/// OnConnectionRequest and OnError here replace the base versions and do not call them.
/// </summary>
internal sealed class ForwardingServer : App.Values.WebSocketServerBase
{
  private string forwardHost = "";
  private int forwardPort = 0;
  private App.Values.ForwardingEvents forwardingEvents = null;

  public ForwardingServer(object component, object context) : base(component, context)
  {
    if (component is App.Values.ForwardingEvents) {forwardingEvents = (App.Values.ForwardingEvents)component;}
    QX(0);
  }
    
  internal string GetForwardHost() { return forwardHost; }

  internal void SetForwardHost(string host) { forwardHost = host; }

  internal new int GetBufferMessage() { return forwardPort; }

  internal void SetForwardPort(int port) { forwardPort = port; }


  /// <summary>
  /// Host and port are copied into each new connection, so later calls to SetForwardHost or
  /// SetForwardPort affect only connections accepted afterwards.
  /// </summary>
  protected internal override App.Values.ConnectionBase CreateConnection(System.Net.Sockets.Socket socket, string connectionId)
  {
    App.Values.ForwardingConnection connection = new App.Values.ForwardingConnection(this, socket, connectionId, forwardHost, forwardPort);
    connection.Ig(ph);
    return connection;
  }
   
  internal void RaiseOpenRequest(string connectionId, string path, string origin, string host, string[] protocols, string key, string version, int[] codes, string[] values, string[] forwardHosts, int[] forwardPorts)
  {
    if (forwardingEvents != null)
    {
      forwardingEvents.FireWebSocketOpenRequest(connectionId, path, origin, host, protocols, key, version, codes, values, forwardHosts, forwardPorts);  
    }    
  }
  
  internal void RaiseDataIn(string connectionId, byte[] data, int direction)
  {
    if (forwardingEvents != null)
    {
      forwardingEvents.FireDataIn(connectionId, data, direction);  
    }    
  }

  public override void OnConnected(string connectionId)
  {
    if (forwardingEvents != null)
    {
      forwardingEvents.FireConnected(connectionId);  
    }    
  }
  
  protected internal override void OnConnectionRequest(string address, int port, bool[] accept)
  {
    if (forwardingEvents != null)
    {
      forwardingEvents.FireConnectionRequest(address, port, accept); 
    }    
  }
  
  /// <summary>
  /// Calls the base first, so its id bookkeeping and any ServerEvents notification happen before
  /// ForwardingEvents is raised.
  /// </summary>
  public override void OnDisconnected(string connectionId, int code, string description)
  {
    base.OnDisconnected(connectionId, code, description);
    if (forwardingEvents != null)
    {
      forwardingEvents.FireDisconnected(connectionId, code, description);
    }      
  }

  protected internal override void OnError(string connectionId, int code, string description)
  {
    if (forwardingEvents != null)
    {
      forwardingEvents.FireError(connectionId, code, description);
    }      
  }  
}

}
