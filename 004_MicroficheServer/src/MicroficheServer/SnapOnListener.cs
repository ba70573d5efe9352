/*
 * Runs an IPWorks Ipdaemon TCP listener on the loopback address. It gathers incoming text until
 * the buffer ends with "QUIT\n", then hands the whole request to FicheDataHelper. A stock-file
 * request gets the helper's reply sent back on the same connection. A pickticket gets a version
 * acknowledgment, and its data is converted to XML and passed to the WebSockets instance when one
 * was supplied. Start replaces any running daemon and wires four event handlers; Stop unhooks them
 * and disposes it.
 */
using System;
using System.Text;
using System.Xml.Linq;
using MicroficheServerCore;
using MicroficheServerCore.Enums;
using MicroficheServerCore.Models;
using nsoftware.IPWorks;

namespace MicroficheServer
{
    public class SnapOnListener
    {
        private readonly WebSockets _webSockets;
        private Ipdaemon _ipserver;
        /// <summary>
        /// There is one buffer for the whole listener, not one per connection, so chunks from
        /// different connections are appended into the same request text.
        /// </summary>
        private readonly StringBuilder _sb;
        public SnapOnListener(WebSockets ws)
        {
            _sb = new StringBuilder();
            _webSockets = ws;
        }
        public void Start(string strport)
        {
            try
            {
                // Calling Start again first stops and disposes the previous daemon, which frees
                // its port before the new one binds.
                if(_ipserver != null)
                {
                    Stop();
                }

                // A non-numeric port throws here, and the catch only writes the message, so no
                // listener is started.
                var port = Convert.ToInt32(strport);
                _ipserver = new Ipdaemon
                {
                    RuntimeLicense = "YOUR_IPWORKS_RUNTIME_LICENSE",
                    LocalHost = "127.0.0.1",
                    LocalPort = port,
                    KeepAlive = true
                };
                _ipserver.OnError += OnError;
                _ipserver.OnConnected += OnConnected;
                _ipserver.OnDataIn += OnDataIn;
                _ipserver.OnDisconnected += OnDisconnected;
                // Listening is switched on after all handlers are attached, so no connection or
                // data event can arrive unhandled.
                _ipserver.Listening = true;

                Program.TheMainWindow.TextOut("Starting Snapon listener on port " + strport);
            }
            catch(Exception ex)
            {
                Program.TheMainWindow.TextOut(ex.Message);
            }
        }

        public void Stop()
        {
            if(_ipserver != null)
            {
                Program.TheMainWindow.TextOut("Stopping Snapon listener on port " + _ipserver.LocalPort.ToString());
                _ipserver.Listening = false;
                _ipserver.OnError -= OnError;
                _ipserver.OnConnected -= OnConnected;
                _ipserver.OnDataIn -= OnDataIn;
                _ipserver.OnDisconnected -= OnDisconnected;
                _ipserver.Dispose();
            }
        }

        private void OnError(object sender, IpdaemonErrorEventArgs ipdaemonErrorEventArgs) {
            Program.TheMainWindow.TextOut("Snapon - Error - This may be that the client wait time too small" +
                                          ipdaemonErrorEventArgs.Description);
        }
        private void OnConnected(object sender, IpdaemonConnectedEventArgs e) {
            // Data for this connection is accepted as soon as it connects, so OnDataIn is raised
            // for it.
            _ipserver.Connections[e.ConnectionId].AcceptData = true;
            Program.TheMainWindow.TextOut("Snapon - Got Connection - response " + e.Description);
        }
        private void OnDisconnected(object sender, IpdaemonDisconnectedEventArgs ipdaemonDisconnectedEventArgs) {
            Program.TheMainWindow.TextOut("Snapon - Disconnected - response " + ipdaemonDisconnectedEventArgs.Description);
        }

        private void OnDataIn(object sender, IpdaemonDataInEventArgs e)
        {
            _sb.Append(e.Text);
            // A request is complete only when the buffer ends with "QUIT\n". For example, a
            // 3-character buffer "ABC" returns here, while "...\nQUIT\n" goes on. A QUIT followed
            // by more text in the same chunk does not end the request.
            if(_sb.Length < "QUIT\n".Length)
            {
                return;
            }
            var strEnd = _sb.ToString(_sb.Length - "QUIT\n".Length, "QUIT\n".Length);
            if(strEnd != "QUIT\n")
            {
                return;
            }

            // Only the last chunk is logged, not the whole buffered request.
            Program.TheMainWindow.TextOut("Snapon received request " + e.Text);
            try
            {
                ProcessDocument(e.ConnectionId, _sb.ToString());
            }
            finally
            {
                // The buffer is cleared after processing, also when it fails, so the next request
                // starts empty.
                _sb.Clear();
            }
        }

        private void ProcessDocument(string connectionId, string data)
        {
            // During shutdown the request is dropped without a reply; the caller's finally block
            // still clears the buffer.
            if(Program.Shutingdown)
            {
                return;
            }
            var ficeData = FicheDataHelper.ProcessDocument(data);
            // Requests that are neither StockFile nor Pickticket get no reply at all.
            if(ficeData.Request == MicroficheServerCore.Models.FicheData.RequestType.StockFile)
            {
                Program.TheMainWindow.TextOut("Snapon processing inquiry");
                var str = FicheDataHelper.ProcessMicroficheStockFileAsync(ficeData, FicheType.Caldatra);
                SendData(connectionId, str);
                Program.TheMainWindow.TextOut("Sent Data: " + str);
                
            } else if(ficeData.Request == MicroficheServerCore.Models.FicheData.RequestType.Pickticket)
            {
                // The pickticket is acknowledged before the XML is forwarded. For example, version
                // 3 sends "$V 3\nQUIT\n".
                var retStr = "$V " + ficeData.Version + "\nQUIT\n";
                Program.TheMainWindow.TextOut("Snapon processing pickticket");
                SendData(connectionId, retStr);

                var xmlstr = FicheDataHelper.ConvertFicheDataToFicheDatax(ficeData);
                // The XML declaration is prepended before parsing. If parsing fails, the exception
                // leaves OnDataIn after its finally block clears the buffer.
                var xmlStr = @"<?xml version=""1.0"" encoding=""utf-8""?>" + xmlstr;
                // Without a WebSockets instance, the pickticket is still acknowledged but not
                // forwarded.
                if(_webSockets != null) {
                    var xdoc = XDocument.Parse(xmlStr);
                    _webSockets.WriteFicheDataToDms(xdoc.Document);
                }

            }
        }

        private void SendData(string connectionId, string str)
        {
            try
            {
                // The reply is sent as UTF-8. Failures are only logged, so the caller goes on as
                // though the data was sent.
                var byteData = Encoding.UTF8.GetBytes(str);
                var msg = "SnapOn returning " + str;
                Program.TheMainWindow.TextOut(msg);
                _ipserver.Send(connectionId, byteData);
            }
            catch(Exception e){
                Program.TheMainWindow.TextOut("SendData" +  e.Message);
            }
        }
    }
}
