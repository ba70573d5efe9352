using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace App.Values
{
    /// <summary>
    /// A WebSocket frame (RFC 6455): built to be sent, split by a maximum frame size, or used as
    /// the parser of incoming frames that gathers fragments into messages.
    /// </summary>
    internal sealed class WebSocketFrame
    {
        // Outgoing: this frame's opcode, flags and payload, and the continuation frames after it.
        private int opcode;
        private bool mask;
        private bool fin = true;
        private byte[] payload;
        private readonly List<WebSocketFrame> parts = new List<WebSocketFrame>();

        // Incoming: the message being gathered and the last control frame.
        private int messageOpcode = -1;
        private readonly MemoryStream message = new MemoryStream();
        private int controlOpcode = -1;
        private byte[] controlPayload;
        private bool complete;
        private bool fragment;

        // Whether the last parsed frame was masked (clients must mask, servers must not).
        internal bool Masked;

        public WebSocketFrame()
        {
        }

        public WebSocketFrame(int version, int opcode, bool mask, byte[] data, int offset, int length, int maxFrameSize)
        {
            this.opcode = opcode;
            this.mask = mask;
            int first = maxFrameSize > 0 && length > maxFrameSize ? maxFrameSize : length;
            payload = new byte[first];
            Array.Copy(data, offset, payload, 0, first);
            // Data over the maximum frame size goes into continuation frames (opcode 0).
            for (int at = offset + first; at < offset + length; at += maxFrameSize)
            {
                parts.Add(new WebSocketFrame(version, 0, mask, data, at, Math.Min(maxFrameSize, offset + length - at), -1));
            }
            t(true);
        }

        // Sets the FIN bit of the last frame, so the message ends (true) or continues (false).
        internal void t(bool last)
        {
            fin = parts.Count == 0 ? last : false;
            if (parts.Count > 0) parts[parts.Count - 1].fin = last;
        }

        // The wire bytes of this frame; a masked frame gets a fresh masking key.
        internal byte[] J()
        {
            var output = new MemoryStream();
            output.WriteByte((byte)((fin ? 0x80 : 0) | (opcode & 0x0F)));
            int maskBit = mask ? 0x80 : 0;
            if (payload.Length < 126)
            {
                output.WriteByte((byte)(maskBit | payload.Length));
            }
            else if (payload.Length <= 0xFFFF)
            {
                output.WriteByte((byte)(maskBit | 126));
                output.WriteByte((byte)(payload.Length >> 8));
                output.WriteByte((byte)payload.Length);
            }
            else
            {
                output.WriteByte((byte)(maskBit | 127));
                for (int shift = 56; shift >= 0; shift -= 8) output.WriteByte((byte)((long)payload.Length >> shift));
            }
            var body = (byte[])payload.Clone();
            if (mask)
            {
                var key = RandomSource.O(4);
                output.Write(key, 0, 4);
                for (int i = 0; i < body.Length; i++) body[i] ^= key[i % 4];
            }
            output.Write(body, 0, body.Length);
            return output.ToArray();
        }

        // The number of continuation frames after this one.
        internal int K() { return parts.Count; }

        // Continuation frame number index.
        internal WebSocketFrame l(int index) { return parts[index]; }

        // A close frame: the two-byte code, then the reason as UTF-8.
        internal static WebSocketFrame g(int version, int code, string reason, bool mask)
        {
            var text = ByteConverter.aN(reason);
            var data = new byte[2 + text.Length];
            data[0] = (byte)(code >> 8);
            data[1] = (byte)code;
            Array.Copy(text, 0, data, 2, text.Length);
            return new WebSocketFrame(version, 8, mask, data, 0, data.Length, -1);
        }

        // The standard text of a close code.
        internal static string y(int code)
        {
            switch (code)
            {
                case 1000: return "Normal closure";
                case 1001: return "Going away";
                case 1002: return "Protocol error";
                case 1003: return "Unsupported data";
                case 1005: return "No status received";
                case 1006: return "Abnormal closure";
                case 1007: return "Invalid frame payload data";
                case 1008: return "Policy violation";
                case 1009: return "Message too big";
                case 1010: return "Mandatory extension";
                case 1011: return "Internal server error";
                default: return "";
            }
        }

        // Whether the bytes are valid UTF-8 text.
        internal static bool m(byte[] data, int offset, int length)
        {
            try
            {
                new UTF8Encoding(false, true).GetString(data, offset, length);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        // The bytes as a big-endian number.
        internal static long p(byte[] data, int offset, int length)
        {
            long value = 0;
            for (int i = offset; i < offset + length; i++) value = (value << 8) | data[i];
            return value;
        }

        // Parses one frame from data at offset; returns the bytes it took, 0 while it is incomplete.
        internal int U(byte[] data, int offset)
        {
            int available = data.Length - offset;
            if (available < 2) return 0;
            int first = data[offset], second = data[offset + 1];
            bool last = (first & 0x80) != 0;
            int code = first & 0x0F;
            Masked = (second & 0x80) != 0;
            long length = second & 0x7F;
            int header = 2;
            if (length == 126)
            {
                if (available < 4) return 0;
                length = p(data, offset + 2, 2);
                header = 4;
            }
            else if (length == 127)
            {
                if (available < 10) return 0;
                length = p(data, offset + 2, 8);
                header = 10;
            }
            int keyAt = offset + header;
            if (Masked) header += 4;
            if (available < header + length) return 0;

            if ((first & 0x70) != 0) throw new ErrorInfo(1002, "Reserved bits set in frame.");
            var body = new byte[length];
            Array.Copy(data, offset + header, body, 0, length);
            if (Masked) for (int i = 0; i < body.Length; i++) body[i] ^= data[keyAt + i % 4];

            if (code >= 8)
            {
                // Control frames (close, ping, pong) may come between fragments of a message.
                if (!last || length > 125 || code > 10) throw new ErrorInfo(1002, "Invalid control frame.");
                controlOpcode = code;
                controlPayload = body;
                complete = true;
            }
            else
            {
                if (code == 0 && messageOpcode < 0) throw new ErrorInfo(1002, "Continuation frame without a message.");
                if (code != 0 && messageOpcode >= 0) throw new ErrorInfo(1002, "New message before the last one ended.");
                if (code > 2) throw new ErrorInfo(1003, "Unknown opcode " + code + ".");
                if (code != 0) messageOpcode = code;
                controlOpcode = -1;
                message.Write(body, 0, body.Length);
                complete = last;
                fragment = !last;
            }
            return header + (int)length;
        }

        // Whether a whole message or a control frame has been parsed.
        internal bool d() { return complete; }

        // Whether a fragment of an unfinished message has been parsed.
        internal bool g() { return fragment; }

        // The opcode of the parsed control frame or message.
        internal int e() { return controlOpcode >= 0 ? controlOpcode : messageOpcode; }

        // The payload of the control frame, or the message data gathered so far.
        internal byte[] C() { return controlOpcode >= 0 ? controlPayload : message.ToArray(); }

        // The data of the fragments gathered so far.
        internal byte[] y() { return message.ToArray(); }

        // Done with the parsed control frame or message: ready for the next.
        internal void t()
        {
            if (controlOpcode >= 0)
            {
                controlOpcode = -1;
                controlPayload = null;
            }
            else
            {
                messageOpcode = -1;
                message.SetLength(0);
            }
            // A message interrupted by a control frame is still being gathered.
            complete = false;
            fragment = false;
        }

        // Done with a fragment: its data was handed on, the message goes on.
        internal void x()
        {
            message.SetLength(0);
            fragment = false;
        }
    }

    /// <summary>
    /// The bytes received and not yet parsed into frames.
    /// </summary>
    internal sealed class FrameBuffer
    {
        private byte[] data = new byte[0];

        // Appends received bytes.
        internal void m(byte[] more)
        {
            if (more == null || more.Length == 0) return;
            var joined = new byte[data.Length + more.Length];
            Array.Copy(data, joined, data.Length);
            Array.Copy(more, 0, joined, data.Length, more.Length);
            data = joined;
        }

        // The buffered bytes.
        internal byte[] m() { return data; }

        // Removes count bytes from start.
        internal void R(int start, int count)
        {
            if (count <= 0) return;
            var rest = new byte[data.Length - count];
            Array.Copy(data, 0, rest, 0, start);
            Array.Copy(data, start + count, rest, start, data.Length - start - count);
            data = rest;
        }

        // How many bytes are buffered.
        internal int y() { return data.Length; }
    }
}
