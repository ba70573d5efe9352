/*
 * Runs a TLS WebSocket server that links clients to this program and forwards part lists to a
 * connection that has registered a tab. InitWebSockets creates the Wsserver and attaches four
 * handlers. OnConnected and OnDisconnected keep _connections in step with open sockets, and an
 * Init command stores the tab name that makes a connection a delivery target. Part data arrives
 * either as an XDocument from elsewhere in the program or as a prefixed JSON text frame. It
 * becomes FicheData and is sent as JSON to the single tagged connection, or to one chosen in a
 * dialog when several are tagged. Some replies are delayed about one second by a Windows Forms
 * timer whose Tag carries the target id and the text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using MicroficheServerCommon;
using Newtonsoft.Json;
using nsoftware.IPWorksWS;
using Formatting = Newtonsoft.Json.Formatting;
using Timer = System.Windows.Forms.Timer;

namespace MicroficheServer
{
    /// <summary>
    /// Holds one server instance and its connection list. Until InitWebSockets has created the
    /// server, WriteFicheDataToDms returns false and CloseWebSocket does nothing.
    /// </summary>
    public class WebSockets
    {
        Wsserver _wsserver1;

        /// <summary>
        /// One entry per open socket, added on connect and removed on disconnect; TabName stays
        /// empty until that client sends Init.
        /// </summary>
        private List<ConnectionInformation> _connections;
        /// <summary>
        /// Every delayed reply reuses this field, and each new reply replaces the reference.
        /// OnTimedEvent works from its sender, so an earlier timer still sends its own text.
        /// </summary>
        private static Timer _timer;
        /// <summary>
        /// Display names sent in the FicheList reply and matched exactly against the Value of a
        /// Start command.
        /// </summary>
        const string Hlsm = "HLSM";
        const string Ari = "ARI Parts Smart - Desktop";
        const string AriWeb = "ARI Parts Smart - Web";
        const string HondaIn = "Honda IN";
        const string SnaponDesktop = "Snap-on Parts Manager Pro";
        const string SnaponWeb = "Snap-on Parts Manager Pro Web";
        const string MicroFicheWeb = "CALDATRA MicroFiche Web";

        /// <summary>
        /// Can be called again: existing objects are reused, and setup is skipped while the server
        /// is listening, so handlers are not attached twice.
        /// </summary>
        public void InitWebSockets()
        {
            if (_wsserver1 == null)
            {
                _wsserver1 = new Wsserver();
            }
            if (_connections == null)
            {
                _connections = new List<ConnectionInformation>();
            }
            try
            {
                if (!_wsserver1.Listening)
                {
                    // The certificate is taken from the current user's personal ("MY") store by
                    // its wildcard subject.
                    Certmgr certs = new Certmgr
                    {
                        Cert = new Certificate(CertStoreTypes.cstUser, "MY", "<cert-store-password>", "*.fiche-server.example")
                    };

                    _wsserver1.UseSSL = true;
                    _wsserver1.SSLCert = certs.Cert;
                    // Program.WsPortNo is held as text and converted here.
                    _wsserver1.LocalPort = Convert.ToInt32(Program.WsPortNo);
                    // Server events are raised through the main window, which lets the handlers
                    // below write to the UI and create Windows Forms timers.
                    _wsserver1.InvokeThrough = Program.TheMainWindow;

                    _wsserver1.Listening = true;

                    _wsserver1.OnConnected += wsserver1_OnConnected;
                    _wsserver1.OnWebSocketOpenRequest += Wsserver1OnOnWebSocketOpenRequest;
                    _wsserver1.OnDisconnected += Wsserver1OnOnDisconnected;
                    _wsserver1.OnDataIn += Wsserver1OnOnDataIn;
                    Program.TheMainWindow.TextOut("WebSocket - Server Started on Port " + Program.WsPortNo);
                }
            }
            catch (IPWorksWSException ex)
            {
                // Setup errors from the socket library are shown to the user instead of being
                // thrown to the caller.
                MessageBox.Show(Program.TheMainWindow, ex.Message,
                    MicroficheServer.Properties.Resources.MainWindow_InitCom_Error,
                    MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Entry point for XML from elsewhere. Only PickTicket entries are sent, and the caller id
        /// is empty, which AskfortabClosed replaces with the chosen connection. A null or empty
        /// parse result sends nothing.
        /// </summary>
        public void WriteFicheDataToDms(XDocument doc)
        {
            List<FicheData> ficheDataList = ParseXDocReturnFicheDatas(doc);
            if (ficheDataList != null && ficheDataList.Count > 0)
            {
                WriteFicheDataToDms(ficheDataList , string.Empty);
            }
        }

        /// <summary>
        /// Returns true when the JSON array was sent to the only tagged connection. Returns false
        /// when there is no server, no socket, or no connection has sent Init. Returns null when
        /// two or more are tagged and a dialog will decide later; for example, tabs on two
        /// connections give null.
        /// </summary>
        public bool? WriteFicheDataToDms(IEnumerable<FicheData> ficheDatas, string callerConnection)
        {
            if (_wsserver1 != null && _wsserver1.Connections.Count > 0 )  
            {
                // Only connections that sent Init with a non-empty value count as targets.
                List<ConnectionInformation> dms = _connections.Where(o => !string.IsNullOrEmpty(o.TabName)).ToList();
                if (dms.Count > 1)
                {
                    // The dialog keeps the data and the caller id so AskfortabClosed can finish
                    // the send after a choice.
                    ChooseTabOfDms askfortab = new ChooseTabOfDms(dms, ficheDatas) { CallerConnection = callerConnection };
                    askfortab.Closed += AskfortabClosed;                    
                    // The dialog is opened from a new thread that is handed the main window. From
                    // that thread InvokeRequired is true, so ShowDialog is marshalled to the UI
                    // thread while this method returns at once.
                    new Thread(e =>
                    { // we are on a win forms thread (null) side step & invoke race condition
                        Form window = e as Form;
                        if (window.InvokeRequired)
                        {
                            window.Invoke(new MethodInvoker(() =>
                            {
                                askfortab.ShowDialog(window);
                            }));
                        }
                        else
                        {
                            askfortab.ShowDialog(window);
                        }      
                    }).Start(Program.TheMainWindow);
                    return null;
                }

                // Reached with zero or one tagged connection; zero is logged and reported as
                // false.
                if (!dms.Any())
                {
                    var currentDms = "A CALDATRA Web has been disconnected from the server.";
                    
                    Program.TheMainWindow.TextOut(currentDms);
                    return false;
                }

                // The stored id indexes the server's connection table, and the id is read back
                // from that entry.
                var clientid = _wsserver1.Connections[dms[0].ConnectionId].ConnectionId;
                // The whole sequence goes out as one JSON array in a single text frame.
                string jsonstringla = JsonConvert.SerializeObject(ficheDatas);
                Program.TheMainWindow.TextOut("WebSockets - Sending PickTicket to clientid " + clientid);
                _wsserver1.SendText(clientid, jsonstringla);
                return true;
            }
            return false;

        }

        /// <summary>
        /// Runs when the tab dialog closes. No selection, null or empty data, or empty JSON ends
        /// here without any reply.
        /// </summary>
        private void AskfortabClosed(object sender, EventArgs e)
        {
            ChooseTabOfDms d = sender as ChooseTabOfDms;
            var c = d?.Selectedvalue;
            if (c == null)
            {
                return;
            }
            var ficheDatas = d.FicheDatas;
            if (ficheDatas == null)
            {
                return;
            }
            if (!ficheDatas.Any())
            {
                return;
            }
            var jsonstring = JsonConvert.SerializeObject(ficheDatas);
            if (string.IsNullOrEmpty(jsonstring))
            {
                return;
            }
            Program.TheMainWindow.TextOut("WebSockets - Sending PickTicket to clientid " + c);
            try
            {
                // An empty caller id from the XML path falls back to the chosen connection, so
                // that connection gets both the data and the "true" acknowledgement.
                if (string.IsNullOrEmpty(d.CallerConnection))
                {
                    d.CallerConnection = c;
                }
                _wsserver1.SendText(c, jsonstring);
                _wsserver1.SendText(d.CallerConnection, "true");
            }
            catch (Exception ex) {
                // A failed send is logged and the caller is told "false".
                Program.TheMainWindow.SetText("Error:" + ex.Message);
                _wsserver1.SendText(d.CallerConnection, "false");                
            }

        }

        /// <summary>
        /// Walks two levels below the document: each child of the root named StockFile, PriceTape
        /// or PickTicket becomes one FicheData built from its child elements. For example,
        /// &lt;Root&gt;&lt;PickTicket&gt;&lt;PN&gt;123&lt;/PN&gt;&lt;Qty&gt;2&lt;/Qty&gt;&lt;/PickTicket&gt;&lt;/Root&gt;
        /// gives PartNumber "123" and Quanity "2".
        /// </summary>
        private List<FicheData> ParseXDocReturnFicheDatas(XDocument zd)
        {
            var nclfd = new List<FicheData>();
            List<FicheData> priceTapes = new List<FicheData>();
            List<FicheData> pickTickets = new List<FicheData>();
            try
            {
                foreach (var fichedata in zd.Elements())
                {
                    foreach (var fichactivity in fichedata.Elements())
                    {
                        var fichactname = fichactivity.Name.LocalName;

                        if (fichactname == "StockFile" || fichactname == "PriceTape" || fichactname == "PickTicket")
                        {
                            var itemcounter = fichactivity;

                            var fd = new FicheData();
                            foreach (var ity in itemcounter.Elements())
                            {
                                string qname = ity.Name.LocalName;
                                // Names are matched case-insensitively. Both id and pn set
                                // PartNumber, so the last one wins, and unknown names are ignored.
                                qname = qname.ToLower();
                                switch (qname)
                                {
                                    case "id":
                                    case "pn":
                                        fd.PartNumber = ity.Value;
                                        break;
                                    case "ff":
                                        fd.FicheFinderSourceCode = ity.Value;
                                        break;
                                    case "oh":
                                        fd.OnHand = ity.Value;
                                        break;
                                    case "mfg":
                                        fd.Manufacturer = ity.Value;
                                        break;
                                    case "qty":
                                        fd.Quanity = ity.Value;
                                        break;
                                    case "min":
                                        fd.Min = ity.Value;
                                        break;
                                    case "max":
                                        fd.Max = ity.Value;
                                        break;
                                    case "cost":
                                        fd.Cost = ity.Value;
                                        break;
                                    case "desc":
                                        fd.Description = ity.Value;
                                        break;
                                    case "rqty":
                                        fd.Rqty = ity.Value;
                                        break;
                                    case "msrp":
                                        fd.Msrp = ity.Value;
                                        break;
                                    case "cprice":
                                        fd.Cprice = ity.Value;
                                        break;
                                    case "bin":
                                        fd.Bin = ity.Value;
                                        break;
                                }
                            }

                            // Every parsed entry is logged in full, whatever its kind.
                            var teststring = "NetworkCommon_InventoryCallBack called with PartNumber=" + fd.PartNumber +
                                             " Manufacturer=" + fd.Manufacturer + " FFSource=" + fd.FicheFinderSourceCode +
                                             " Quanity=" + fd.Quanity + " Cost=" + fd.Cost +
                                             " Desc=" + fd.Description +
                                             " Min=" + fd.Min + " Max=" + fd.Max + " OH=" + fd.OnHand + " CPrice=" +
                                             fd.Cprice + " RQTY=" + fd.Rqty + " MSRP=" + fd.Msrp + " BIN=" + fd.Bin;
                            Program.TheMainWindow.TextOut(teststring);

                            if (fichactname == "PickTicket")
                            {
                                pickTickets.Add(fd);
                            }
                            if (fichactname == "StockFile")
                            {
                                nclfd.Add(fd);
                            }
                            if (fichactname == "PriceTape")
                            {
                                priceTapes.Add(fd);
                            }
                        }
                    }
                }

                // The list of PickTicket entries is returned; any exception returns null, which
                // the XDocument overload treats like an empty result.
                return pickTickets;
            }
            catch (Exception ex)
            {
                Program.TheMainWindow.SetText("WebSockets - NetworkCommon:ParseXDocReturnFicheDatas " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Handlers are detached before Shutdown so they no longer run. The field and _connections
        /// are kept, so InitWebSockets can start the same instance again.
        /// </summary>
        public void CloseWebSocket()
        {
            try
            {
                if (_wsserver1 != null)
                {
                    _wsserver1.OnConnected -= wsserver1_OnConnected;
                    _wsserver1.OnWebSocketOpenRequest -= Wsserver1OnOnWebSocketOpenRequest;
                    _wsserver1.OnDisconnected -= Wsserver1OnOnDisconnected;
                    _wsserver1.OnDataIn -= Wsserver1OnOnDataIn;
                    _wsserver1.Shutdown();
                    Program.TheMainWindow.SetText("WebSockets - CloseWebSocket - stoping server");
                }
            }
            catch (IPWorksWSException ex)
            {
                MessageBox.Show(Program.TheMainWindow, ex.Message,
                    MicroficheServer.Properties.Resources.MainWindow_InitCom_Error,
                    MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Each text frame is first offered to the prefixed fiche-data path. Anything else is read
        /// as a JSON command with Command and Value; invalid JSON or a null result is ignored.
        /// </summary>
        private void Wsserver1OnOnDataIn(object sender, WsserverDataInEventArgs e)
        {            
            if (TransfromDx1MicroFicheData(e.Text,e.ConnectionId))
                return;
            Program.TheMainWindow.SetText("WebSockets - Echoing '" + e.Text + "' to client " + e.ConnectionId + ".\r\n");
            Commands commands;
            try
            {
                commands = JsonConvert.DeserializeObject<Commands>(e.Text);
            }
            catch (JsonException)
            {
                return;
            }
            if (commands == null)
            {
                return;
            }
            // Init records Value as this connection's tab name, which makes it a target for
            // WriteFicheDataToDms; an unknown connection id changes nothing.
            if (commands.Command == "Init")
            {
                foreach (ConnectionInformation connectionInformation in _connections)
                {
                    if (connectionInformation.ConnectionId == e.ConnectionId)
                    {
                        connectionInformation.TabName = commands.Value;
                        break;
                    }
                }
            }

            // Value is comma separated: protocol, host, organization id, dealership id and auth.
            // For example "https,host,7,12,abc" splits into five parts. Fewer than five parts are
            // ignored and extra parts are dropped.
            if (commands.Command == "SetupOrgAndDealer")
            {
                string configure = commands.Value;
                string[] protocol = configure.Split(',');
                if (protocol.Length >= 5)
                {
                    Program.TheMainWindow.TextOut("Caldatra Configure");
                    // Only the first four parts are logged; the auth part is shown as **** when it
                    // is present.
                    Program.TheMainWindow.TextOut(string.Join(",", protocol, 0, 4));
                    var dx1Api = new MicroficheServerCommon.Dx1ApiConfigure { Protocol = protocol[0], Host = protocol[1], OrganizationId = protocol[2], DealerShipId = protocol[3], FicheAuth =  protocol[4] };
                    Program.TheMainWindow.SetText("Auth:" + (string.IsNullOrEmpty(dx1Api.FicheAuth) ? string.Empty : "****"));
                    MicroficheServerCommon.Caldatra.SetCurrentDealership(dx1Api);
                }                
            }
            // Replies with the integrations enabled in application settings, in this fixed order.
            if (commands.Command == "FicheList")
            {
                MicroficheConnections microficheConnections = new MicroficheConnections();
                if (MicroficheServer.Properties.Settings.Default.HlsmEnabled)
                {
                    microficheConnections.MicroficheList.Add(Hlsm);
                }

                if (MicroficheServer.Properties.Settings.Default.AriEnabled)
                {
                    microficheConnections.MicroficheList.Add(Ari);
                }

                if (MicroficheServer.Properties.Settings.Default.AriWebEnabled)
                {
                    microficheConnections.MicroficheList.Add(AriWeb);
                }
                if (MicroficheServer.Properties.Settings.Default.HondaCdEnabled)
                {
                    microficheConnections.MicroficheList.Add(HondaIn);
                }
                if (MicroficheServer.Properties.Settings.Default.SnaponDesktopEnabled)
                {
                    microficheConnections.MicroficheList.Add(SnaponDesktop);
                }
                if (MicroficheServer.Properties.Settings.Default.SnaponWebEnabled)
                {
                    microficheConnections.MicroficheList.Add(SnaponWeb);
                }

                string jsonstring = JsonConvert.SerializeObject(microficheConnections);
                if (!string.IsNullOrEmpty(jsonstring))
                {
                    Program.TheMainWindow.TextOut("WebSockets - Sending FicheList to client id "+e.ConnectionId);                    
                    // The reply is not sent now; a one-second timer sends it with a fixed version
                    // prefix, and the return skips the Start check.
                    _timer = new Timer();
                    // version so you know what version of microfiche is posting data to you
                    _timer.Tick += new EventHandler(OnTimedEvent);
                    _timer.Interval = 1000;
                    _timer.Enabled = true;
                    // OnTimedEvent reads this anonymous object through dynamic, so the names
                    // connectionId and returnValue must match there.
                    _timer.Tag = new { connectionId = e.ConnectionId, returnValue = "V20180328:" + jsonstring };
                    _timer.Start();
                    return;
                }

            }

            // Start maps the name to a configured path. A name without a case, such as AriWeb,
            // leaves theprogram empty and does nothing.
            if (commands.Command == "Start")
            {
                var theprogram = string.Empty;
                switch (commands.Value)
                {
                    case Hlsm:
                        theprogram = Program.Hlsmpath;
                        break;
                    case Ari:
                        theprogram = Program.AriPath;
                        break;
                    case SnaponDesktop:
                        theprogram = Program.SnapOnDesktopPath;
                        break;
                    case SnaponWeb:
                        theprogram = Program.SnapOnWebPath;
                        break;
                    case HondaIn:
                        theprogram = Program.HondaPath;
                        break;
                }

                // The web entry is passed straight to Process.Start, which lets the shell open it,
                // and skips the already-running check.
                if (!string.IsNullOrEmpty(theprogram) && commands.Value == SnaponWeb)
                {
                    // navigate to the website on the snapon platform.
                    Process.Start(theprogram);
                }
                else if(!string.IsNullOrEmpty(theprogram))
                {
                    Program.TheMainWindow.TextOut("WebSockets - Call Program " + theprogram);
                    try
                    {
                        // cannot dupe processes
                        var processName = Path.GetFileNameWithoutExtension(theprogram);
                        Process[] localAll = Process.GetProcessesByName(processName);
                        if (localAll.Any())
                        {
                            // its running so don't bother
                            return;
                        }

                        Debug.Assert(theprogram != null, "exepath != null");
                        // The working directory is set to the folder that holds the executable.
                        ProcessStartInfo startInfo = new ProcessStartInfo
                        {
                            FileName = theprogram,
                            WorkingDirectory = Path.GetDirectoryName(theprogram),
                        };
                        string strchk = "WebSockets - Starting program " + startInfo.FileName + " in working directory " +
                                        startInfo.WorkingDirectory;
                        Program.TheMainWindow.TextOut(strchk);
                        Process.Start(startInfo);
                    }
                    catch (System.ComponentModel.Win32Exception win32Exeception)
                    {
                        // A launch failure such as a missing file is shown in a message box whose
                        // caption includes the path.
                        MessageBox.Show(win32Exeception.Message, MicroficheServer.Properties.Resources.DmsListener_ProcessDocument_Cant_start_Process_for_exe_ + theprogram);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the frame was handled here, which stops the command handler; false
        /// passes it on to command parsing. The marker test is a substring check, and Replace
        /// strips every occurrence of it, not only a leading one. For example
        /// 'dx1fichedata:[{"PartNumber":"1","Quanity":"2"}]' leaves a one-line array.
        /// </summary>
        private bool TransfromDx1MicroFicheData(string jsonString, string connectionId)
        {
            var ficheDataString = jsonString;
            if (!ficheDataString.Contains("dx1fichedata:"))
            {
                return false;
            }
            ficheDataString = ficheDataString.Replace("dx1fichedata:", string.Empty);
            Program.TheMainWindow.TextOut("MicroFiche WebSockets - Data in client id " + connectionId);
            IEnumerable<FicheLineDataFromCaldatra> lines;
            try
            {
                lines = JsonConvert.DeserializeObject<IEnumerable<FicheLineDataFromCaldatra>>(ficheDataString);
            }
            catch (JsonException)
            {
                return false;
            }
            if (lines == null)
            {
                return false;
            }           
            var ficheDatas = new List<FicheData>();            
            foreach (var line in lines)
            {
                // Only these six fields carry over; the other FicheData fields stay unset.
                var fiche = new FicheData
                {
                    Cost = line.Cost,
                    Id = line.Id,
                    Manufacturer = line.Manufacturer,
                    PartNumber = line.PartNumber,
                    Quanity = line.Quanity,
                    FicheFinderSourceCode = line.FicheFinderSourceCode
                };
                ficheDatas.Add(fiche);
            }
            Program.TheMainWindow.TextOut("MicroFiche WebSockets - Sending PickTicket to clientid " + connectionId);
            // The sender's id is passed as the caller so a later dialog choice can answer it.
            bool? result = WriteFicheDataToDms(ficheDatas , connectionId);
            if (string.IsNullOrEmpty(connectionId))
            {
                return true;// event socket
            }
            // Null means the tab dialog is open and AskfortabClosed will send the answer.
            if (!result.HasValue)
            {
                return true; // not set yet transfer skipped;
            }
            // bool.ToString gives capitalised "True" or "False", unlike the lowercase text that
            // AskfortabClosed sends.
            var returnvalue = result.Value.ToString();
            // The result goes back through the same one-second timer path as the FicheList reply.
            _timer = new Timer();
            _timer.Tick += new EventHandler(OnTimedEvent);
            _timer.Interval = 1000;
            _timer.Enabled = true;
            _timer.Tag = new { connectionId = connectionId, returnValue = returnvalue };
            Program.TheMainWindow.TextOut("MicroFiche WebSockets - Sending dms send result(" + returnvalue + ") back to CALDATRA Microfiche " + connectionId);
            _timer.Start();
            return true;

        }
        /// <summary>
        /// Tag is read into a local before Dispose. Dynamic binding then resolves connectionId and
        /// returnValue on the anonymous type at run time.
        /// </summary>
        private void OnTimedEvent(object sender, EventArgs e)
        {
            // Each reply has its own timer: the one that ticked is stopped and released.
            var timer = (Timer)sender;
            timer.Stop();

            dynamic d = timer.Tag;
            timer.Dispose();
            try
            {
                _wsserver1.SendText(d.connectionId, d.returnValue);
            }
            catch (IPWorksWSException ex)
            {
                // the client closed before its reply was due
                Program.TheMainWindow.SetText("Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Removes the closed connection. The break right after Remove leaves the loop before the
        /// enumerator sees the changed list, which would otherwise throw InvalidOperationException.
        /// </summary>
        private void Wsserver1OnOnDisconnected(object sender, WsserverDisconnectedEventArgs e)
        {
            Program.TheMainWindow.SetText("WebSockets - Client " + e.ConnectionId + " has disconnected.\r\n");
            foreach (ConnectionInformation connectionInformation in _connections)
            {
                if (connectionInformation.ConnectionId == e.ConnectionId)
                {
                    _connections.Remove(connectionInformation);
                    break;
                }
            }
        }

        /// <summary>
        /// Only logs the remote host of the request and leaves the event arguments unchanged.
        /// </summary>
        private void Wsserver1OnOnWebSocketOpenRequest(object sender, WsserverWebSocketOpenRequestEventArgs e)
        {
            Program.TheMainWindow.SetText("WebSockets - Client " + _wsserver1.Connections[e.ConnectionId].RemoteHost +
                                          " has Open Request.\r\n");
        }

        /// <summary>
        /// Registers each new socket with its id and remote host; it becomes a send target only
        /// after it sends Init.
        /// </summary>
        private void wsserver1_OnConnected(object sender, WsserverConnectedEventArgs e)
        {
            Program.TheMainWindow.SetText("WebSockets - Client " + _wsserver1.Connections[e.ConnectionId].RemoteHost + " has connected.\r\n");

            ConnectionInformation connectionInformation = new ConnectionInformation();
            connectionInformation.ConnectionId = e.ConnectionId;
            connectionInformation.HostAddress = _wsserver1.Connections[e.ConnectionId].RemoteHost;
            _connections.Add(connectionInformation);
        }
    }

    /// <summary>
    /// Shape of one line in the prefixed JSON array. Json.NET fills these string properties by
    /// name, ignoring case, so client keys must match them, including the Quanity spelling.
    /// </summary>
    public class FicheLineDataFromCaldatra
    {
        public string Id { get; set; }
        public string Manufacturer { get; set; }
        public string PartNumber { get; set; }
        public string Quanity { get; set; }
        // ReSharper disable once InconsistentNaming
        public string FicheFinderSourceCode { get; set; }
        public string Cost { get; set; }
    }
}
