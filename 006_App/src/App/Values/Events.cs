namespace App.Values
{
    /// <summary>
    /// What a WebSocket client reports to the component that owns it.
    /// </summary>
    internal interface IWebSocketListener
    {
        // The WebSocket handshake is complete.
        void FireConnected(int code, string description);
        // A step of connecting or closing.
        void FireConnectionStatus(string connectionEvent, int code, string description);
        // Data from the server: the frame type, the data, and whether the message ends here.
        void FireDataIn(int dataFrameType, byte[] data, bool endOfMessage);
        // The connection closed with this close code.
        void FireDisconnected(int code, string description);
        // An error that did not stop the caller.
        void FireError(int code, string description);
        // One header of the server's handshake answer.
        void FireHeader(string field, string value);
        // The client may send.
        void FireReadyToSend();
        // The server redirects; accept[0] = true follows it.
        void FireRedirect(string location, bool[] accept);
        // The server sets a cookie.
        void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
    }

    /// <summary>
    /// What a WebSocket server reports to the component that owns it.
    /// </summary>
    internal interface ServerEvents
    {
        // A client asks to open a WebSocket; codes[0] and values[0] are the status of the answer.
        void FireWebSocketOpenRequest(string connectionId, string path, string origin, string host, string[] protocols, string key, string version, int[] codes, string[] values);
        // A client's WebSocket is open.
        void FireConnected(string connectionId);
        // A message or fragment from a client: 1 text, 2 binary, 10 pong.
        void FireDataIn(string connectionId, int dataFormat, byte[] data, bool last);
        // A client's connection closed with this close code.
        void FireDisconnected(string connectionId, int code, string description);
        // A TCP client connects; accept[0] = false turns it away.
        void FireConnectionRequest(string address, int port, bool[] accept);
        // The connection may send.
        void FireReadyToSend(string connectionId);
        // An error on a connection.
        void FireError(string connectionId, int code, string description);
    }

    /// <summary>
    /// What a forwarding server reports to the component that owns it.
    /// </summary>
    internal interface ForwardingEvents
    {
        // A client asks to open a WebSocket; forwardHosts[0] and forwardPorts[0] may be changed.
        void FireWebSocketOpenRequest(string connectionId, string path, string origin, string host, string[] protocols, string key, string version, int[] codes, string[] values, string[] forwardHosts, int[] forwardPorts);
        // Data relayed: direction 0 from the client, 1 from the forwarding host.
        void FireDataIn(string connectionId, byte[] data, int direction);
        // A client's WebSocket is open and bridged.
        void FireConnected(string connectionId);
        // A TCP client connects; accept[0] = false turns it away.
        void FireConnectionRequest(string address, int port, bool[] accept);
        // A client's connection closed.
        void FireDisconnected(string connectionId, int code, string description);
        // An error on a connection, such as 4201 when the forwarding host is down.
        void FireError(string connectionId, int code, string description);
    }

    /// <summary>
    /// What the certificate manager reports while it lists stores, certificates and keys.
    /// </summary>
    internal interface ICertificateCallbacks
    {
        // One certificate of a chain.
        void FireCertChain(byte[] certEncoded, string certEncodedB, string certSubject, string certIssuer, int status, int validFrom);
        // One certificate of a store: its DER bytes, their Base64 text, subject, issuer and key.
        void FireCertList(byte[] certEncoded, string certEncodedB, string certSubject, string certIssuer, bool hasPrivateKey);
        // One key container.
        void FireKeyList(string keyId, int keyAlgorithm, string keyAlgorithmB, int keyBits);
        // An error while listing.
        void FireError(int errorCode, string description);
        // One certificate store's name.
        void FireStoreList(string storeName);
    }
}
