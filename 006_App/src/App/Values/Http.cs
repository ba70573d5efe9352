using System;
using System.Collections.Generic;
using System.Text;

namespace App.Values
{
    /// <summary>
    /// One configuration setting, "Name" to query it or "Name=value" to set it.
    /// </summary>
    internal sealed class HttpMessage
    {
        private readonly string name;
        private readonly string value;

        // Whether the setting has this name, in any case.
        internal bool x(string settingName) { return string.Equals(name, settingName, StringComparison.OrdinalIgnoreCase); }

        // Whether the setting is a query (no value given).
        internal bool U() { return value == null; }

        // The value as a number.
        internal int g() { return int.Parse(value); }

        // The value as text.
        internal string B() { return value; }

        // The value as a flag: "true" or a non-zero number.
        internal bool F() { return bool.TryParse(value, out bool flag) ? flag : (int.TryParse(value, out int n) && n != 0); }
    }

    /// <summary>
    /// Builds the text of an HTTP request or answer.
    /// </summary>
    internal sealed class HttpWriter
    {
        private readonly StringBuilder text = new StringBuilder();

        // Appends text and returns the writer for the next piece.
        internal HttpWriter Lr(string part)
        {
            text.Append(part);
            return this;
        }

        public override string ToString() { return text.ToString(); }
    }

    /// <summary>
    /// One header of an HTTP message.
    /// </summary>
    internal sealed class HttpHeader
    {
        internal readonly string Name;
        private readonly string value;

        public HttpHeader(string name, string value)
        {
            Name = name;
            this.value = value;
        }

        // The header's value.
        internal string S() { return value; }
    }

    /// <summary>
    /// Reads HTTP status lines and headers.
    /// </summary>
    internal static class HttpStatus
    {
        // The status code text as a number; -1 when it is none.
        internal static int x(string code) { return int.TryParse(code, out int value) ? value : -1; }
    }

    /// <summary>
    /// Parses and searches header blocks.
    /// </summary>
    internal static class HeaderUtil
    {
        // The first header with this name (any case), or null.
        internal static HttpHeader P(List<HttpHeader> headers, string name)
        {
            return headers.Find(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        // Splits a head ("first line CRLF headers") into its first line and its headers.
        internal static string Parse(string head, List<HttpHeader> headers)
        {
            var lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0) headers.Add(new HttpHeader(lines[i].Substring(0, colon).Trim(), lines[i].Substring(colon + 1).Trim()));
            }
            return lines[0];
        }

        // Where the blank line that ends an HTTP head starts in data; -1 while it has not come.
        internal static int EndOfHead(byte[] data)
        {
            for (int i = 0; i + 3 < data.Length; i++)
            {
                if (data[i] == '\r' && data[i + 1] == '\n' && data[i + 2] == '\r' && data[i + 3] == '\n') return i;
            }
            return -1;
        }

        // The Sec-WebSocket-Accept value for a handshake key (RFC 6455).
        internal static string AcceptKey(string key)
        {
            return ByteConverter.K(ByteConverter.U(7, ByteConverter.ac(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
        }
    }
}
