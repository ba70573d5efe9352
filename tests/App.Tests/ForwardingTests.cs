using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using App.Values;
using TestHarness;
using Xunit;

namespace App.Tests
{
    public class ForwardingTests
    {
        private readonly int port = Repo.FreePort();

        private ForwardingServer Start(ForwardingLog log, int forwardPort)
        {
            var server = new ForwardingServer(log, null);
            server.SetForwardHost("127.0.0.1");
            server.SetForwardPort(forwardPort);
            server.QX(port);
            server.Listen();
            return server;
        }

        [Fact]
        public void ClientDataIsRelayedToTheHostAndBack()
        {
            var host = new TcpListener(IPAddress.Loopback, 0);
            host.Start();
            // The host answers each chunk in upper case.
            Task.Run(() =>
            {
                using (var peer = host.AcceptTcpClient())
                {
                    var stream = peer.GetStream();
                    var buffer = new byte[1024];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        var answer = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(buffer, 0, read).ToUpper());
                        stream.Write(answer, 0, answer.Length);
                    }
                }
            });
            var log = new ForwardingLog();
            var server = Start(log, ((IPEndPoint)host.LocalEndpoint).Port);
            var clientLog = new ClientLog();
            var client = new WebSocketClient(clientLog, null);
            client.ConnectTo("ws://127.0.0.1:" + port + "/relay");
            log.WaitFor("Connected");
            client.SendText("ping the host");
            Assert.Equal("DataIn 0 ping the host", log.WaitFor("DataIn 0"));
            Assert.Equal("DataIn 1 PING THE HOST", log.WaitFor("DataIn 1"));
            Assert.Equal("DataIn 1 PING THE HOST", clientLog.WaitFor("DataIn"));
            client.Disconnect();
            log.WaitFor("Disconnected");
            server.Shutdown();
            host.Stop();
        }

        [Fact]
        public void HostDownGives4201AndCloses1011()
        {
            var log = new ForwardingLog();
            var server = Start(log, Repo.FreePort());
            var clientLog = new ClientLog();
            new WebSocketClient(clientLog, null).ConnectTo("ws://127.0.0.1:" + port + "/");
            Assert.Equal("Error 4201", log.WaitFor("Error"));
            Assert.Equal("Disconnected 1011", clientLog.WaitFor("Disconnected"));
            server.Shutdown();
        }
    }
}
