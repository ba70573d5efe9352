// STAND-IN: nsoftware.IPWorks.Ipdaemon, the third-party TCP server component that SnapOnListener
// uses, which cannot be had here. It has only the members the project calls and does the real
// work: a TCP listener that accepts clients, raises their events and sends them data. The
// RuntimeLicense is kept as given; this stand-in makes no key and checks none.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace nsoftware.IPWorks
{
    public class IpdaemonConnectedEventArgs : EventArgs
    {
        public string ConnectionId { get; internal set; }
        public string Description { get; internal set; }
    }

    public class IpdaemonDataInEventArgs : EventArgs
    {
        public string ConnectionId { get; internal set; }
        public string Text { get; internal set; }
    }

    public class IpdaemonDisconnectedEventArgs : EventArgs
    {
        public string Description { get; internal set; }
    }

    public class IpdaemonErrorEventArgs : EventArgs
    {
        public string Description { get; internal set; }
    }

    /// <summary>One accepted client.</summary>
    public class IpdaemonConnection
    {
        internal Socket Socket;
        internal readonly ManualResetEvent DataAccepted = new ManualResetEvent(false);

        /// <summary>Data events for this connection are raised only while this is true.</summary>
        public bool AcceptData
        {
            set
            {
                if (value) DataAccepted.Set(); else DataAccepted.Reset();
            }
        }
    }

    /// <summary>A TCP server on LocalHost:LocalPort.</summary>
    public class Ipdaemon : Component
    {
        private readonly Dictionary<string, IpdaemonConnection> connections = new Dictionary<string, IpdaemonConnection>();
        private TcpListener listener;
        private int lastId;

        public string RuntimeLicense { get; set; }
        public string LocalHost { get; set; } = "0.0.0.0";
        public int LocalPort { get; set; }
        public bool KeepAlive { get; set; }

        public event EventHandler<IpdaemonConnectedEventArgs> OnConnected;
        public event EventHandler<IpdaemonDataInEventArgs> OnDataIn;
        public event EventHandler<IpdaemonDisconnectedEventArgs> OnDisconnected;
        public event EventHandler<IpdaemonErrorEventArgs> OnError;

        public Dictionary<string, IpdaemonConnection> Connections => connections;

        /// <summary>true binds and accepts clients; false stops accepting.</summary>
        public bool Listening
        {
            set
            {
                if (value && listener == null)
                {
                    listener = new TcpListener(IPAddress.Parse(LocalHost), LocalPort);
                    listener.Start();
                    new Thread(AcceptLoop) { IsBackground = true }.Start(listener);
                }
                else if (!value && listener != null)
                {
                    listener.Stop();
                    listener = null;
                }
            }
        }

        /// <summary>Sends bytes to one client.</summary>
        public void Send(string connectionId, byte[] data)
        {
            IpdaemonConnection connection;
            lock (connections)
            {
                if (!connections.TryGetValue(connectionId, out connection)) throw new InvalidOperationException("Invalid connection id " + connectionId + ".");
            }
            connection.Socket.Send(data);
        }

        private void AcceptLoop(object state)
        {
            var current = (TcpListener)state;
            while (true)
            {
                Socket socket;
                try
                {
                    socket = current.AcceptSocket();
                }
                catch (SocketException)
                {
                    return;
                }
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, KeepAlive);
                var id = Interlocked.Increment(ref lastId).ToString();
                var connection = new IpdaemonConnection { Socket = socket };
                lock (connections) connections[id] = connection;
                new Thread(() => Serve(id, connection)) { IsBackground = true }.Start();
            }
        }

        private void Serve(string id, IpdaemonConnection connection)
        {
            OnConnected?.Invoke(this, new IpdaemonConnectedEventArgs { ConnectionId = id, Description = "OK" });
            var buffer = new byte[8192];
            string reason = "Connection closed by the client.";
            try
            {
                while (true)
                {
                    connection.DataAccepted.WaitOne();
                    int read = connection.Socket.Receive(buffer);
                    if (read <= 0) break;
                    OnDataIn?.Invoke(this, new IpdaemonDataInEventArgs { ConnectionId = id, Text = Encoding.UTF8.GetString(buffer, 0, read) });
                }
            }
            catch (Exception e)
            {
                reason = e.Message;
                OnError?.Invoke(this, new IpdaemonErrorEventArgs { Description = e.Message });
            }
            lock (connections) connections.Remove(id);
            connection.Socket.Close();
            OnDisconnected?.Invoke(this, new IpdaemonDisconnectedEventArgs { Description = reason });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Listening = false;
                lock (connections)
                {
                    foreach (var connection in connections.Values) connection.Socket.Close();
                }
            }
            base.Dispose(disposing);
        }
    }
}
