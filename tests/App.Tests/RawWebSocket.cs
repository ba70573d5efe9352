using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace App.Tests
{
    /// <summary>A hand-made WebSocket peer, for the framing rules: writes and reads frames byte by byte.</summary>
    public sealed class RawWebSocket : IDisposable
    {
        private readonly TcpClient client;
        public readonly Stream Stream;

        private RawWebSocket(TcpClient client)
        {
            this.client = client;
            Stream = client.GetStream();
            client.ReceiveTimeout = 10000;
        }

        public static RawWebSocket Connect(int port)
        {
            var ws = new RawWebSocket(new TcpClient("127.0.0.1", port));
            var request = "GET /chat HTTP/1.1\r\nHost: 127.0.0.1\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
                          "Sec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n";
            ws.Write(Encoding.ASCII.GetBytes(request));
            var head = ws.ReadHead();
            if (!head.StartsWith("HTTP/1.1 101") || !head.Contains("s3pPLMBiTxaQ9kYGzzhZRbK+xOo=")) throw new Exception(head);
            return ws;
        }

        /// <summary>Accepts one client on a listener and reads its upgrade request.</summary>
        public static RawWebSocket Accept(TcpListener listener, out string request)
        {
            var ws = new RawWebSocket(listener.AcceptTcpClient());
            request = ws.ReadHead();
            return ws;
        }

        public string ReadHead()
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = Stream.ReadByte();
                if (b < 0) throw new EndOfStreamException(head.ToString());
                head.Append((char)b);
            }
            return head.ToString();
        }

        public void Write(byte[] data) => Stream.Write(data, 0, data.Length);

        public static byte[] Frame(int opcode, byte[] payload, bool fin = true, bool mask = true)
        {
            var ms = new MemoryStream();
            ms.WriteByte((byte)((fin ? 0x80 : 0) | opcode));
            ms.WriteByte((byte)((mask ? 0x80 : 0) | payload.Length));
            var key = new byte[] { 1, 2, 3, 4 };
            if (mask) ms.Write(key, 0, 4);
            for (int i = 0; i < payload.Length; i++) ms.WriteByte((byte)(mask ? payload[i] ^ key[i % 4] : payload[i]));
            return ms.ToArray();
        }

        public void Send(int opcode, string text, bool fin = true, bool mask = true) => Write(Frame(opcode, Encoding.UTF8.GetBytes(text), fin, mask));

        public void SendClose(params byte[] payload) => Write(Frame(8, payload));

        /// <summary>Reads one frame: its opcode, whether it was masked, and the unmasked payload.</summary>
        public (int Opcode, bool Masked, byte[] Payload) Read()
        {
            int first = ReadByte(), second = ReadByte();
            long length = second & 0x7F;
            if (length == 126) length = (ReadByte() << 8) | ReadByte();
            else if (length == 127) { length = 0; for (int i = 0; i < 8; i++) length = (length << 8) | (uint)ReadByte(); }
            bool masked = (second & 0x80) != 0;
            var key = new byte[4];
            if (masked) for (int i = 0; i < 4; i++) key[i] = (byte)ReadByte();
            var payload = new byte[length];
            for (int i = 0; i < length; i++) payload[i] = (byte)(ReadByte() ^ (masked ? key[i % 4] : 0));
            return (first & 0x0F, masked, payload);
        }

        /// <summary>The close code of the next frame, which must be a close frame.</summary>
        public int ReadCloseCode()
        {
            var frame = Read();
            if (frame.Opcode != 8) throw new Exception("expected a close frame, got opcode " + frame.Opcode);
            return (frame.Payload[0] << 8) | frame.Payload[1];
        }

        private int ReadByte()
        {
            int b = Stream.ReadByte();
            if (b < 0) throw new EndOfStreamException();
            return b;
        }

        /// <summary>Whether the peer has closed the TCP link.</summary>
        public bool ClosedByPeer()
        {
            try { return Stream.ReadByte() < 0; } catch (IOException) { return true; }
        }

        public void Dispose() => client.Close();
    }
}
