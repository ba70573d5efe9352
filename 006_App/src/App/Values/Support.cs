using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace App.Values
{
    /// <summary>
    /// Conversions between text, bytes, Base64 and hashes.
    /// </summary>
    internal static class ByteConverter
    {
        // Text as UTF-8 bytes.
        internal static byte[] aN(string text) { return Encoding.UTF8.GetBytes(text ?? ""); }

        // UTF-8 bytes as text; null gives "".
        internal static string at(byte[] data) { return data == null ? "" : Encoding.UTF8.GetString(data); }

        // Part of a byte array as UTF-8 text.
        internal static string g(byte[] data, int offset, int length) { return length <= 0 ? "" : Encoding.UTF8.GetString(data, offset, length); }

        // Bytes as Base64 text.
        internal static string K(byte[] data) { return Convert.ToBase64String(data); }

        // ASCII text as bytes, for values that go into a hash.
        internal static byte[] ac(string text) { return Encoding.ASCII.GetBytes(text); }

        // The hash of the data; algorithm 7 is SHA-1, 8 SHA-256.
        internal static byte[] U(int algorithm, byte[] data)
        {
            using (HashAlgorithm hash = algorithm == 8 ? (HashAlgorithm)SHA256.Create() : SHA1.Create())
            {
                return hash.ComputeHash(data);
            }
        }

        // Bytes as text for the certificate forms.
        internal static string ToText(byte[] data) { return at(data); }

        // Text as bytes for the certificate forms.
        internal static byte[] ToBytes(string text) { return aN(text); }

        // Whether two names are the same text.
        internal static bool AreEqual(string a, string b) { return string.Equals(a, b, StringComparison.Ordinal); }
    }

    /// <summary>
    /// Decodes bytes in a named character set.
    /// </summary>
    internal static class EncodingHelper
    {
        // The bytes as text in the charset (UTF-8 when none is named); null gives "".
        internal static string R(byte[] data, string charset)
        {
            if (data == null) return "";
            var encoding = string.IsNullOrEmpty(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset);
            return encoding.GetString(data);
        }
    }

    /// <summary>
    /// Cryptographically random bytes.
    /// </summary>
    internal static class RandomSource
    {
        // count random bytes, e.g. the 16 of a handshake key.
        internal static byte[] O(int count)
        {
            var data = new byte[count];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(data);
            }
            return data;
        }
    }

    /// <summary>
    /// Facts about the calling thread.
    /// </summary>
    internal static class Platform
    {
        // Whether the calling thread may block: true off the UI (foreground) thread.
        internal static bool LL() { return Thread.CurrentThread.IsBackground || Thread.CurrentThread.IsThreadPoolThread; }
    }

    /// <summary>
    /// Byte markers shared by the connections.
    /// </summary>
    internal static class ProtocolBase
    {
        // No bytes: hands nothing new on, or sets no line delimiter.
        internal static readonly byte[] u = new byte[0];

        // The end-of-input marker appended once the peer has sent everything; it holds no bytes.
        internal static readonly byte[] P = new byte[0];
    }

    /// <summary>
    /// Opens files for the message handlers.
    /// </summary>
    internal static class FileStreamFactory
    {
        // Opens path with the given mode, access and sharing.
        internal static Stream y(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return new FileStream(path, mode, access, share);
        }
    }

    /// <summary>
    /// The matches of a pattern in one text.
    /// </summary>
    internal sealed class RegexMatchSet
    {
        private readonly string text;
        private readonly MatchCollection matches;

        public RegexMatchSet(string text, MatchCollection matches)
        {
            this.text = text;
            this.matches = matches;
        }

        // Whether there is any match.
        internal bool B() { return matches.Count > 0; }

        // The text with every match replaced; "$1" in the replacement names a group.
        internal string S(string replacement)
        {
            var result = new StringBuilder();
            int last = 0;
            foreach (Match match in matches)
            {
                result.Append(text, last, match.Index - last).Append(match.Result(replacement));
                last = match.Index + match.Length;
            }
            return result.Append(text, last, text.Length - last).ToString();
        }
    }

    /// <summary>
    /// Where message data goes to or comes from: a stream that subclasses open.
    /// </summary>
    internal abstract class IMessageHandler
    {
        // The stream the handler writes to or reads from.
        protected Stream sm;

        // Writes a message's bytes to the stream.
        internal virtual void Ls(byte[] data)
        {
            if (data == null) return;
            sm.Write(data, 0, data.Length);
            sm.Flush();
        }

        // Reads up to count bytes into buffer; 0 at the end.
        internal virtual int a(byte[] buffer, int offset, int count)
        {
            return sm.Read(buffer, offset, count);
        }

        // Closes the stream.
        internal virtual void Lu()
        {
            sm.Dispose();
        }
    }
}
