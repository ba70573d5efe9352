/*
 * Answers one policy-port client. The constructor starts an asynchronous read sized to the
 * expected request, and OnReceive keeps reading until that buffer is full or the peer stops
 * sending. The policy bytes are sent only on an exact match, and the socket is closed in every
 * case.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace MicroficheServer;

/// <summary>
/// One client of the policy port: reads its "&lt;policy-file-request/&gt;", answers with the
/// policy document and closes. Any other request is closed unanswered.
/// </summary>
internal sealed class PolicyConnection
{
    private const string PolicyRequest = "<policy-file-request/>";
    private readonly Socket _connection;
    private readonly byte[] _policy;
    private readonly byte[] _buffer = new byte[PolicyRequest.Length];
    private int _received;

    public PolicyConnection(Socket client, byte[] policy)
    {
        _connection = client;
        _policy = policy;
        try
        {
            _connection.BeginReceive(_buffer, 0, _buffer.Length, SocketFlags.None, OnReceive, null);
        }
        catch (SocketException)
        {
            _connection.Close();
        }
    }

    private void OnReceive(IAsyncResult res)
    {
        try
        {
            int read = _connection.EndReceive(res);
            _received += read;
            // A read of zero means the peer has finished. The comparison below then sees only the
            // partial text, so it cannot match.
            if (read > 0 && _received < _buffer.Length)
            {
                _connection.BeginReceive(_buffer, _received, _buffer.Length - _received, SocketFlags.None, OnReceive, null);
                return;
            }
            if (Encoding.UTF8.GetString(_buffer, 0, _received) == PolicyRequest)
            {
                _connection.Send(_policy);
            }
        }
        catch (Exception)
        {
            // the client went away
        }
        _connection.Close();
    }
}
