/*
 * Implements a WebSocket client on top of the base connection class: SetConnection(true) runs the
 * opening handshake, whose request headers come from WriteHandshakeHeaders and whose reply
 * ValidateHandshake checks, and SetConnection(false) runs the closing handshake. One integer,
 * state, drives all of it: 0 while the handshake runs, 1 once connected, 2 while a close is
 * pending, 3 when closed. Send, SendText and ReadFrom wrap outgoing data in WebSocketFrame objects
 * and pass them to SendFrame, which lets only one frame out at a time. ReceiveData collects
 * incoming bytes in a FrameBuffer, parses frames, answers ping and close frames and passes
 * payloads to the message handler and the listener.
 */
namespace App.Values
{
#region Imports
using System;
using System.IO;

#endregion
internal sealed class WebSocketClient : WebSocketBase
{
    /// <summary>
    /// Set only when the component given to the constructor implements IWebSocketListener; every
    /// On* event method checks it for null, so events are dropped without it.
    /// </summary>
    private IWebSocketListener listener = null;
    /// <summary>
    /// Starts at 3 (closed); SetConnection moves it to 0 and then 1, closing moves it to 2 and then
    /// back to 3.
    /// </summary>
    private int state = 3;
    /// <summary>
    /// 0 picks text or binary per message from the data, 1 forces opcode 1, 2 forces opcode 2, and
    /// any other value is used as the opcode itself (see Send).
    /// </summary>
    private int frameType = 0;
    private string origin = "";

    private string subProtocol = "";

    /// <summary>
    /// 0x20000 is 131072 bytes; it is passed to each outgoing WebSocketFrame and is also the chunk
    /// size ReadFrom reads.
    /// </summary>
    private int maxFrameSize = 0x20000;

    /// <summary>
    /// Parse state kept across ReceiveData calls; it is reset with t or x only after a frame has
    /// been handled.
    /// </summary>
    private WebSocketFrame frame = new WebSocketFrame();

    /// <summary>
    /// Holds received bytes not yet consumed as frames, including bytes stored while the handshake
    /// was still running.
    /// </summary>
    private FrameBuffer buffer = new FrameBuffer();

    /// <summary>
    /// Set and waited on under lock f by SendFrame so that frames from different callers never
    /// interleave on the wire.
    /// </summary>
    private bool sending = false;

    /// <summary>
    /// Close code and reason this side sends or reports; a close received from the peer overwrites
    /// them.
    /// </summary>
    private int closeCode = 1000;

    private string closeReason = WebSocketFrame.y(1000);

    /// <summary>
    /// -1 means unset; a value above -1 is used for the next close and then reset, so it applies to
    /// one disconnect only.
    /// </summary>
    private int disconnectStatusCode = -1;

    private String disconnectStatusDescription = "";

    /// <summary>
    /// Random key sent in the handshake; ValidateHandshake needs it to compute the expected
    /// Sec-WebSocket-Accept value.
    /// </summary>
    private String handshakeKey = "";

    private IMessageHandler messageHandler = null;

    /// <summary>
    /// When true, ReceiveData dispatches nothing for a frame until d() reports true, so the message
    /// is delivered once rather than piece by piece.
    /// </summary>
    private bool bufferMessage = false;

    /// <summary>
    /// Cleared before each send and set only after SendFrame returns, so a failed send leaves it at
    /// 0.
    /// </summary>
    private int bytesSent = 0;

    public WebSocketClient(System.Object component, System.Object context) : base(component, context)
    {
        if (component is IWebSocketListener) {
            listener = (IWebSocketListener)component;
        }
        AN(1);
        B(true);

        na = Pt = "WS";
        Pn = "WSS";
        Initialize();
    }

    public bool IsConnected()
    {
        // During the handshake the socket being up is enough; afterwards the WebSocket state must
        // also be connected.
        if (state == 0) {
            return xO();
        }
        else {
            return xO() && state == 1;
        }
    }

