using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace App.Values
{
    /// <summary>
    /// A TCP server: listens on its port, accepts clients, keeps their connections by id and
    /// creates each through CreateConnection.
    /// </summary>
    internal abstract class ServerBase
    {
        // The connections by id (synchronized).
        protected internal readonly Hashtable pj = Hashtable.Synchronized(new Hashtable());
        // The ids of the connections whose WebSocket is open, in order.
        protected internal readonly ConnectionIdList pk = new ConnectionIdList();
        // The certificate with private key for TLS; null for plain connections.
        protected internal X509Certificate2 ph;

        private TcpListener listener;
        private int localPort;
        private int timeout;
        private int listenState = 3;
        private int lastId;

        protected ServerBase(object component, object context)
        {
        }

        // The timeout in seconds of the connections.
        protected void i(int seconds) { timeout = seconds; }

        // The timeout in seconds.
        internal int xS() { return timeout; }

        // The close code for connections the server ends (1001: going away).
        internal int H() { return 1001; }

        // Sets the listening state: 1 listening, 3 closed.
        protected void o(int value) { listenState = value; }

        // The listening state.
        protected int xx() { return listenState; }

        // The port to listen on (0: any free port).
        internal void QX(int port) { localPort = port; }

        // Starts listening on every address and accepting clients.
        internal void Listen()
        {
            if (listenState == 1) return;
            listener = new TcpListener(IPAddress.Any, localPort);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                throw new ErrorInfo(e, 100 + e.ErrorCode % 100, "Cannot listen on port " + localPort + ": " + e.Message);
            }
            o(1);
            new Thread(AcceptLoop) { IsBackground = true, Name = "listener " + localPort }.Start();
        }

        private void AcceptLoop()
        {
            var current = listener;
            while (listenState == 1)
            {
                Socket socket;
                try
                {
                    socket = current.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                var remote = (IPEndPoint)socket.RemoteEndPoint;
                var accept = new[] { true };
                OnConnectionRequest(remote.Address.ToString(), remote.Port, accept);
                if (!accept[0])
                {
                    socket.Close();
                    continue;
                }
                var id = Interlocked.Increment(ref lastId).ToString();
                var connection = CreateConnection(socket, id);
                connection.Ie(timeout);
                pj[id] = connection;
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        FlushConnection(state);
                    }
                    catch (Exception e)
                    {
                        OnError(id, 4001, "Connection setup failed: " + e.Message);
                        pj.Remove(id);
                        ((ConnectionBase)state).J(false, false);
                    }
                }, connection);
            }
        }

        // Stops listening; open connections stay.
        internal void StopListening()
        {
            o(3);
            listener?.Stop();
        }

        // Stops listening and closes every connection.
        internal void Shutdown()
        {
            StopListening();
            ConnectionBase[] all;
            lock (pj.SyncRoot)
            {
                all = new ConnectionBase[pj.Count];
                pj.Values.CopyTo(all, 0);
            }
            foreach (var connection in all) connection.Disconnect(H());
        }

        // The connection with this id.
        protected ConnectionBase q(object connectionId)
        {
            var connection = (ConnectionBase)pj[connectionId.ToString()];
            if (connection == null) throw new ErrorInfo(1101, "Invalid ConnectionId: " + connectionId + ".");
            return connection;
        }

        // Makes the connection for an accepted socket.
        protected internal abstract ConnectionBase CreateConnection(Socket socket, string connectionId);

        // Starts an accepted connection's work.
        protected internal abstract void FlushConnection(object state);

        // A setting of the server; unknown names are an error.
        protected internal virtual string ApplyConfig(HttpMessage setting)
        {
            throw new ErrorInfo(201, "Unknown setting.");
        }

        protected internal abstract void OnConnectionRequest(string address, int port, bool[] accept);

        public abstract void OnReadyToSend(string connectionId);

        protected internal abstract void OnError(string connectionId, int code, string description);
    }

    /// <summary>
    /// The ids of open connections, in the order they opened.
    /// </summary>
    internal sealed class ConnectionIdList : List<string>
    {
        // Removes an id.
        internal void x(string connectionId)
        {
            lock (this) Remove(connectionId);
        }
    }
}
