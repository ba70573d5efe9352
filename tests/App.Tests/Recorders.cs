using System;
using System.Collections.Concurrent;
using System.Text;
using App.Values;
using TestHarness;

namespace App.Tests
{
    /// <summary>The owner of a ForwardingServer in the tests.</summary>
    internal sealed class ForwardingLog : EventLog, ForwardingEvents
    {
        public void FireWebSocketOpenRequest(string connectionId, string path, string origin, string host, string[] protocols, string key, string version, int[] codes, string[] values, string[] forwardHosts, int[] forwardPorts) => Add("OpenRequest " + path);
        public void FireDataIn(string connectionId, byte[] data, int direction) => Add("DataIn " + direction + " " + Encoding.UTF8.GetString(data));
        public void FireConnected(string connectionId) => Add("Connected " + connectionId);
        public void FireConnectionRequest(string address, int port, bool[] accept) => Add("ConnectionRequest " + address);
        public void FireDisconnected(string connectionId, int code, string description) => Add("Disconnected " + code);
        public void FireError(string connectionId, int code, string description) => Add("Error " + code);
    }
}
