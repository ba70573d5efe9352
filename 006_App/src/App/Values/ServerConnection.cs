/*
 * Runs the server side of one client's WebSocket as a state machine driven by ReceiveData. During
 * the handshake, incoming bytes are gathered until the HTTP head ends. The owning server may then
 * accept or refuse the upgrade, and a 101 answer opens the connection; any bytes after the head
 * are fed back in as frames. While open or closing, bytes go into a buffer read by one frame
 * parser, which passes messages and fragments to the owner, answers pings and completes the close
 * handshake. Sends go through WriteFrame, which works only while open, and OnClose reports the
 * recorded close code and reason.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace App.Values
{
    /// <summary>
    /// The server side of one client's WebSocket: answers the HTTP upgrade, reads the client's
    /// frames, answers pings and closes, and sends text and data to the client.
    /// </summary>
    internal class ServerConnection : ConnectionBase
    {
        // The connection id.
        protected internal readonly string F;

        // 0 handshake, 1 open, 2 close sent, 3 closed.
        private int state;
        private readonly MemoryStream head = new MemoryStream();
        private readonly FrameBuffer buffer = new FrameBuffer();
        /// <summary>
        /// One parser is kept for the connection's life, so a message's fragments and its opcode
        /// carry across ReceiveData calls.
        /// </summary>
        private readonly WebSocketFrame frame = new WebSocketFrame();
        /// <summary>
        /// Stays 1006 (Abnormal closure) unless a close frame is sent or received, so a link that
        /// drops without one reports 1006.
        /// </summary>
        private int closeCode = 1006;
        private string closeReason = WebSocketFrame.y(1006);

        public ServerConnection(WebSocketServerBase server, Socket socket, string connectionId) : base(server, new object(), socket)
        {
            F = connectionId;
        }

        private WebSocketServerBase Owner => (WebSocketServerBase)afx;

        // Whether the WebSocket is open.
        internal bool B() { return state == 1; }

        public override void ReceiveData(byte[] data, bool last)
        {
            try
            {
                if (state == 0)
                {
                    ReadHandshake(data);
                }
                else if (state == 1 || state == 2)
                {
                    buffer.m(data);
                    ReadFrames();
                }
            }
            catch (ErrorInfo error)
            {
                Owner.OnError(F, error.Code, error.Message);
                // Errors carrying a WebSocket close code (1000 to 1015) close with that code;
                // others, such as 4003, close with 1002. In any state but open, no close frame is
                // sent.
                if (state == 1) i(error.Code >= 1000 && error.Code < 1016 ? error.Code : 1002, error.Message, false);
                else J(false, true);
            }
        }

        private void ReadHandshake(byte[] data)
        {
            head.Write(data, 0, data.Length);
            var bytes = head.ToArray();
            int end = HeaderUtil.EndOfHead(bytes);
            // The head may arrive in several pieces; each call appends to head and returns until
            // the blank line has come.
            if (end < 0) return;
            var headers = new List<HttpHeader>();
            var requestLine = HeaderUtil.Parse(Encoding.ASCII.GetString(bytes, 0, end), headers);
            var parts = requestLine.Split(' ');
            string Header(string name) => HeaderUtil.P(headers, name)?.S() ?? "";
            var key = Header("Sec-WebSocket-Key");
            // Refused with 400 unless it is a GET with three request-line parts, Upgrade
            // containing websocket, Connection containing upgrade (both in any case) and a
            // non-empty key. The thrown 4003 reaches ReceiveData while the state is still 0.
            if (parts.Length < 3 || parts[0] != "GET" || Header("Upgrade").ToLower().IndexOf("websocket") < 0 ||
                Header("Connection").ToLower().IndexOf("upgrade") < 0 || key.Length == 0)
            {
                Answer(400, "Bad Request", "");
                throw new ErrorInfo(4003, "Invalid handshake request.");
            }
            // A header of "chat, , json" becomes ["chat", "json"]; an absent header gives an empty
            // array.
            var protocols = Header("Sec-WebSocket-Protocol").Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
            var codes = new[] { 101 };
            var values = new[] { "Switching Protocols" };
            // The owner sees codes[0] = 101 and may change it and values[0] to refuse with its own
            // status.
            HandleOpenRequest(parts[1], Header("Origin"), Header("Host"), protocols, key, Header("Sec-WebSocket-Version"), codes, values);
            if (codes[0] != 101)
            {
                Answer(codes[0], values[0], "");
                J(false, true);
                return;
            }
            Answer(101, values[0], "Upgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + HeaderUtil.AcceptKey(key) + "\r\n");
            // The state is set to open before Connect, so the owner can already send from its
            // connected and ready-to-send events.
            state = 1;
            Connect();
            // Bytes after the blank line are already frames. If the head ends at 200 in 210 bytes,
            // the last 6 go back through ReceiveData in the open state. They are dropped if the
            // owner closed during Connect.
            var rest = new byte[bytes.Length - end - 4];
            Array.Copy(bytes, end + 4, rest, 0, rest.Length);
            if (rest.Length > 0 && state == 1) ReceiveData(rest, false);
        }

        private void Answer(int code, string description, string headers)
        {
            // A refusal has no body and tells the client the link will close.
            if (code != 101) headers += "Content-Length: 0\r\nConnection: close\r\n";
            h(Encoding.ASCII.GetBytes("HTTP/1.1 " + code + " " + description + "\r\n" + headers + "\r\n"), 1);
        }

        private void ReadFrames()
        {
            int consumed;
            do
            {
                // U returns 0 for an incomplete frame, so R removes nothing and the loop stops to
                // wait for more bytes.
                consumed = frame.U(buffer.m(), 0);
                buffer.R(0, consumed);
                if (!(frame.d() || frame.g())) break;
                // A client must mask every frame.
                if (!frame.Masked) throw new ErrorInfo(1002, "Unmasked frame from the client.");
                int opcode = frame.e();
                if (opcode == 9)
                {
                    // A ping is answered by a pong carrying the same payload.
                    WriteFrame(10, frame.C());
                }
                else if (opcode == 8)
                {
                    ReadClose(frame.C());
                    // Any bytes after a close frame are left unread.
                    return;
                }
                else if (opcode != 10)
                {
                    if (frame.d())
                    {
                        var message = frame.C();
                        // Only a finished text message is checked; failing the check closes with
                        // 1007 through ReceiveData.
                        if (opcode == 1 && !WebSocketFrame.m(message, 0, message.Length)) throw new ErrorInfo(1007, "Text that is not UTF-8.");
                        SendData(opcode, message, true);
                    }
                    else
                    {
                        SendData(opcode, frame.y(), false);
                        // The fragment's data has been handed on, so it is cleared while the
                        // message opcode stays. Continue skips t, which would end the message.
                        frame.x();
                        continue;
                    }
                }
                // Resets the parser after pongs and finished messages. A control frame that
                // arrives between fragments leaves the unfinished message in place.
                frame.t();
            } while (consumed > 0 && buffer.y() > 0);
        }

        // The client's close: its code and reason, answered unless we closed first.
        private void ReadClose(byte[] payload)
        {
            int code = 1005;
            string reason = "";
            if (payload.Length == 1) throw new ErrorInfo(1002, "Close frame with a one-byte payload.");
            if (payload.Length >= 2)
            {
                // Big-endian: the bytes 0x03 0xE8 give 1000.
                code = (int)WebSocketFrame.p(payload, 0, 2);
                // Codes 1004 to 1006 and 1015 must not appear on the wire, 1016 to 2999 are
                // reserved and 5000 and up are out of range; each of these ends with 1002.
                if (code < 1000 || (code >= 1004 && code <= 1006) || (code >= 1015 && code < 3000) || code >= 5000)
                {
                    throw new ErrorInfo(1002, "Invalid close code " + code + ".");
                }
                reason = ByteConverter.g(payload, 2, payload.Length - 2);
            }
            // In state 1 the client closed first, so its close is echoed back. Because 1005 means
            // no code was given and cannot be sent, 1000 goes back in its place. In state 2 this
            // frame answers our own close.
            if (state == 1)
            {
                closeCode = code;
                closeReason = reason.Length > 0 ? reason : WebSocketFrame.y(code);
                state = 2;
                SendClose(code == 1005 ? 1000 : code, "");
            }
            J(false, true);
        }

        // Completes the accepted upgrade: the client is connected.
        protected internal virtual void Connect()
        {
            // Connected is raised before ready-to-send.
            Owner.OnConnected(F);
            Owner.OnReadyToSend(F);
        }

        // Asks the server whether to accept the upgrade; codes[0] other than 101 refuses it.
        protected internal virtual void HandleOpenRequest(string path, string origin, string host, string[] protocols, string key, string version, int[] codes, string[] values)
        {
            Owner.OnWebSocketOpenRequest(F, path, origin, host, protocols, key, version, codes, values);
        }

        // A message or fragment from the client.
        public virtual void SendData(int opcode, byte[] data, bool last)
        {
            Owner.OnDataIn(F, opcode, data, last);
        }

        // Sends text to the client.
        internal void R(string text)
        {
            WriteFrame(1, ByteConverter.aN(text));
        }

        // Sends text to the client as binary data.
        internal void o(string text)
        {
            WriteFrame(2, ByteConverter.aN(text));
        }

        // Sends data to the client as text when it is UTF-8, else as binary.
        internal void IK(byte[] data)
        {
            SendFrame(data, true);
        }

        public override void SendFrame(byte[] data, bool last)
        {
            // Empty data counts as valid UTF-8 and goes as an empty text frame; the last flag is
            // not used.
            WriteFrame(WebSocketFrame.m(data, 0, data.Length) ? 1 : 2, data);
        }

        private void WriteFrame(int opcode, byte[] data)
        {
            if (state != 1) throw new ErrorInfo(1117, "Action impossible while not connected.");
            // Server frames are never masked, and control frames are never split. Data is split by
            // the owner's maximum frame size: 10000 bytes with a maximum of 4096 go as frames of
            // 4096, 4096 and 1808, with FIN set only on the last.
            var outgoing = new WebSocketFrame(13, opcode, false, data, 0, data.Length, opcode >= 8 ? -1 : Owner.GetMaxFrameSize());
            // Holding f across all frames keeps another thread's frames out of the middle of this
            // message.
            lock (f)
            {
                h(outgoing.J(), 1);
                for (int index = 0; index < outgoing.K(); index++) h(outgoing.l(index).J(), 1);
            }
        }

        // Closes with a close frame (code -1: 1000); wait: for the client's answer, up to the timeout.
        internal void i(int code, string reason, bool wait)
        {
            // Only an open connection sends a close frame; a connection still in the handshake is
            // ended, and one already closing or closed is left alone.
            if (state != 1)
            {
                if (state == 0) J(false, true);
                return;
            }
            closeCode = code < 0 ? 1000 : code;
            closeReason = string.IsNullOrEmpty(reason) ? WebSocketFrame.y(closeCode) : reason;
            // Setting state 2 before sending means a close from the client is taken as the answer
            // and not echoed, and WriteFrame refuses further data.
            state = 2;
            try
            {
                SendClose(closeCode, closeReason);
                if (wait && Owner.GetWaitForCloseResponse())
                {
                    // Waits U() seconds when that is positive, else 5, polling every 10 ms until
                    // the state leaves 2 or xO() turns false.
                    var until = DateTime.Now.AddSeconds(U() > 0 ? U() : 5);
                    while (xO() && state == 2 && DateTime.Now < until) System.Threading.Thread.Sleep(10);
                }
            }
            finally
            {
                J(false, true);
            }
        }

        // Sends a close frame with this code and reason.
        private void SendClose(int code, string reason)
        {
            // Writes directly rather than through WriteFrame, which refuses to send once the state
            // is 2.
            try
            {
                lock (f)
                {
                    h(WebSocketFrame.g(13, code, reason, false).J(), 1);
                }
            }
            catch (Exception)
            {
                // the client may already be gone
            }
        }

        // A copy of this connection object.
        public object Clone()
        {
            // MemberwiseClone makes a shallow copy, so the clone shares the head, buffer and
            // parser objects.
            return MemberwiseClone();
        }

        public override void Disconnect(int code, string description)
        {
            i(code, description, false);
        }

        public override void LogMessage(int code, string message)
        {
            Owner.OnError(F, code, message);
        }

        // The link closed: a connection that was open reports its close code.
        public override void OnClose(int code, string reason)
        {
            int was = state;
            state = 3;
            // A connection that never finished the handshake is only removed from the server's
            // table and raises no disconnected event.
            if (was == 0)
            {
                Owner.pj.Remove(F);
                return;
            }
            // Reports the code and reason recorded by a close frame, not this method's arguments.
            Owner.OnDisconnected(F, closeCode, closeReason);
        }
    }
}