    public void SetConnection(bool connect)
    {

        if (connect) {
            if (state == 1) {
                // Reconnecting from state 1 is refused; in states 2 or 3 a new connection is
                // allowed.
                throw new ErrorInfo(104, "Already connected. If you want to reconnect, close the current connection first.");
            }

              bytesSent = 0;

              state = 0;
              AN(1);
              B(true);
              AU(1);

              // The HTTP status code is parsed out of the response status line (the same Nb()
              // value the StatusLine setting returns).
              int code = HttpStatus.x(H(Nb()));
              string description = AB(Nb());

              // 101 is the HTTP Switching Protocols reply; any other status means the server
              // refused the upgrade.
              if (code == 101) {
                bool valid = ValidateHandshake();
                if (!valid) {
                    // 1002 is the WebSocket protocol-error close code; the close frame is sent and
                    // state becomes 2, so the peer's close reply is treated as the answer to our
                    // own close.
                    code = 1002;
                    description = WebSocketFrame.y(1002);
                    OnError(4003, "Invalid handshake packet.");
                    OnConnectionStatus("Websocket connection broken.", code, description, "");
                    SendFrame(WebSocketFrame.g(13, code, description, true));
                    state = 2;
                }
                else {
                  x(false, xj());
                  OnConnectionStatus("Websocket connection complete.", 0, "OK", "");
                  OnConnected(0, "OK");
                  // State must be 1 before the ReceiveData call below so that the bytes stored in
                  // buffer during state 0 are parsed as frames.
                  state = 1;

                  ReceiveData(ProtocolBase.u, false);
                  Is(true);
                  OnReadyToSend();
                }
              }
              else {
                // A refused upgrade reports the HTTP status code and text, not a WebSocket close
                // code.
                state = 3;
                OnConnectionStatus("Websocket connection broken.", code, description, "");
              }
            }

            else {
            // Disconnecting when not connected, including in the middle of a close, does nothing.
            if (state != 1) {
                return;
            }

            state = 2;
              try {
                // Example: with DisconnectStatusCode set to 4000 and no description, the close
                // frame carries 4000 and WebSocketFrame.y(4000) as its reason; the next disconnect
                // goes back to 1000.
                closeCode = disconnectStatusCode > -1 ? disconnectStatusCode : 1000;
                closeReason = IsEmpty(disconnectStatusDescription) ? WebSocketFrame.y(closeCode) : disconnectStatusDescription;
                disconnectStatusCode = -1;
                disconnectStatusDescription = "";
                try {
                    SendFrame(WebSocketFrame.g(13, closeCode, closeReason, true));
                } catch (ErrorInfo error) {
                    throw new ErrorInfo(4002, error.w());
                }
                // Keeps processing input until ReceiveData sees the peer's close reply and sets
                // state 3, or the connection drops; the finally block sets state 3 either way.
                while (xO() && state == 2)
                {
                    rY();
                    base.x();
                }
              }
              finally {
                  state = 3;
              }
        }

    }

    public int GetFrameType()
    {
        return frameType;
    }

    public void SetFrameType(int value)
    {

        frameType = value;
    }

    public override void Send(byte[] data, int offset, int length)
    {
         // An empty array returns without sending; length is not checked here.
         if (data == null || data.Length == 0) {
            return;
        }
        if (state != 1) {
            throw new ErrorInfo(1117, "Action impossible while not connected.");
        }

        int opcode = 2;
      switch (frameType)
      {
          case 0:
              // In automatic mode WebSocketFrame.m decides whether the range goes as text (opcode
              // 1) or binary (opcode 2).
              if (WebSocketFrame.m(data, offset, length))
              {
                  opcode = 1;
              }
              else opcode = 2;
              break;

        case 1:
                opcode = 1;
                break;
        case 2:
                opcode = 2;
                break;
        default:
            opcode = frameType;
            break;
      }
            bytesSent = 0;

        // 13 matches the Sec-WebSocket-Version header sent in the handshake.
        SendFrame(new WebSocketFrame(13, opcode, true, data, offset, length, maxFrameSize));
            bytesSent = length;

    }

    public string GetOrigin()
    {
        return origin;
    }

    public void SetOrigin(string value)
    {
        origin = value;
    }

    public string GetSubProtocol()
    {
        return subProtocol;
    }

    public void SetSubProtocol(string value)
    {
        subProtocol = value;
    }

    public int GetBytesSent()
    {
        return bytesSent;
    }

    public void ConnectTo(string url)
    {
        // Ay receives the URL before the handshake; SetConnection(true) then does the rest,
        // including the 101 check.
        Ay(url);
        SetConnection(true);
    }

    public void Disconnect()
    {
        SetConnection(false);
    }

    public void SendText(string text)
    {
        if (IsEmpty(text)) {
            return;
        }
        if (state != 1) {
            throw new ErrorInfo(1117, "Action impossible while not connected.");
        }
            bytesSent = 0;

        // bytesSent is reported in encoded bytes, so it can differ from text.Length.
        byte[] data = ByteConverter.aN(text);


        SendFrame(new WebSocketFrame(13, 1, true, data, 0, data.Length, maxFrameSize));
        bytesSent = data.Length;

    }

    public void SetMessageHandler(IMessageHandler handler)
    {

        messageHandler = handler;
    }

