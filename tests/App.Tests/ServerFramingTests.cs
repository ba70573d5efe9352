using System.Text;
using nsoftware.IPWorksWS;
using TestHarness;
using Xunit;

namespace App.Tests
{
    /// <summary>The framing and close rules the server holds a client to.</summary>
    public class ServerFramingTests
    {
        private readonly EventLog log = new EventLog();
        private readonly Wsserver server;

        public ServerFramingTests()
        {
            server = new Wsserver { LocalPort = Repo.FreePort() };
            server.OnDataIn += (s, e) => log.Add("DataIn " + e.Text);
            server.OnDisconnected += (s, e) => log.Add("Disconnected " + e.ConnectionId);
            server.Listening = true;
        }

        [Fact]
        public void FragmentsArriveInOrderAndPingsAreAnswered()
        {
            using (var client = RawWebSocket.Connect(server.LocalPort))
            {
                client.Send(1, "Hel", fin: false);
                client.Send(9, "are you there");
                client.Send(0, "lo");
                var pong = client.Read();
                Assert.Equal(10, pong.Opcode);
                Assert.False(pong.Masked);
                Assert.Equal("are you there", Encoding.UTF8.GetString(pong.Payload));
                Assert.Equal("DataIn Hel", log.WaitFor("DataIn"));
                Assert.Equal("DataIn lo", log.WaitFor("DataIn"));
            }
            server.Shutdown();
        }

        [Fact]
        public void CloseIsAnsweredWithTheClientsCode()
        {
            using (var client = RawWebSocket.Connect(server.LocalPort))
            {
                client.SendClose(0x0F, 0xA0, (byte)'b', (byte)'y', (byte)'e');
                Assert.Equal(4000, client.ReadCloseCode());
                Assert.True(client.ClosedByPeer());
                log.WaitFor("Disconnected");
            }
            server.Shutdown();
        }

        [Theory]
        [InlineData(new byte[] { 0x81, 0x02, 0x68, 0x69 })] // unmasked text frame
        [InlineData(new byte[] { 0x88, 0x82, 0, 0, 0, 0, 0x03, 0xED })] // reserved close code 1005
        [InlineData(new byte[] { 0x88, 0x81, 0, 0, 0, 0, 0x03 })] // one-byte close payload
        [InlineData(new byte[] { 0x89, 0x80 | 126, 0, 126, 0, 0, 0, 0 })] // ping over 125 bytes
        public void ProtocolErrorsCloseWith1002(byte[] frame)
        {
            using (var client = RawWebSocket.Connect(server.LocalPort))
            {
                client.Write(frame);
                if (frame[1] == (0x80 | 126)) client.Write(new byte[126]);
                Assert.Equal(1002, client.ReadCloseCode());
                log.WaitFor("Disconnected");
            }
            server.Shutdown();
        }
    }
}
