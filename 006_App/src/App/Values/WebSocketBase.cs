using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace App.Values
{
    /// <summary>
    /// The client side of a WebSocket link: dials the URL's host and port, sends the HTTP upgrade
    /// request and reads the answer's status line and headers.
    /// </summary>
    internal abstract class WebSocketBase : ConnectionBase
    {
        // The protocol's name, its plain URL scheme and its TLS URL scheme.
        protected string na = "", Pt = "", Pn = "";
        // Where the answer's head stands: 0 not asked, 1 asked, 3 read.
        protected int kw;
        // The headers of the answer.
        protected readonly List<HttpHeader> nn = new List<HttpHeader>();

        private readonly MemoryStream head = new MemoryStream();
        private byte[] headBytes = new byte[0];
        private readonly MemoryStream transferred = new MemoryStream();
        private string statusLine = "";
        private string url = "";
        private string path = "/";
        private string host = "";
        private int port;
        private int httpMinor = 1;
        private bool persistent = true;

        protected WebSocketBase(object component, object context) : base(null, context)
        {
        }

        // The HTTP minor version of the request (1: HTTP/1.1).
        protected void AN(int minor) { httpMinor = minor; }

        // Whether the link stays open after the answer (needed for the upgrade).
        protected void B(bool keepOpen) { persistent = keepOpen; }

        // Takes a ws:// or wss:// URL apart.
        protected void Ay(string address)
        {
            var uri = new Uri(address);
            bool secure = string.Equals(uri.Scheme, Pn, StringComparison.OrdinalIgnoreCase);
            if (!secure && !string.Equals(uri.Scheme, Pt, StringComparison.OrdinalIgnoreCase))
            {
                throw new ErrorInfo(4005, "The URL's scheme is not " + Pt.ToLower() + " or " + Pn.ToLower() + ".");
            }
            url = address;
            host = uri.Host;
            port = uri.IsDefaultPort || uri.Port < 0 ? (secure ? 443 : 80) : uri.Port;
            path = uri.PathAndQuery;
            K(secure);
            Ir(host);
            IC(port);
        }

        // The URL.
        protected string J() { return url; }

        // Dials, sends the request (method 1: GET) and waits for the answer's head.
        protected void AU(int method)
        {
            kw = 0;
            nn.Clear();
            head.SetLength(0);
            statusLine = "";
            J(true, true);
            var request = new HttpWriter();
            request.Lr((method == 1 ? "GET " : "HEAD ") + path + " HTTP/1." + httpMinor).Lr("\r\n");
            request.Lr("Host: " + host + ((port == 80 || port == 443) ? "" : ":" + port)).Lr("\r\n");
            WriteHandshakeHeaders(request);
            request.Lr("\r\n");
            kw = 1;
            h(Encoding.ASCII.GetBytes(request.ToString()), 1);
            var until = DateTime.Now.AddSeconds(U() > 0 ? U() : int.MaxValue / 1000);
            while (kw != 3 && xO())
            {
                if (DateTime.Now > until)
                {
                    J(false, false);
                    throw new ErrorInfo(301, "Timeout waiting for the server's answer.");
                }
                rY();
            }
            if (kw != 3) throw new ErrorInfo(4004, "The server closed the connection before answering.");
            if (!persistent || HttpStatus.x(H(statusLine)) != 101) J(false, false);
        }

        // The answer's status line.
        protected string Nb() { return statusLine; }

        // The code of a status line, as text.
        protected static string H(string status)
        {
            var parts = status.Split(' ');
            return parts.Length > 1 ? parts[1] : "";
        }

        // The description of a status line.
        protected static string AB(string status)
        {
            var parts = status.Split(new[] { ' ' }, 3);
            return parts.Length > 2 ? parts[2] : "";
        }

        // The raw head of the answer.
        protected byte[] xj() { return headBytes; }

        // Keeps (append: adds to) the data transferred so far.
        protected void x(bool append, byte[] data)
        {
            if (!append) transferred.SetLength(0);
            transferred.Write(data, 0, data.Length);
        }

        // The data transferred so far.
        protected byte[] NW() { return transferred.ToArray(); }

        // Reports an error to the owner.
        protected void l(Exception error)
        {
            OnError(error is ErrorInfo info ? info.Code : 1, error.Message);
        }

        // Lets the read loop run while the caller waits.
        protected void rY() { Thread.Sleep(10); }

        // Reads the answer's head; once it is whole, what follows it goes to the subclass.
        public override void ReceiveData(byte[] data, bool last)
        {
            if (kw == 3)
            {
                x(true, data);
                return;
            }
            head.Write(data, 0, data.Length);
            var bytes = head.ToArray();
            int end = HeaderUtil.EndOfHead(bytes);
            if (end < 0) return;
            headBytes = new byte[end];
            Array.Copy(bytes, headBytes, end);
            statusLine = HeaderUtil.Parse(Encoding.ASCII.GetString(headBytes), nn);
            foreach (var header in nn)
            {
                OnHeader(header.Name, header.S());
                if (string.Equals(header.Name, "Set-Cookie", StringComparison.OrdinalIgnoreCase)) ReportCookie(header.S());
            }
            int code = HttpStatus.x(H(statusLine));
            var location = HeaderUtil.P(nn, "Location");
            if (code >= 300 && code < 400 && location != null) OnRedirect(location.S(), new bool[1]);
            // Frames after the head wait until the handshake has been checked (Is(true)).
            Is(false);
            kw = 3;
            var rest = new byte[bytes.Length - end - 4];
            Array.Copy(bytes, end + 4, rest, 0, rest.Length);
            if (rest.Length > 0 || last) ReceiveData(rest, last);
        }

        private void ReportCookie(string cookie)
        {
            string name = "", value = "", expires = "", domain = "", cookiePath = "";
            bool secure = false;
            foreach (var part in cookie.Split(';'))
            {
                var pair = part.Split(new[] { '=' }, 2);
                var key = pair[0].Trim();
                var val = pair.Length > 1 ? pair[1].Trim() : "";
                if (name.Length == 0 && value.Length == 0 && key.Length > 0 && pair.Length > 1) { name = key; value = val; }
                else if (key.Equals("expires", StringComparison.OrdinalIgnoreCase)) expires = val;
                else if (key.Equals("domain", StringComparison.OrdinalIgnoreCase)) domain = val;
                else if (key.Equals("path", StringComparison.OrdinalIgnoreCase)) cookiePath = val;
                else if (key.Equals("secure", StringComparison.OrdinalIgnoreCase)) secure = true;
            }
            OnSetCookie(name, value, expires, domain, cookiePath, secure);
        }

        // Data that arrives to go out as frames is sent.
        public override void SendFrame(byte[] data, bool last)
        {
            Send(data, 0, data.Length);
        }

        public override void OnClose(int code, string reason)
        {
            OnClosed(code, reason);
        }

        // A setting of the client; unknown names are an error.
        protected internal virtual string GetSetting(HttpMessage setting)
        {
            throw new ErrorInfo(201, "Unknown setting.");
        }

        // Prepares a new client.
        protected internal abstract void Initialize();

        // Adds the protocol's own request headers.
        protected internal abstract void WriteHandshakeHeaders(HttpWriter writer);

        // Sends data as a message.
        public abstract void Send(byte[] data, int offset, int length);

        // Sends what a handler reads as one message.
        public abstract void ReadFrom(IMessageHandler source, bool close);

        public abstract void OnConnectionStatus(string connectionEvent, int code, string description, string extra);

        public abstract void OnClosed(int code, string description);

        public abstract void OnError(int code, string description);

        public abstract void OnHeader(string field, string value);

        public abstract void OnReadyToSend();

        public abstract void OnRedirect(string location, bool[] accept);

        public abstract void OnSetCookie(string name, string value, string expires, string domain, string path, bool secure);
    }
}