    protected internal override String GetSetting(HttpMessage setting)
    {
        // setting.U() false means a read that returns the current value; true means a write.
        // StatusLine, TransferredData and URL ignore writes and return an empty string.
        if (setting.x("StatusLine")) {
            if (!setting.U()) return Nb() ;
        }
        else if (setting.x("TransferredData"))
        {
            if (!setting.U()) return ByteConverter.at(NW()) ;
        }
        else if (setting.x("MaxFrameSize"))
        {
            if (!setting.U()) return "" + maxFrameSize ;
            maxFrameSize = setting.g();
        }
        else if (setting.x("DisconnectStatusCode"))
        {
            if (!setting.U()) return "" + disconnectStatusCode ;
            disconnectStatusCode = setting.g();
        }
        else if (setting.x("DisconnectStatusDescription"))
        {
            if (!setting.U()) return disconnectStatusDescription ;
            disconnectStatusDescription = setting.B();
        }
        else if (setting.x("BufferMessage"))
        {
            if (!setting.U()) return "" + bufferMessage ;
            bufferMessage = setting.F();
        }
        else if (setting.x("URL"))
        {
            if (!setting.U()) {
                return "" + J();
            }
        }
        else {
            // Names not handled here go to the base class.
            return base.GetSetting(setting);
        }

        return "";
    }


    protected internal override void Initialize()
    {

    }


    protected internal override void WriteHandshakeHeaders(HttpWriter writer)
    {

        writer.Lr("Upgrade: websocket").Lr("\r\n");
        writer.Lr("Connection: Upgrade").Lr("\r\n");

        // 16 random bytes, encoded with the same ByteConverter.K that ValidateHandshake uses for
        // the expected accept value.
        handshakeKey = ByteConverter.K(RandomSource.O(16));
        writer.Lr("Sec-WebSocket-Key: " + handshakeKey).Lr("\r\n");

        writer.Lr("Sec-WebSocket-Version: " + 13).Lr("\r\n");
        if (!IsEmpty(subProtocol)) {
            writer.Lr("Sec-WebSocket-Protocol: " + subProtocol).Lr("\r\n");
        }
        // The literal "null" is sent when no origin has been set.
        writer.Lr("Origin: " + (IsEmpty(origin) ? "null" : origin)).Lr("\r\n");

    }



    public override void ReceiveData(byte[] data, bool last)
    {

        try {
            switch (state)
            {
                case 1:
                case 2:
                {
                    buffer.m(data);
                    int consumed = 0;
                    do {
                        // frame.U returns how many bytes it used; those are dropped from the front
                        // of buffer so the next pass starts at unread data.
                        consumed = frame.U(buffer.m(), 0);
                        buffer.R(0, consumed);

                        // Neither d() nor g() is true when the data so far does not finish a
                        // frame; the rest stays buffered for the next call.
                        if (!(frame.d() || frame.g())) {
                            break;
                        }
                        // With BufferMessage set, a frame whose d() is false is not dispatched and
                        // not reset, so it stays pending until d() reports true.
                        if (!(!frame.d() && bufferMessage)) {
                            int opcode = frame.e();
                            switch (opcode) {
                                // Ping (opcode 9) is answered with a pong (opcode 10) carrying the
                                // same payload.
                                case 9:
                                    byte[] pingData = frame.C();
                                    SendFrame(new WebSocketFrame(13, 10, true, pingData, 0, pingData.Length, -1));
                                break;
                            case 8:
                                // State 2 means this side sent a close first, so this frame is the
                                // reply and only the stored code and reason are reported.
                                if (state == 2) {
                                              OnDisconnected(closeCode, closeReason);
                                              state = 3;
                                              this.J(false, false);
                                    }
                                    else {
                                    state = 2;
                                        closeCode = 1000;
                                        closeReason = WebSocketFrame.y(closeCode);
                                    byte[] closeData = frame.C();
                                    if (closeData != null && closeData.Length > 0) {
                                            // The first two payload bytes give the code and the
                                            // rest the reason; a 2-byte payload leaves the reason
                                            // empty, so the default text for the code is used.
                                            closeCode = (int)WebSocketFrame.p(closeData, 0, 2);
                                            closeReason = ByteConverter.g(closeData, 2, closeData.Length - 2);
                                        if (IsEmpty(closeReason)) {
                                                closeReason = WebSocketFrame.y(closeCode);
                                        }
                                    }
                                    // A failed close reply is ignored; the finally block still
                                    // reports the disconnect and sets state 3.
                                    try {
                                        SendFrame(WebSocketFrame.g(13, 1000, WebSocketFrame.y(1000), true));
                                  }
                                  catch (Exception)
                                  {
                                  }
                                  finally {
                                            OnDisconnected(closeCode, closeReason);
                                            state = 3;
                                            this.J(false, false);
                                  }
                                }
                                break;
                            default:
                                byte[] payload = null;
                                if (frame.d()) {
                                  payload = frame.C();
                                }
                                else {
                                  payload = frame.y();
                                }
                                  // Pongs (opcode 10) skip the message handler but still reach
                                  // OnDataIn when they have a payload; an exception from the
                                  // handler goes to l and does not stop the loop.
                                  if (frame.e() != 10) {
                                      try {
                                          if (messageHandler != null) {
                                              messageHandler.Ls(payload);
                                          }
                                      }
                                      catch (Exception error) {
                                          this.l(error);
                                      }
                                  }
                                if (payload != null && payload.Length > 0) {
                                      this.OnDataIn(frame.e(), payload, frame.d());
                                }

                                break;
                            }
                            // t runs after a complete message and x after a piece of one, so the
                            // parser is ready for what follows.
                            if (frame.d()) {
                                frame.t();
                            }
                            else {
                                frame.x();
                            }
                        }
                    } while (consumed > 0 && buffer.y() > 0);

                    break;
                }
            case 0:
                // While kw is 3 the bytes are kept in buffer instead of going to the base class,
                // so the ReceiveData call made after a good handshake parses them.
                if (kw == 3) {
                    buffer.m(data);
                    if (last) buffer.m(ProtocolBase.P);
                }
                else {
                    base.ReceiveData(data, last);
                }
                break;
            default:
                base.ReceiveData(data, last);
                break;
            }
        }
        catch (Exception ex) {
            // Every failure here is reported through l as an ErrorInfo and not thrown to the
            // caller.
            this.l(ex is ErrorInfo ? (ErrorInfo)ex : new ErrorInfo(ex));
        }

    }

