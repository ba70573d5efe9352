using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace App.Values
{
    /// <summary>
    /// One TCP connection, in TLS when asked: a read loop hands what arrives to ReceiveData, and
    /// writes are locked so that two senders never interleave.
    /// </summary>
    internal abstract class ConnectionBase
    {
        // Lock for work on this connection; a bridge shares its owner's.
        protected internal readonly object f;
        // The server that owns the connection; null for a client or a bridge.
        protected internal readonly object afx;

        private readonly object writeLock = new object();
        private Socket socket;
        private Stream stream;
        private string remoteHost = "";
        private int remotePort;
        private int timeout = 60;
        private bool ssl;
        private X509Certificate2 certificate;
        private volatile bool connected;
        private volatile bool accepting = true;
        private DateTime lastActivity = DateTime.Now;

        protected ConnectionBase(object server, object state)
        {
            afx = server;
            f = state ?? new object();
        }

        protected ConnectionBase(object server, object state, Socket accepted) : this(server, state)
        {
            socket = accepted;
            stream = new NetworkStream(accepted, true);
            connected = true;
        }

        // The address of the peer.
        internal string RemoteHost => socket?.RemoteEndPoint is System.Net.IPEndPoint ep ? ep.Address.ToString() : remoteHost;

        // Whether the link is up.
        internal bool xO() { return connected; }

        // The host to dial.
        internal void Ir(string host) { remoteHost = host; }

        // The port to dial.
        internal void IC(int port) { remotePort = port; }

        // The timeout in seconds for dialing and waiting (0: none).
        internal void Ie(int seconds) { timeout = seconds; }

        // The timeout in seconds.
        internal int U() { return timeout; }

        // Whether a dialed link uses TLS.
        internal void K(bool useSsl) { ssl = useSsl; }

        // The line delimiter; only none is asked for, so data is handed on as it arrives.
        internal void Iy(byte[] delimiter) { }

        // The certificate with private key this side shows in TLS as a server.
        internal void Ig(X509Certificate2 serverCertificate) { certificate = serverCertificate; }

        // Whether received data is handed on (false holds it until true again or the timeout).
        internal void Is(bool accept) { accepting = accept; }

        // The lock for work on this connection.
        internal object l() { return f; }

        // For an accepted link with a certificate: the TLS handshake as the server.
        internal void d()
        {
            if (certificate == null) return;
            var tls = new SslStream(stream, false);
            tls.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
            stream = tls;
        }

        // open: dial (or, for an accepted link, use it) and start the read loop; else close,
        // raising OnClose when the second flag is set.
        internal void J(bool open, bool dial)
        {
            if (!open)
            {
                Close(dial);
                return;
            }
            if (dial)
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                var pending = socket.BeginConnect(remoteHost, remotePort, null, null);
                if (!pending.AsyncWaitHandle.WaitOne(timeout > 0 ? timeout * 1000 : -1))
                {
                    socket.Close();
                    throw new ErrorInfo(301, "Timeout connecting to " + remoteHost + ":" + remotePort + ".");
                }
                socket.EndConnect(pending);
                stream = new NetworkStream(socket, true);
                if (ssl)
                {
                    var tls = new SslStream(stream, false, TrustedServer);
                    tls.AuthenticateAsClient(remoteHost);
                    stream = tls;
                }
                connected = true;
            }
            lastActivity = DateTime.Now;
            new Thread(ReadLoop) { IsBackground = true, Name = "connection " + remoteHost }.Start();
        }

        // A server certificate is trusted when it validates, or when it is in the current user's store.
        private static bool TrustedServer(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None) return true;
            foreach (var name in new[] { StoreName.My, StoreName.Root })
            {
                var store = new X509Store(name, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                try
                {
                    if (store.Certificates.Find(X509FindType.FindByThumbprint, new X509Certificate2(cert).Thumbprint, false).Count > 0) return true;
                }
                finally
                {
                    store.Close();
                }
            }
            return false;
        }

        private void ReadLoop()
        {
            var data = new byte[16384];
            try
            {
                while (true)
                {
                    int read = stream.Read(data, 0, data.Length);
                    lastActivity = DateTime.Now;
                    // Held data, and the end of the input after it, waits for Is(true), but no
                    // longer than the timeout.
                    while (!accepting && connected && (timeout <= 0 || (DateTime.Now - lastActivity).TotalSeconds < timeout))
                    {
                        Thread.Sleep(5);
                    }
                    if (read <= 0) break;
                    var chunk = new byte[read];
                    Array.Copy(data, chunk, read);
                    ReceiveData(chunk, false);
                }
                ReceiveData(ProtocolBase.P, true);
            }
            catch (Exception error)
            {
                if (connected) LogMessage(4004, "Receive failed: " + error.Message);
            }
            Close(true);
        }

        private void Close(bool notify)
        {
            lock (writeLock)
            {
                if (!connected) return;
                connected = false;
                try
                {
                    socket?.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                    // already reset by the peer
                }
                stream?.Dispose();
                socket?.Close();
            }
            if (notify) OnClose(1006, "Connection closed.");
        }

        // Writes bytes to the link; flags bit 1 flushes at once.
        internal void h(byte[] data, int flags)
        {
            lock (writeLock)
            {
                if (!connected) throw new ErrorInfo(1117, "Action impossible while not connected.");
                stream.Write(data, 0, data.Length);
                if ((flags & 1) != 0) stream.Flush();
            }
        }

        // Gives up a link that has been quiet for longer than the timeout.
        internal void x()
        {
            if (timeout > 0 && connected && (DateTime.Now - lastActivity).TotalSeconds > timeout) Close(true);
        }

        // Closes with a close code.
        public virtual void Disconnect(int code)
        {
            Disconnect(code, WebSocketFrame.y(code));
        }

        // Closes with a close code and reason; a plain link just closes.
        public virtual void Disconnect(int code, string description)
        {
            if (xO()) J(false, true);
        }

        // Data as it arrives (last: the peer has finished); the base sends it on as frames.
        public virtual void ReceiveData(byte[] data, bool last)
        {
            if (data.Length > 0) SendFrame(data, last);
        }

        // Sends data on as WebSocket frames.
        public abstract void SendFrame(byte[] data, bool last);

        // The link has closed.
        public abstract void OnClose(int code, string reason);

        // A note about the connection, such as a failed read.
        public virtual void LogMessage(int code, string message)
        {
            System.Diagnostics.Trace.WriteLine(code + ": " + message);
        }
    }
}
