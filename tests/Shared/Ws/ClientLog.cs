/*
 * Turns asynchronous events into text lines that a test can wait for. EventLog queues lines from
 * any thread. ClientLog, acting as a web socket listener, writes one line per callback, each
 * starting with a fixed prefix. A test hands over the listener, triggers activity, then calls
 * WaitFor with the prefix it expects.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using App.Values;

namespace TestHarness
{
    /// <summary>Collects events as lines ("DataIn 1 hello") that a test waits for.</summary>
    public class EventLog
    {
        /// <summary>
        /// BlockingCollection lets callbacks on other threads add lines while the test thread takes
        /// them.
        /// </summary>
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public void Add(string line) => lines.Add(line);

        /// <summary>The next line that starts with prefix; lines before it are skipped.</summary>
        public string WaitFor(string prefix, int seconds = 15)
        {
            // Lines taken without matching are dropped for good. Example: with "Connected 0" then
            // "DataIn 1 hi" queued, WaitFor("DataIn") discards the first and returns the second.
            var until = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < until)
            {
                if (lines.TryTake(out var line, 200) && line.StartsWith(prefix)) return line;
            }
            throw new TimeoutException("no event " + prefix);
        }
    }

    /// <summary>The owner of a WebSocketClient in the tests.</summary>
    public sealed class ClientLog : EventLog, IWebSocketListener
    {
        public void FireConnected(int code, string description) => Add("Connected " + code);
        public void FireConnectionStatus(string connectionEvent, int code, string description) => Add("Status " + connectionEvent + " " + code);
        /// <summary>
        /// A partial frame is marked with " ..."; for example type 1 with bytes "hel", not at the
        /// end, gives "DataIn 1 hel ...".
        /// </summary>
        public void FireDataIn(int dataFrameType, byte[] data, bool endOfMessage) => Add("DataIn " + dataFrameType + " " + Encoding.UTF8.GetString(data) + (endOfMessage ? "" : " ..."));
        public void FireDisconnected(int code, string description) => Add("Disconnected " + code);
        public void FireError(int code, string description) => Add("Error " + code + " " + description);
        public void FireHeader(string field, string value) => Add("Header " + field);
        public void FireReadyToSend() => Add("ReadyToSend");
        public void FireRedirect(string location, bool[] accept) => Add("Redirect " + location);
        public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) => Add("Cookie " + name + "=" + value);
    }

}