    public override void ReadFrom(IMessageHandler source, bool close)
    {

        byte[] chunk;
        int read;
        WebSocketFrame pending;
        int pendingLength = 0;
        if (state != 1) {
            throw new ErrorInfo(1117, "Action impossible while not connected.");
        }
        
        try {
            // Refused unless Platform.LL() is true or U() is nonzero.
            if (!(Platform.LL() || U() != 0)) {
                throw new ErrorInfo(702, "This operation cannot be performed in a non-blocking manner.");
            }
            
            chunk = new byte[maxFrameSize];
            read = -1;

            pending = null;
            int opcode = 2;
            // Modes 0 and 2 send binary and mode 1 text; any other frameType keeps the default
            // opcode 2.
            switch (frameType)
            {
                case 0:
                case 2:

                opcode = 2;
                break;
            case 1:

                opcode = frameType;
                break;
            }
            bytesSent = 0;
    
            // Each chunk is held back one step because it is known to be the last only after the
            // next read returns 0. Example: 300000 bytes with reads filling the 131072-byte buffer
            // give frames of 131072 (opcode 2, t(false)), 131072 (opcode 0, t(false)) and 37856
            // (opcode 0, t(true)), and bytesSent ends at 300000.
            while ((read = source.a(chunk, 0, chunk.Length)) > 0) {
                lock (f) {
                if (pending != null) {
                      pending.t(false);
                      SendFrame(pending);
                      bytesSent += pendingLength;
                }
                    pending = new WebSocketFrame(13, opcode, true, chunk, 0, read, -1);
                    pendingLength = read;
                    opcode = 0;
                }
            }

          // An empty source sends no frame at all.
          if (pending != null) {
                pending.t(true);
                SendFrame(pending);
                bytesSent += pendingLength;
          }
        }
        catch (IOException error) {
            throw new ErrorInfo(305, "Cannot read from stream: " + ErrorInfo.y(error));
        }
        finally {
            
            try {
                // The source is closed even after a failure when close is true; close errors are
                // ignored.
                if (close && source != null) source.Lu();
            }
          catch (IOException)
          {

          }
        }
        
        
    }


