using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using App.Values;
using nsoftware.IPWorksWS;
using TestHarness;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    /// <summary>Installs the self-signed *.fiche-server.example certificate once (scripts/install-cert.sh).</summary>
    public sealed class CertificateFixture
    {
        public readonly string Folder = Repo.InstallCertificate();
    }

    public class WebSocketTests : IClassFixture<CertificateFixture>
    {
        private static Certificate ServerCertificate() => new Certificate(CertStoreTypes.cstUser, "MY", "<cert-store-password>", "*.fiche-server.example");

        private static Wsserver StartServer(EventLog log, bool ssl)
        {
            var server = new Wsserver { LocalPort = Repo.FreePort(), UseSSL = ssl, SSLCert = ssl ? ServerCertificate() : null };
            server.OnWebSocketOpenRequest += (s, e) => log.Add("OpenRequest " + e.ConnectionId + " " + server.Connections[e.ConnectionId].RemoteHost);
            server.OnConnected += (s, e) => log.Add("Connected " + e.ConnectionId);
            server.OnDataIn += (s, e) => log.Add("DataIn " + e.ConnectionId + " " + e.Text);
            server.OnDisconnected += (s, e) => log.Add("Disconnected " + e.ConnectionId);
            server.Listening = true;
            return server;
        }

        [Fact]
        public void WssServerAndClientExchangeTextAndClose()
        {
            var serverLog = new EventLog();
            var server = StartServer(serverLog, true);
            var clientLog = new ClientLog();
            var client = new WebSocketClient(clientLog, null);
            client.ConnectTo("wss://127.0.0.1:" + server.LocalPort + "/");
            Assert.True(client.IsConnected());
            Assert.Equal("OpenRequest 1 127.0.0.1", serverLog.WaitFor("OpenRequest"));
            Assert.Equal("Connected 1", serverLog.WaitFor("Connected"));
            Assert.Equal(1, server.Connections.Count);

            client.SendText("hello server");
            Assert.Equal("DataIn 1 hello server", serverLog.WaitFor("DataIn"));
            server.SendText("1", "hello client");
            Assert.Equal("DataIn 1 hello client", clientLog.WaitFor("DataIn"));
            client.SetFrameType(2);
            client.Send(new byte[] { 0x41, 0x42 }, 0, 2);
            Assert.Equal("DataIn 1 AB", serverLog.WaitFor("DataIn"));

            client.Disconnect();
            Assert.False(client.IsConnected());
            Assert.Equal("Disconnected 1", serverLog.WaitFor("Disconnected"));
            Assert.Equal("Disconnected 1000", clientLog.WaitFor("Disconnected"));
            Assert.Equal(0, server.Connections.Count);

            // Shutdown closes the clients still connected.
            var second = new ClientLog();
            new WebSocketClient(second, null).ConnectTo("wss://127.0.0.1:" + server.LocalPort + "/");
            serverLog.WaitFor("Connected 2");
            server.Shutdown();
            Assert.Equal("Disconnected 1001", second.WaitFor("Disconnected"));
            Assert.False(server.Listening);
        }

        [Fact]
        public void EventsRunOnTheInvokeThroughFormsThread()
        {
            Form form = null;
            var ready = new ManualResetEvent(false);
            var ui = new Thread(() =>
            {
                form = new Form();
                form.Load += (s, e) => ready.Set();
                Application.Run(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ready.WaitOne(20000));

            var log = new EventLog();
            var server = new Wsserver { LocalPort = Repo.FreePort(), InvokeThrough = form };
            server.OnDataIn += (s, e) => log.Add("DataIn " + (Thread.CurrentThread == ui) + " " + e.Text);
            server.Listening = true;
            var client = new WebSocketClient(new ClientLog(), null);
            client.ConnectTo("ws://127.0.0.1:" + server.LocalPort + "/");
            client.SendText("on the UI thread?");
            Assert.Equal("DataIn True on the UI thread?", log.WaitFor("DataIn"));
            server.Shutdown();
            form.Invoke(new Action(form.Close));
        }

        [Fact]
        public void WsserverWithoutTheCertificateCannotListenOnTls()
        {
            Assert.Throws<IPWorksWSException>(() => new Certificate(CertStoreTypes.cstUser, "MY", "", "nobody.example"));
            var server = new Wsserver { LocalPort = Repo.FreePort(), UseSSL = true };
            Assert.Throws<IPWorksWSException>(() => server.Listening = true);
        }

        /// <summary>Starts the client connecting (on its own thread) to a hand-made server and accepts it there.</summary>
        private static RawWebSocket ConnectToRawServer(WebSocketClient client, string path, out Thread connecting, out string request)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            connecting = new Thread(() => client.ConnectTo("ws://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + path));
            connecting.Start();
            try
            {
                return RawWebSocket.Accept(listener, out request);
            }
            finally
            {
                listener.Stop();
            }
        }

        private static void AnswerUpgrade(RawWebSocket server, string request)
        {
            var key = System.Text.RegularExpressions.Regex.Match(request, "Sec-WebSocket-Key: (.*)\r\n").Groups[1].Value;
            var accept = Convert.ToBase64String(System.Security.Cryptography.SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            server.Write(Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n"));
        }

        [Fact]
        public void ClientAnswersPingsAndTheServersClose()
        {
            var log = new ClientLog();
            var client = new WebSocketClient(log, null);
            using (var server = ConnectToRawServer(client, "/feed", out var connecting, out var request))
            {
                Assert.StartsWith("GET /feed HTTP/1.1", request);
                // The first frames come right behind the answer.
                AnswerUpgrade(server, request);
                server.Write(RawWebSocket.Frame(1, Encoding.UTF8.GetBytes("Hel"), fin: false, mask: false));
                server.Write(RawWebSocket.Frame(9, Encoding.UTF8.GetBytes("beat"), mask: false));
                server.Write(RawWebSocket.Frame(0, Encoding.UTF8.GetBytes("lo"), mask: false));
                connecting.Join();
                Assert.True(client.IsConnected());

                var pong = server.Read();
                Assert.Equal(10, pong.Opcode);
                Assert.True(pong.Masked);
                Assert.Equal("beat", Encoding.UTF8.GetString(pong.Payload));
                Assert.Equal("DataIn 1 Hel ...", log.WaitFor("DataIn"));
                Assert.Equal("DataIn 1 lo", log.WaitFor("DataIn"));

                client.SendText("masked");
                var text = server.Read();
                Assert.True(text.Masked);
                Assert.Equal("masked", Encoding.UTF8.GetString(text.Payload));

                server.Write(RawWebSocket.Frame(8, new byte[] { 0x03, 0xE9 }, mask: false));
                Assert.Equal(1000, server.ReadCloseCode());
                Assert.Equal("Disconnected 1001", log.WaitFor("Disconnected"));
                Assert.False(client.IsConnected());
            }
        }

        [Fact]
        public void RefusedUpgradeLeavesTheClientClosed()
        {
            var log = new ClientLog();
            var client = new WebSocketClient(log, null);
            using (var server = ConnectToRawServer(client, "/", out var connecting, out _))
            {
                server.Write(Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\n\r\n"));
                connecting.Join();
                Assert.False(client.IsConnected());
                Assert.Equal("Status Websocket connection broken. 403", log.WaitFor("Status"));
                Assert.Throws<ErrorInfo>(() => client.SendText("nobody hears this"));
                Assert.True(server.ClosedByPeer());
            }
        }

        private sealed class MemorySource : IMessageHandler
        {
            public MemorySource(byte[] data)
            {
                sm = new System.IO.MemoryStream(data);
            }
        }

        [Fact]
        public void AStreamSentWhileALongTextGoesOutFollowsIt()
        {
            var client = new WebSocketClient(new ClientLog(), null);
            using (var server = ConnectToRawServer(client, "/", out var connecting, out var request))
            {
                AnswerUpgrade(server, request);
                connecting.Join();
                long received = 0;
                new Thread(() =>
                {
                    var buffer = new byte[65536];
                    try
                    {
                        for (int n; (n = server.Stream.Read(buffer, 0, buffer.Length)) > 0;) Interlocked.Add(ref received, n);
                    }
                    catch (System.IO.IOException)
                    {
                        // closed at the end of the test
                    }
                }) { IsBackground = true }.Start();
                // The text goes out in 64 frames; the stream, holding the connection's lock, waits for
                // them. The two meet at a different frame each round.
                for (var round = 0; round < 10; round++)
                {
                    var before = Interlocked.Read(ref received);
                    var text = new Thread(() => client.SendText(new string('t', 64 * 0x20000))) { IsBackground = true };
                    text.Start();
                    while (Interlocked.Read(ref received) < before + 0x20000) Thread.Sleep(1);
                    var stream = new Thread(() => client.ReadFrom(new MemorySource(new byte[3 * 0x20000]), true)) { IsBackground = true };
                    stream.Start();
                    Assert.True(text.Join(30000) && stream.Join(30000));
                }
            }
        }
    }
}
