using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace MicroficheServer
{
    //shm for Shim ? socket handler
    public sealed class ShmListener : IDisposable
    {
        /// <summary>
        /// Counter used only for trace output. It goes up for each accept posted and goes down only
        /// when an accept completes through OnAcceptCompleted, and it is not updated atomically.
        /// </summary>
        private int _acceptcnt;
        private const int OpsToPreAlloc = 2; // read, write (don't alloc buffer space for accepts)
        private readonly BufferManager _bufferManager;  // represents a large reusable set of buffers for all socket operations
        private readonly int _numConnections; // the maximum number of connections the sample is designed to handle simultaneously
        private readonly SocketAsyncEventArgsPool _readWritePool;   // pool of reusable SocketAsyncEventArgs objects for write, read and accept socket operations
        private readonly Semaphore _semaphoreAcceptedClients;    // Controls the total number of clients connected to the server. 
        private Socket _listenSocket; // the socket used to listen for incoming connection requests
        private int _numConnectedSockets;        // the total number of clients connected to the server 
        /// <summary>
        /// Text of the latest receive. Each receive overwrites it and nothing is appended; it is
        /// read and written under _readLock.
        /// </summary>
        private string _shmRead;
        private readonly object _readLock = new object();
        private int _totalBytesRead;           // counter of the total # bytes received by the server
        /// <summary>
        /// Each instance has its own, which its Dispose releases. Start acquires it and Stop
        /// releases it, and ReleaseMutex throws unless it is called on the thread that acquired it.
        /// </summary>
        private readonly Mutex mutex = new Mutex();

        private bool _disposed;

        private readonly WebSockets _webSockets;

        /// <summary>
        /// Dispose(false) only marks the instance as disposed; the finalizer does not touch the
        /// socket, mutex or semaphore.
        /// </summary>
        ~ShmListener()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only non-null members are disposed, so an instance built during shutdown, whose
        /// constructor set nothing, can still be disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                if (_listenSocket != null)
                {
                    _listenSocket.Dispose();
                }
                if (mutex != null)
                {
                    mutex.Dispose();
                }
                if (_semaphoreAcceptedClients != null)
                {
                    _semaphoreAcceptedClients.Dispose();
                }
            }
            _disposed = true;
        }
