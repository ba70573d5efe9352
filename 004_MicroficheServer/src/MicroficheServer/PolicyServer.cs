/*
 * Serves a fixed policy text over TCP. The constructor encodes the PolicyReturnValue resource as
 * UTF-8, listens on port 943 on every IPv4 interface and starts an asynchronous accept loop. Each
 * accepted socket is given, together with the policy bytes, to PolicyConnection, and then a new
 * accept is posted.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace MicroficheServer
{
    internal class PolicyServer : IDisposable
    {
        private readonly Socket _listener;
        private readonly byte[] _policy;
        private bool _disposed;


        public PolicyServer()
        {
            // Any failure while encoding, binding or listening is shown in a message box and
            // leaves no accept pending; a port that is already in use ends up here.
            try
            {
                var enc = new System.Text.UTF8Encoding();
                _policy = enc.GetBytes(Properties.Resources.PolicyReturnValue);
                _listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                _listener.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 0);
                _listener.Bind(new IPEndPoint(IPAddress.Any, 943));
                _listener.Listen(10);
                _listener.BeginAccept(OnConnection, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,"Unable to create socket on 942");
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                _listener.Dispose();
            }
            _disposed = true;
        }

        #endregion

        /// <summary>
        /// Runs on a thread-pool thread. When EndAccept fails or the listener has been disposed, it
        /// returns without posting another accept, and the loop stops.
        /// </summary>
        public void OnConnection(IAsyncResult res)
        {
            Socket client;
            try
            {
                client = _listener.EndAccept(res);
            }
            catch (SocketException)
            {
                return;
            }
            catch (ObjectDisposedException)
            {
                // closed while the accept was pending
                return;
            }

            var pc = new PolicyConnection(client, _policy);
            // The accept is posted again only after a successful accept, so at most one accept is
            // pending at a time.
            _listener.BeginAccept(OnConnection, null);
        }

        public void Close()
        {
            _listener.Close();
            try
            {
                _listener.Shutdown(SocketShutdown.Both);
            }
            catch
            {
                //ignored
            }
        }
    }
}