    private bool ValidateHandshake()
    {
        HttpHeader header = HeaderUtil.P(nn, "Upgrade");

        if (header == null) return false;
        String value = header.S().ToLower();
        // Header checks are case-insensitive substring matches, so a value such as "keep-alive,
        // Upgrade" passes.
        if (value.IndexOf("websocket") < 0) return false;

        header = HeaderUtil.P(nn, "Connection");

        if (header == null) return false;
        value = header.S().ToLower();
        if (value.IndexOf("upgrade") < 0) return false;

        // The fixed GUID from the WebSocket standard is appended to the key sent, hashed, encoded
        // and compared with the server's Sec-WebSocket-Accept value.
        byte[] hash = ByteConverter.ac(handshakeKey + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11");
        hash = ByteConverter.U(7, hash);
        header = HeaderUtil.P(nn, "Sec-WebSocket-Accept");
        if (header == null) return false;
        value = header.S().ToLower();
        if (value.IndexOf(ByteConverter.K(hash).ToLower()) < 0) return false;


        header = HeaderUtil.P(nn, "Sec-WebSocket-Protocol");
        if (header != null)
        {
            value = header.S().ToLower();
            // A subprotocol from the server is accepted only if it occurs in the requested one; if
            // none was requested, any returned subprotocol fails the handshake.
            if (IsEmpty(subProtocol) || subProtocol.ToLower().IndexOf(value) < 0) return false;

            // The server's exact spelling replaces the requested value, so GetSubProtocol then
            // reports the agreed protocol.
            subProtocol = header.S();
        }

        return true;
    }

    private void SendFrame(WebSocketFrame outgoing)
    {

        if (outgoing == null) return;
        // The flag is tested and set under the lock, and the wait gives the lock up (also when the
        // caller holds it) so that the frame being sent can finish.
        lock (this.f) {
          while (sending) {
            // No Pulse is issued when sending clears, so a waiter notices it after at most its 10
            // ms timeout.
            System.Threading.Monitor.Wait(this.f, 10);
          }
          sending = true;
        }

        try {
            lock (this.f) {
            try {
                    // The first part comes from outgoing.J() and the K() further parts from
                    // outgoing.l(index); the lock is taken per part, so other holders of f can run
                    // between parts.
                    h(outgoing.J(), 1);
            }
            catch (Exception error) {
                // A write failure calls J(false, false) and then throws 4001.
                this.J(false, false);
                String message = "Error sending packet: " + ErrorInfo.y(error);
                throw new ErrorInfo(error, 4001, message);
            }
            }

            int index = 0;
            while (index < outgoing.K())
            {
                lock (this.f)
                {
                    try
                {
                      h(outgoing.l(index).J(), 1);
                }
                catch (Exception error) {
                    this.J(false, false);
                    String message = "Error sending packet: " + ErrorInfo.y(error);
                    throw new ErrorInfo(error, 4001, message);
                }
            }
              index++;
            }
        }
        finally {
            // Cleared in finally so that a failed send does not block later senders forever.
            sending = false;
        }

    }

    public void OnConnected(int code, String description)
    {
        if (listener != null)
        {
            listener.FireConnected(code, description);
        }
    }

    public override void OnConnectionStatus(String connectionEvent, int code, String description, String extra)
    {
        if (listener != null)
        {
            listener.FireConnectionStatus(connectionEvent, code, description);
        }
    }

    public void OnDataIn(int dataFrameType, byte[] data, bool endOfMessage)
    {
        if (listener != null)
        {
            listener.FireDataIn(dataFrameType, data, endOfMessage);
        }
    }

    public void OnDisconnected(int code, String description)
    {

        // Status is reported before the listener's disconnect event.
        OnConnectionStatus("Websocket disconnected.", code, description, "");
       if (listener != null)
        {
            listener.FireDisconnected(code, description);
        }
    }


    public override void OnClosed(int code, String description)
    {
        // A pending close reports the stored code and reason; a drop in states 0 or 1 is reported
        // as 1001. In state 3 nothing is reported, so a close already handled in ReceiveData is
        // not reported twice.
        if (state == 2) {
            OnDisconnected(closeCode, closeReason);
        }
        else if (state != 3) {
            OnDisconnected(1001, WebSocketFrame.y(1001));
        }
        state = 3;
    }



    public override void OnError(int code, String description)
    {
        if (listener != null)
        {
            listener.FireError(code, description);
        }
    }


    public override void OnHeader(String field, String value)
    {
        if (listener != null)
        {
            listener.FireHeader(field, value);
        }
    }



    public override void OnReadyToSend()
    {
        // Suppressed except in state 1, so a pending close never invites more sends.
        if (state != 1) {
            return;
        }
        if (listener != null)
        {
            listener.FireReadyToSend();
        }
    }


    public override void OnRedirect(String location, bool[] accept)
    {
        if (listener != null)
        {
            listener.FireRedirect(location, accept);
        }
    }

    public override void OnSetCookie(String name, String value, String expires, String domain, String path, bool secure)
    {
        if (listener != null)
        {
            listener.FireSetCookie(name, value, expires, domain, path, secure);
        }
    }

    private static bool IsEmpty(String value)
    {
      return value == null || value.Length == 0;
 
      }
}
}