#endregion

        /// <summary>
        /// End tag that the current message must finish with. All clients share it and it keeps its
        /// value between receives, so a receive that does not open with one of the four known
        /// elements is checked against the tag an earlier message set.
        /// </summary>
        private string _shmendstring = "";

        /// <summary>
        /// During shutdown it returns without setting anything, which leaves the pool, buffer
        /// manager and semaphore null; Init and Start also return early then. The buffer block size
        /// is receiveBufferSize × numConnections × OpsToPreAlloc; with MainWindow's values that is
        /// 32767 × 50 × 2 = 3,276,700 bytes. The semaphore starts with all numConnections slots
        /// free.
        /// </summary>
        internal ShmListener(int numConnections, int receiveBufferSize, WebSockets wssocket)
        {
            if (Program.Shutingdown)
                return;
            _totalBytesRead = 0;
            _numConnectedSockets = 0;
            _numConnections = numConnections;
            _webSockets = wssocket;

            _bufferManager = new BufferManager(receiveBufferSize * numConnections * OpsToPreAlloc,
                receiveBufferSize);

            _readWritePool = new SocketAsyncEventArgsPool(numConnections);
            _semaphoreAcceptedClients = new Semaphore(numConnections, numConnections);
        }

        /// <summary>
        /// Reached when the peer closes, when a receive or send fails, or when a message does not
        /// validate. The socket is the UserToken that ProcessAccept set. The event-args keeps the
        /// buffer Init gave it, so it can go straight back into the pool.
        /// </summary>
        private void CloseClientSocket(SocketAsyncEventArgs e)
        {
            var token = e.UserToken as Socket;
            try
            {
                token?.Close();
            }
            catch
            {
                //ignored
            }
            token?.Close();

            // Free the SocketAsyncEventArg so they can be reused by another client, before its slot
            // lets the next accept take them
            _readWritePool.Push(e);
            // decrement the counter keeping track of the total number of clients connected to the server
            _semaphoreAcceptedClients.Release();
            Interlocked.Decrement(ref _numConnectedSockets);
            string str = "A Shim client has been disconnected from the server. There are {" +
                         _numConnectedSockets + "} clients connected to the server";
            Program.TheMainWindow.TextOut(str);
        }

        /// <summary>
        /// Must run before Start, because ProcessAccept pops one event-args for each accepted
        /// client. It creates numConnections event-args, wires each one to OnIoCompleted and gives
        /// each a buffer from the manager.
        /// </summary>
        internal void Init()
        {
            if (Program.Shutingdown)
                return;

            _bufferManager.InitBuffer();

            for (int i = 0; i < _numConnections; i++)
            {
                // allocate one socket for our listener each connection.
                var readWriteEventArg = new SocketAsyncEventArgs();
                readWriteEventArg.Completed += OnIoCompleted;
                //set the intial buffer
                _bufferManager.SetBuffer(readWriteEventArg);
                _readWritePool.Push(readWriteEventArg); // add to the pool.
            }
        }

        /// <summary>
        /// Completion callback for accepts that finish asynchronously; accepts that finish at once
        /// reach ProcessAccept through StartAccept's direct call instead.
        /// </summary>
        private void OnAcceptCompleted(object sender, SocketAsyncEventArgs e)
        {
            if (Program.Shutingdown)
                return;

            Debug.Assert(e != null);
            Debug.Assert(sender != null);
            _acceptcnt--;
            Program.TheMainWindow.TextOut("OnAcceptCompleted Accept Count: {"+_acceptcnt+"}");
            ProcessAccept(e);

        }

        /// <summary>
        /// Handles completions of the pooled event-args, which are used to receive on accepted
        /// client sockets.
        /// </summary>
        private void OnIoCompleted(object sender, SocketAsyncEventArgs e)
        {
            if (Program.Shutingdown)
                return;

            Debug.Assert(e != null);
            Debug.Assert(sender != null);
            switch (e.LastOperation)
            {
                case SocketAsyncOperation.Receive:
                    ProcessReceive(e);
                    break;
                case SocketAsyncOperation.Send:
                    ProcessSend(e);
                    break;
                default:
                    throw new ArgumentException("The last operation completed on the socket was not a receive or send");
            }
        }

        /// <summary>
        /// On success, the connection counter goes up, a pooled event-args is tied to the new
        /// socket through UserToken and a receive is posted. A receive that completes at once is
        /// handled on this thread before the next accept is posted. In both the success and failure
        /// cases, the same accept event-args is reused for the next accept.
        /// </summary>
        private void ProcessAccept(SocketAsyncEventArgs e)
        {
            if (Program.Shutingdown)
                return;

            Debug.Assert(e != null);

            if (e.SocketError == SocketError.Success)
            {
                Interlocked.Increment(ref _numConnectedSockets);

                string str = "Shim Client connection accepted. There are {" + _numConnectedSockets +
                             "} clients connected to the server";
                Program.TheMainWindow.TextOut(str);

            }
            else
            {
                // No client: the slot taken for this accept is given back. An aborted accept means
                // the listening socket has closed.
                _semaphoreAcceptedClients.Release();
                if (e.SocketError != SocketError.OperationAborted)
                {
                    StartAccept(e);
                }
                return;
            }
            SocketAsyncEventArgs readEventArgs = _readWritePool.Pop();
            readEventArgs.UserToken = e.AcceptSocket;

            Program.TheMainWindow.TextOut("Shim Client issue RecieveAsync");
            bool willRaiseEvent = e.AcceptSocket.ReceiveAsync(readEventArgs);
            if (!willRaiseEvent)
            {
                ProcessReceive(readEventArgs);
            }

            // StartAccept can block on the semaphore, so when every slot is taken this thread
            // waits here until a client closes.
            StartAccept(e); 
        }

        /// <summary>
        /// Each receive is judged on its own text; nothing from earlier receives is kept except
        /// _shmendstring, so a message is handled only when a single receive holds all of it. The
        /// bytes are decoded as ASCII.
        /// </summary>
        private void ProcessReceive(SocketAsyncEventArgs e)
        {

            if (Program.Shutingdown)
                return;


            Debug.Assert(e != null);
            if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success)
            {
                    int byteTransferredCount = e.BytesTransferred;
                    string readString = Encoding.ASCII.GetString(e.Buffer, e.Offset, byteTransferredCount);

                    Interlocked.Add(ref _totalBytesRead, byteTransferredCount);
                    string str = "Shim Received: {" + readString +
                                 "}. The server has read a total of {" + _totalBytesRead + "} bytes.";
                    Program.TheMainWindow.TextOut(str);

                // This declaration is 38 characters long. A message must begin with exactly this
                // text, with no leading whitespace, for its element to be examined.
                const string xmldec = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                
                bool isvalid = false;
                // One receive at a time: the text and the end tag below are shared by all clients.
                lock (_readLock)
                {
                    var xmldecLen = xmldec.Length;
                    _shmRead = readString;
                    if (readString.Length >= xmldecLen)
                    {

                        if (readString.Substring(0, xmldecLen) == xmldec)
                        {
                            // All four element tags are 12 characters long, the same as
                            // "<MicroFiche>", so one substring covers every case. Example: when
                            // the declaration is followed at once by "<MicroFiche>", characters 38
                            // to 49 are "<MicroFiche>" and the end tag becomes "</MicroFiche>".
                            // When a newline follows the declaration, the substring differs and
                            // the end tag stays as it was.
                            var nodelen = ("<MicroFiche>").Length;
                            var nodeName = readString.Length >= xmldecLen + nodelen ? readString.Substring(xmldecLen, nodelen) : null;

                            if (nodeName == "<FicheDatax>")
                            {
                                _shmendstring = "</FicheDatax>";
                            }
                            if (nodeName == "<MicroFiche>")
                            {
                                _shmendstring = "</MicroFiche>";
                            
                            }
                            if (nodeName == "<Printingxx>")
                            {
                                _shmendstring = "</Printingxx>";
                            }

                            if (nodeName == "<InitShimxx>")
                            {
                                _shmendstring = "</InitShimxx>";
                            }
                        }
                        else
                        {
                            // Taken as it is, not added a second time to the text set above.
                            _shmRead = readString;
                        }
                    }
                    // The text must end exactly with the end tag. A trailing newline or space
                    // makes the comparison fail, and the client is then closed.
                    var len = _shmRead.Length;
                    var sublen = _shmendstring.Length;
                    var endstr = len >= sublen ? _shmRead.Substring(len - sublen, sublen) : null;
                    if (endstr == _shmendstring)
                    {
                        using (TextReader reader = new StringReader(_shmRead))
                        {
                            try
                            {
                                // A parse failure and an exception thrown by ShmProcessDocument
                                // both mark the message invalid; the text is traced and the client
                                // is closed.
                                XDocument doc = XDocument.Load(reader);
                                ShmProcessDocument(doc);
                                isvalid = true;
                            }
                            catch
                            {
                                isvalid = false;
                                Program.TheMainWindow.TextOut("Already Sent to socket");
                                Program.TheMainWindow.TextOut(_shmRead);
                            }
                        }
                    }
                }

                // ProcessSend writes nothing back. When the last operation succeeded, it posts the
                // next receive on the same socket with the same event-args, which keeps the
                // connection open for the next message.
                if (isvalid)
                {
                    ProcessSend(e);
                }
                else
                {
                    CloseClientSocket(e);
                }

            }
            else
            {
                CloseClientSocket(e);
            }
        }

        /// <summary>
        /// A receive that completes at once is handled on this thread through ProcessReceive;
        /// otherwise OnIoCompleted picks it up.
        /// </summary>
        private void ProcessSend(SocketAsyncEventArgs e)
        {
            if (Program.Shutingdown)
                return;

            Debug.Assert(e != null);
            if (e.SocketError == SocketError.Success)
            {
                var socket = e.UserToken as Socket;
                if (socket != null)
                {
                    Program.TheMainWindow.TextOut("Shim Client issue RecieveAsync");
                    bool willRaiseEvent = socket.ReceiveAsync(e);
                    if (!willRaiseEvent)
                    {
                        ProcessReceive(e);
                    }
                }
            }
            else
            {
                CloseClientSocket(e);
            }
        }

        internal void Start(Object data)
        {
            if (Program.Shutingdown)
                return;

            var port = (int) data;

            var localEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), port);
            _listenSocket = new Socket(localEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            if (localEndPoint.AddressFamily == AddressFamily.InterNetworkV6)
            {
                _listenSocket.SetSocketOption(SocketOptionLevel.IPv6,
                                             SocketOptionName.IPv6Only, false);
                _listenSocket.Bind(new IPEndPoint(IPAddress.IPv6Any, localEndPoint.Port));
            }
            else
            {
                _listenSocket.Bind(localEndPoint);
            }
            _listenSocket.Listen(100);
            // Passing null makes StartAccept create the accept event-args, which is then reused
            // for every later accept.
            StartAccept(null);
            //block the until Stop() Release
            mutex.WaitOne();
        }

        /// <summary>
        /// Takes a semaphore slot before each accept, and a client keeps that slot until it closes,
        /// so the pending accept and the connected clients together never exceed numConnections.
        /// With 50 slots, once 49 clients are connected the pending accept holds the last slot, and
        /// the next StartAccept waits.
        /// </summary>
        private void StartAccept(SocketAsyncEventArgs acceptEventArg)
        {
            if (Program.Shutingdown)
                return;
            if (acceptEventArg == null)
            {
                acceptEventArg = new SocketAsyncEventArgs();
                acceptEventArg.Completed += OnAcceptCompleted;
            }
            else
            {
                // socket must be cleared since the context object is being reused
                acceptEventArg.AcceptSocket = null;
            }
            Program.TheMainWindow.TextOut("StartAccept Enter WaitOne");
            // Blocks the calling thread. The first call comes from Start on the UI thread, and
            // later calls come from accept completions.
            _semaphoreAcceptedClients.WaitOne();
            Program.TheMainWindow.TextOut("StartAccept Exit WaitOne");
            _acceptcnt++;
            Program.TheMainWindow.TextOut("StartAccept Count: {"+_acceptcnt+"}");
            Program.TheMainWindow.TextOut("Shim Client issue AcceptAsync");
            bool willRaiseEvent = _listenSocket.AcceptAsync(acceptEventArg);
            if (!willRaiseEvent)
            {
                ProcessAccept(acceptEventArg);
            }
        }


        /// <summary>
        /// Releases the mutex only when a listening socket exists, matching Start, which creates
        /// the socket before it takes the mutex. Sockets of connected clients are not closed here.
        /// </summary>
        public void Stop()
        {
            if (_listenSocket != null)
            {
                _listenSocket.Close();
                try
                {
                    _listenSocket.Shutdown(SocketShutdown.Both);
                }
                catch
                {
                    //ignored
                }
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// On a document, Elements() yields only the root, so only the root is examined. A
        /// FicheDatax root is written into a StringBuilder, and its document is passed to
        /// WriteFicheDataToDms when WebSockets is set. Any other root does nothing here but still
        /// counts as valid.
        /// </summary>
        private void ShmProcessDocument(XContainer zd)
        {
            if (zd == null)
            {
                throw new ArgumentNullException("zd");
            }

            var items = zd.Elements();
            foreach (XElement item in items)
            {
                switch (item.Name.LocalName)
                {
                    case "FicheDatax":
                        var output = new StringBuilder();
                        var settings = new XmlWriterSettings();
                        using (XmlWriter writer = XmlWriter.Create(output, settings))
                        {
                            zd.WriteTo(writer);
                        }

                        _webSockets?.WriteFicheDataToDms(zd.Document);
                        break;
                }
            }
        }
    }

}
