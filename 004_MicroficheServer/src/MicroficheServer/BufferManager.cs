using System.Net.Sockets;

namespace MicroficheServer;

/// <summary>
/// One large receive buffer shared by the Shim clients, handed out in fixed-size slices so that
/// the socket operations do not allocate per client.
/// </summary>
internal sealed class BufferManager
{
    private readonly int _totalBytes;
    private readonly int _bufferSize;
    private byte[] _buffer;
    private int _nextOffset;

    internal BufferManager(int totalBytes, int bufferSize)
    {
        _totalBytes = totalBytes;
        _bufferSize = bufferSize;
    }

    /// <summary>Allocates the shared buffer.</summary>
    internal void InitBuffer()
    {
        _buffer = new byte[_totalBytes];
    }

    /// <summary>Gives the args the next slice of the buffer; false when every slice is in use.</summary>
    internal bool SetBuffer(SocketAsyncEventArgs args)
    {
        if (_totalBytes - _bufferSize < _nextOffset)
        {
            return false;
        }
        args.SetBuffer(_buffer, _nextOffset, _bufferSize);
        _nextOffset += _bufferSize;
        return true;
    }
}
