/*
 * Turns one request file from the DMS into a response for a microfiche program that listens on
 * loopback TCP port 3500. ProcessData reads the whole input once for the debug log and then takes
 * one of two paths. A stock-file request is answered by querying a web parts-inquiry API and
 * sending the stock file built from the reply. Any other input is read line by line: each group
 * that opens with an uppercase letter is turned by one of the Process methods into an XML element,
 * and parts groups are also written to a tab-separated price-tape work file. The collected XML is
 * then sent over the socket, unless a $T line followed by a $c line turned sending off. Inputfile
 * and Outputfile must be set before ProcessData is called.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace MicroficheServerCommon
{
    /// <summary>
    /// Streams and sockets are opened by ProcessData and closed at its end. Fields such as _query
    /// and _netconnected keep their last values between calls, and Dispose releases whatever is
    /// still open.
    /// </summary>
    public class ShimParse : IDisposable
    {
       
        private StreamReader _inputStream;                  // Event Pricetape file from DMS
        private StreamWriter _outputStream;                 // File to Microfiche program Stock file
        private StreamWriter _priceStream;                  // Work file to convert to DMS shim version
        /// <summary>
        /// Root element FicheDatax, created only after the socket connects. Each D and H group adds
        /// one child, each P group adds one, and an S group adds one only when it holds an s* line;
        /// the whole tree is serialized and sent at the end.
        /// </summary>
        private XElement _momentumDmsOutput;                // Output returned value from GM
        /// <summary>
        /// Becomes true when any stock group contains an s* line and is never reset; it is read
        /// through Query.
        /// </summary>
        private bool _query;
        /// <summary>
        /// Set by ConnectSocket; the line-by-line path runs only while it is true.
        /// </summary>
        private bool _netconnected;
        /// <summary>
        /// Connection used by the line-by-line path. _dx1ReaderSocket is a separate connection used
        /// only by the stock-file path, so each path closes its own socket.
        /// </summary>
        private Socket _sock;
        private Socket _dx1ReaderSocket;

        /// <summary>
        /// Compared with "HLSM" to choose the fiche type and the extra HLSM output lines, and
        /// copied into the FF element of every XML record.
        /// </summary>
        private readonly string _ficheFinder;

        #region Dispose Handlers

        /// <summary>
        /// Guards Dispose so the streams and sockets are released at most once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// True once any stock record in the input carried the s* query marker; it can be read
        /// after ProcessData returns.
        /// </summary>
        public bool Query
        {
            get { return _query; }
        }


        /// <summary>
        /// Path of the DMS request file. ProcessData opens it twice, once for logging and once for
        /// parsing, and deletes it after the exchange.
        /// </summary>
        public string Inputfile { get; set; }
        /// <summary>
        /// Path of the response file for the microfiche program; ProcessData overwrites any
        /// existing file.
        /// </summary>
        public string Outputfile { get; set; }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes each non-null stream and socket. Objects already closed by
        /// CloseSocketAndFileStream are disposed again, which has no further effect for streams and
        /// sockets.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _outputStream?.Dispose();
                    _priceStream?.Dispose();
                    _inputStream?.Dispose();
                    _sock?.Dispose();
                    _dx1ReaderSocket?.Dispose();
                   
                }
            }

            // The flag is set even when disposing is false, so any later call does nothing.
            _disposed = true;
        }

        #endregion Dispose Handlers

        /// <summary>
        /// Appends a module line and a message line to shimdebug.txt in the machine-level TEMP
        /// folder. When the file does not exist it is first created with a "Debug Start" line.
        /// Callers that pass null for str get the line "Error " with nothing after it.
        /// </summary>
        private void WriteError(string module, string str)
        {
            // Reads the machine-scoped TEMP variable rather than the current user's, so every
            // process writing here uses the same log path.
            string logfile = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine) + @"\shimdebug.txt";
            if (!File.Exists(logfile))
            {
                using (var sw = File.CreateText(logfile))
                {
                    sw.WriteLine("Debug Start");
                }
            }

            // AppendText writes at the end of the file, so entries from earlier runs are kept.
            using (var logstream = File.AppendText(logfile))
            {
                // Open the file to read from.
                using (var sr = new StreamReader(Inputfile))
                {
                    logstream.WriteLine("Error in " + module);
                    logstream.WriteLine("Error " + str);
                }
            }
        }

        /// <summary>
        /// Only stores the fiche finder; no file or socket is opened until ProcessData runs.
        /// </summary>
        public ShimParse(string ficheFinder)
        {
            _netconnected = false;
            _ficheFinder = ficheFinder;
        }

        // This function uses the native socket class to talk to the microfiche executable.  It adapts the passed
        // in arguments to comply with GM FTB standard.
        public void ProcessData()
        {
            // The method works in three phases. First it opens the files, logs the raw request,
            // and either hands a stock-file request to CreateSocketDx1ToThirdParty or prepares the
            // price-tape work file. Second it connects to the microfiche program. Third it parses
            // the request line by line, sends the collected XML and writes QUIT. A failure in the
            // first phase only shows a message box and leaves the input file in place.
            string strInput = string.Empty;

            try
            {
                // Read the input file from DMS and create the new output file
                _inputStream = new StreamReader(Inputfile);
                // StreamWriter truncates any existing output file, so each run starts a fresh
                // response.
                _outputStream = new StreamWriter(Outputfile);
                strInput = string.Empty;

                // Uses the same debug log as WriteError. This block records the file names and the
                // full request text before any parsing.
                var logfile = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine) + @"\shimdebug.txt";
                if (!File.Exists(logfile))
                {
                    using (var sw = File.CreateText(logfile))
                    {
                        sw.WriteLine("Debug Start");
                    }
                }

                using (var logstream = File.AppendText(logfile))
                {
                    // Open the file to read from.
                    using (var sr = new StreamReader(Inputfile))
                    {
                        logstream.WriteLine("New Transaction\n\n");
                        logstream.WriteLine("Input File Name = " + Inputfile);
                        logstream.WriteLine("Output File Name = " + Outputfile + "\n");
                        // The separate reader reads the whole file without moving _inputStream,
                        // which still starts at the first line for the parsing loop below.
                        strInput = sr.ReadToEnd();
                        logstream.WriteLine(strInput);
                    }
                }

                Logs.Write("strInput: "+ strInput);

                // An empty request skips the stock-file check and goes straight to the
                // line-by-line path.
                if (!string.IsNullOrEmpty(strInput))
                {
                    Logs.ClearLog();
                    Logs.Write("Process ProcessDocument");
                    Logs.Write(strInput);
                    // The parsed request decides the path: only RequestType.StockFile is answered
                    // from the web API, and any other request falls through to the parser below.
                    FicheData inpData = ProcessFicheData.ProcessDocument(strInput);
                    Logs.Write("Data: " + JsonConvert.SerializeObject(inpData));

                    if (inpData.Request == FicheData.RequestType.StockFile)
                    {
                        // Any fiche finder other than "HLSM" gives Caldatra; for example "TNTM"
                        // yields FicheType.Caldatra.
                        var fichetype = FicheType.Caldatra;
                        if (_ficheFinder == "HLSM")
                        {
                            fichetype = FicheType.Hlsm;
                        }
                        else
                        {
                            fichetype = FicheType.Caldatra; // TNTM PARTS Lookup
                        }

                        Logs.Write("CreateSocketDx1ToThirdParty");
                        CreateSocketDx1ToThirdParty(inpData, fichetype);
                        Logs.Write("End CreateSocketDx1ToThirdParty");
                        // Returning here skips the socket connection and the parsing below.
                        // CreateSocketDx1ToThirdParty closes the streams on its normal paths and
                        // deletes the input file in its finally block.
                        return;
                    }
                }

                Logs.Write("Process Shim Parse");
                // Create the file used to establish the price tape
                var pricetapePath = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine) + @"\shimpricetape.txt";
                // Any price tape left by an earlier run is removed, so the work file holds only
                // this request's parts.
                if (File.Exists(pricetapePath))
                    File.Delete(pricetapePath);
                // Must exist before the loop starts, because ProcessParts writes one tab-separated
                // line per parts group to it.
                _priceStream = File.CreateText(pricetapePath);
                // The response begins with the same version header that the input's first line
                // must carry.
                _outputStream.WriteLine("$V 4.0");
            }

            catch (Exception exc)
            {
                // Reached for errors in opening files, logging, parsing the document or anywhere
                // in the stock-file path. No socket is open yet, and the input file is not deleted
                // here.
                MessageBox.Show(exc.Message, "Error opening Inputfile", MessageBoxButtons.OK);
                return;
            }
            //Connect Socket
            ConnectSocket();

            // Without a connection the streams are closed and the method returns before the input
            // file is deleted, so the request file stays in place.
            if (!_netconnected)
            {
                Logs.Write("Socket not connect");
                CloseSocketAndFileStream();
                return;
            }

            // Write to the file using StreamWriter class
            try
            {
                // Cleared when a $T line is followed by a $c line; after that no XML is sent and
                // only an error is logged.
                var pricetape = true;
                if (_netconnected)
                {
                    _momentumDmsOutput = new XElement("FicheDatax");
                    var firstLine = true;
                    // Peek returns -1 at end of file, which ends the loop. The Process methods
                    // advance this same reader through their groups, so this loop only sees the
                    // lines that open a group.
                    while (_inputStream.Peek() > 0)
                    {
                        var record = _inputStream.ReadLine();
                        // An empty line, or a line holding just 0, ends parsing even when more
                        // lines follow.
                        if (string.IsNullOrEmpty(record)) break;
                        if (record.Length == 1 && record[0] == '0') break;   // Termination line is a single digit 0.  End of file.

                        // The first line is only checked, never processed. Any other text there
                        // stops the whole method with a message box before anything is sent.
                        if (firstLine)
                        {
                            firstLine = false;
                            if (record != "$V 4.0")
                            {
                                MessageBox.Show("First Line of input file does not have $V 4.0 has (" + record + ")",
                                    "Error Processing input file");
                                return;
                            }
                            continue;
                        }

                        // Each record is a two-character command, a separator at index 2 and a
                        // value from index 3. For example "PI 12345" gives cmd "PI" and val
                        // "12345", while a record of three characters or fewer gives an empty val.
                        var cmd = record.Substring(0, 2);                // first 1-2 Characters is the command
                        var val = string.Empty;
                        if (record.Length > 3)
                        {
                            val = record.Substring(3, record.Length - 3); // Value of key piece of record - only used for first record/line
                        }
                        XElement xmlOutput;
                        // The first character picks the record type, and the matching Process
                        // method reads that group's lowercase continuation lines itself. A null
                        // result, from an error or from a stock group without s*, adds nothing to
                        // the XML.
                        switch (record[0])
                        {
                            case 'D':
                                xmlOutput = ProcessDetails(cmd, val);
                                if (xmlOutput != null)
                                {
                                    _momentumDmsOutput.Add(xmlOutput);
                                }
                                break;
                            case 'H':
                                xmlOutput = ProcessHeader(cmd, val);
                                if (xmlOutput != null)
                                {
                                    _momentumDmsOutput.Add(xmlOutput);
                                }
                                break;

                            case 'P':
                                xmlOutput = ProcessParts(cmd, val);
                                if (xmlOutput != null)
                                {
                                    _momentumDmsOutput.Add(xmlOutput);
                                }
                                break;

                            case 'S':
                                xmlOutput = ProcessStock(cmd, val);
                                if (xmlOutput != null)
                                {
                                    _momentumDmsOutput.Add(xmlOutput);
                                }
                                break;
                            // Price-tape groups add nothing to the XML. For HLSM each one ends
                            // with a 0 line, written after the SE and sl lines that
                            // ProcessPriceTape writes.
                            case 'T':
                                ProcessPriceTape(cmd, val);
                                if (_ficheFinder == "HLSM")
                                {
                                    _outputStream.WriteLine("0");
                                }
                                break;

                            case '$':
                                // $T is the only $ command acted on. It also consumes the next
                                // line, so the loop never sees that line as a record of its own.
                                if (cmd == "$T")
                                {
                                    // For example, "$T" followed by "$c Bad part" writes "$C Bad
                                    // part" to the output file and turns off sending the XML.
                                    var dcomLine = _inputStream.ReadLine();
                                    if (dcomLine != null && dcomLine.Substring(0, 2) == "$c")
                                    {
                                        var message = dcomLine.Substring(3, dcomLine.Length - 3);
                                        _outputStream.WriteLine("$C {0}", message);
                                        pricetape = false;
                                    }
                                }
                                break;
                            default:    // Do nothing
                                break;
                        }

                    }
                }

                Logs.Write("End to write output file");
                #region Write to MicroFiche

                // When a $c message was relayed, the XML is skipped and only the error log records
                // the fact.
                if (pricetape)
                {
                    var sb = new StringBuilder();
                    var settings = new XmlWriterSettings();
                    Logs.Write("Prepare to write xml");
                    // Default XmlWriterSettings write an XML declaration, and because the target
                    // is a StringBuilder that declaration names utf-16.
                    using (var xwriter = XmlWriter.Create(sb, settings))
                    {
                        // Write the XML to file
                        _momentumDmsOutput.WriteTo(xwriter);
                    }
                    // The declaration is changed to utf-8 so it matches the UTF-8 bytes produced
                    // on the next line.
                    sb.Replace("utf-16", "utf-8");

                    Logs.Write($"XML: {sb}");
                    var msg = Encoding.UTF8.GetBytes(sb.ToString());

                    // The whole document goes out in one Send call with no length prefix or
                    // terminator; CloseSocketAndFileStream closes the socket right after.
                    if (_sock.Send(msg, 0, msg.Length, SocketFlags.None) == -1)
                    {
                        Logs.Write("Send Command failed: Sending Data returned -1");
                        WriteError("ERROR !  -- Send is -1", null);
                        MessageBox.Show("Sending Data returned -1", "Error in connecting to communication server",
                                        MessageBoxButtons.OK);
                    }

                    Logs.Write("Send Command");
                }
                else
                {
                    Logs.Write("ERROR !  -- ProcessData dcom is false");
                    WriteError("ERROR !  -- ProcessData dcom is false", null);
                }
                #endregion
                Logs.Write("Send command completed");

                // QUIT is the last line of the response file. It follows the $V 4.0 header and any
                // HLSM or $C lines written during parsing.
                _outputStream.WriteLine("QUIT");
                // The input reader must be closed before the File.Delete below, because Windows
                // does not delete a file that a reader still has open.
                CloseSocketAndFileStream();
            }

            catch (Exception exc)
            {
                // Errors from parsing, serializing and sending end here. The error is reported,
                // and the request file is then deleted just as after a completed run.
                Logs.Write($"\nError ProcessData: {exc.InnerException}");
                MessageBox.Show(exc.Message, "Error in connecting to communication server", MessageBoxButtons.OK);
                WriteError("ProcessData", exc.Message);
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();

                // We could not complete the request to momentum, so delete the input file to not have
                // a duplicate event as DMS will literally just place the input file at the end of the
                // queue again. The socket and streams are closed first: the input reader still holds
                // the file.
                CloseSocketAndFileStream();
                File.Delete(Inputfile);
            }
            // File.Delete does not throw for a missing file, so this second delete after the catch
            // branch does no harm. On success it removes the processed request.
            File.Delete(Inputfile);
            Logs.Write("Remove Input file");
        }

        /// <summary>
        /// Opens the connection for the line-by-line path and records the result in _netconnected
        /// instead of throwing.
        /// </summary>
        private void ConnectSocket()
        {
            // Create a netsocket and connect
            try
            {
                Logs.Write("Start connect socket");
                _sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Uses the same loopback endpoint as the stock-file path, which opens its own
                // socket to it.
                _sock.Connect(new IPEndPoint(IPAddress.Parse("127.0.0.1"), 3500));
                // Reached only after Connect succeeds, since Connect throws when it fails.
                _netconnected = true;
            }
            catch (Exception exc)
            {
                Logs.Write($"Socket connect failed:{exc.InnerException}");

                _netconnected = false;
            }
        }

        /// <summary>
        /// Closes the response writer, the input reader and the price-tape writer. It also closes
        /// _sock unless closeFileStreamOnly is true; the stock-file path passes true and closes its
        /// own socket itself.
        /// </summary>
        private void CloseSocketAndFileStream(bool closeFileStreamOnly = false)
        {
            if (_sock != null && !closeFileStreamOnly)
            {
                _sock.Close();
            }
            if (_outputStream != null)
            {
                _outputStream.Flush();
                _outputStream.Close();
            }
            // Closing the reader releases the input file so it can be deleted.
            _inputStream?.Close();
            _priceStream?.Close();
        }

        
        private MicroFichePartsInquiry ConvertResultFromCaldatra(string result)
        {
            try
            {
                if (string.IsNullOrEmpty(result))
                {
                    return null;
                }

                var json = JsonConvert.DeserializeObject<MicroFichePartsInquiry>(result);
             
                return json;
            }
            catch (Exception exception)
            {
                Logs.Write("ValidateResultFromCaldatra Error: " + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Turns the API reply into a list. An empty or null reply gives an empty list, and a reply
        /// that is not a JSON array of inquiries is logged and gives null; the caller treats both
        /// as no parts found.
        /// </summary>
        private IList<MicroFichePartsInquiry> ConvertResultFromDx1ToList(string result)
        {
            try
            {
                if (string.IsNullOrEmpty(result))
                {
                    return new List<MicroFichePartsInquiry>();
                }

                // A JSON literal null also deserializes to null here, which the caller handles the
                // same way as a parse failure.
                var json = JsonConvert.DeserializeObject<IList<MicroFichePartsInquiry>>(result) ;
                return json;
            }
            catch (Exception exception)
            {
                Logs.Write("ValidateResultFromCaldatra Error: " + exception.Message);
                return null;
            }
        }

        

        /// <summary>
        /// Calls the parts-inquiry web API for all requested part numbers in a single GET and
        /// returns the raw reply text. On any HTTP failure or timeout it returns an empty string,
        /// which the caller turns into a not-found stock file.
        /// </summary>
        private string GetDx1Information(FicheData inpData, FicheType type, string manufacturer)
        {
            // Dealership settings supply the protocol, host, organization, dealership and the
            // FedAuth cookie value. An exception thrown here is not caught inside this method.
            var dealershipInfo = Dx1Configure.GetCurrentDealership();
            // The protocol is joined to the host with "//", so its value must already end in a
            // colon for the base address to be well formed.
            var baseUrl = dealershipInfo.Protocol + "//" + dealershipInfo.Host;
            var orgId = dealershipInfo.OrganizationId;
            var dealerId = dealershipInfo.DealerShipId;
            // Part numbers travel in one parameter, separated by |. For example A1 and B 2 become
            // A1|B 2, which is sent escaped as A1%7CB%202.
            var partNos = string.Join("|", inpData.LineItems.Select(p => p.PartNumber));

            var microFicheApi = "/api/PartsMicroficheFinder/GetMicrofichePartsInquiryMultiple";
            // Each value is URL encoded, so '&', '#' or '+' in it cannot end it or add a parameter.
            var parameter = new[]
            {
                "organizationId=" + Uri.EscapeDataString(orgId ?? string.Empty),
                "dealershipId=" + Uri.EscapeDataString(dealerId ?? string.Empty),
                "catalogCodeValue=" + Uri.EscapeDataString(manufacturer),
                $"ficheFinderSourceCode={type}",
                "partNumber=" + Uri.EscapeDataString(partNos)
            };

            // The parameters are joined with &. ficheFinderSourceCode carries the enum member
            // name, for example Hlsm or Caldatra, without escaping.
            var url = baseUrl + microFicheApi + "?" + string.Join("&", parameter);
            Logs.Write("URL: " + url);
            // Only whether the auth value exists is logged, never the value itself.
            Logs.Write("Auth: " + (string.IsNullOrEmpty(dealershipInfo.FicheAuth) ? "missing" : "present"));

            var cookie = new CookieContainer();
            // The FedAuth cookie is tied to the request address, so the handler sends it with this
            // GET.
            cookie.Add(new Uri(url), new Cookie("FedAuth", dealershipInfo.FicheAuth));

            using (var handler = new HttpClientHandler())
            {
                handler.CookieContainer = cookie;
                using (var client = new HttpClient(handler))
                {
                    try
                    {
                        // Requests that take longer than 20 seconds are cancelled and handled by
                        // the catch below.
                        client.Timeout = TimeSpan.FromSeconds(20);
                        // The async call runs on a thread-pool thread before Result blocks on it,
                        // so the wait does not depend on a continuation that needs the calling UI
                        // thread's synchronization context. Failures arrive as an
                        // AggregateException whose InnerException holds the HTTP error.
                        var result = Task.Run(() => client.GetStringAsync(new Uri(url))).Result;

                        Logs.Write("Caldatra Result:" + result);
                        return result;
                    }
                    catch (Exception exception)
                    {
                        Logs.Write($"Call Caldatra Error: {exception.InnerException}");
                        // A 401 reply shows up as Unauthorized in the inner exception text, which
                        // triggers the session-expired message. Other errors are only logged.
                        if (exception.InnerException != null &&
                            exception.InnerException.ToString().IndexOf("Unauthorized", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            System.Windows.Forms.MessageBox.Show("Your Session is expired. " +
                               "You need to re-enter your login information or refresh Caldatra web application.",
                               "Caldatra Unauthorized Access", System.Windows.Forms.MessageBoxButtons.OK);
                        }

                        // An empty result means no data, and ConvertResultFromDx1ToList turns it
                        // into an empty list.
                        return string.Empty;
                    }
                   
                }
            }

        }

        #region Fiche Functions


        #region Query Tape

        /// <summary>
        /// Answers a stock-file request without the line-by-line parser. It queries the web API,
        /// builds either a stock file or a not-found stock file, writes it to the response file and
        /// sends the same text over a new loopback connection. All exceptions are swallowed, and
        /// the finally block deletes the input file.
        /// </summary>
        private void CreateSocketDx1ToThirdParty(FicheData inpData, FicheType type)
        {
            try
            {
                var manufacturer = string.Empty;
                // Only the first line item that has a manufacturer counts, and its value is used
                // for the whole request. When no item has one, the catalog code stays empty.
                var firstLineItem = inpData.LineItems.FirstOrDefault(o => !string.IsNullOrEmpty(o.Manufacturer));
                if (firstLineItem != null)
                {
                    manufacturer = firstLineItem.Manufacturer;
                }


                var dx1Result = string.Empty;
                var stockFile = string.Empty;
              

                #region GET system memory path

                // A failure reading dealership settings or building the request leaves dx1Result
                // empty, so the request is answered as not found.
                try
                {

                    Logs.Write("** Call Caldatra **");
                    dx1Result = GetDx1Information(inpData, type, manufacturer);

                    Logs.Write("Result:");
                    Logs.Write(dx1Result);
                    Logs.Write("** End Call Caldatra **");
                }
                catch
                {
                    // ignored
                }

                #endregion

                #region convert From Caldatra

                // An empty dx1Result becomes an empty list at this step.
                var fichedata = ConvertResultFromDx1ToList(dx1Result);

                // A reply that is not a JSON list gives null, and is answered like no parts found.
                if (fichedata != null && fichedata.Any())
                {
                    // Found parts are formatted for version 4.0, using the manufacturer taken from
                    // the first line item that has one.
                    stockFile = CreateStockFile(fichedata.ToList(), manufacturer, type);
                }
                else
                {
                    // The not-found reply names the first non-empty part number, or an empty
                    // string when no line item has one.
                    var firstLine = inpData.LineItems.FirstOrDefault(o => !string.IsNullOrEmpty(o.PartNumber));
                    var firstPartNumber = firstLine != null ? firstLine.PartNumber : string.Empty;
                    stockFile = CreateNotFoundStockFile(type, firstPartNumber, inpData);
                }

                Logs.Write(" *** StockFile *** ");
                Logs.Write(stockFile);
                // The stock file is written to the response file before any connection is tried,
                // so it is on disk even when the connection fails.
                _outputStream.Write(stockFile);

                #endregion convert From Caldatra

                #region Create Socket

                //Create the socket for send the result of fiche to third party (Microfiche.exe)
                _dx1ReaderSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    // Connects to the same loopback port 3500 as ConnectSocket, but through a
                    // separate socket field so this path does not touch _sock.
                    _dx1ReaderSocket.Connect(new IPEndPoint(IPAddress.Parse("127.0.0.1"), 3500));
                    Logs.Write(" *** Caldatra Socket Connected *** ");
                }
                catch (Exception e)
                {
                    Logs.Write(" *** No Connect Sub Socket *** ");
                    Logs.Write($" Error: {e.InnerException}");
                    // When the connection fails, the streams are closed and the request is
                    // deleted. The finally block deletes it again, which does nothing once the
                    // file is gone.
                    CloseSocketAndFileStream(true);
                    File.Delete(Inputfile);
                    return;
                }

                #endregion Create Socket

                #region Socket Send and close

                try
                {
                    var message = new StringBuilder();
                    message.Append(stockFile);

                    var msg = Encoding.UTF8.GetBytes(message.ToString());
                    Logs.Write(" *** Socket Send *** ");
                    // The stock file text is sent once as UTF-8 bytes, and any send exception is
                    // swallowed by the catch below.
                    if (_dx1ReaderSocket.Send(msg, 0, msg.Length, SocketFlags.None) == -1)
                    {
                        Logs.Write("Error in connecting to communication server");
                        MessageBox.Show("Sending Data returned -1", "Error in connecting to communication server",
                            MessageBoxButtons.OK);
                    }
                }
                catch
                {
                    // ignored
                }

                Logs.Write("Socket Sent");

                // The streams are closed with closeFileStreamOnly set to true, and the separate
                // socket is closed just after.
                CloseSocketAndFileStream(true);

                if (_dx1ReaderSocket != null)
                {
                    _dx1ReaderSocket.Close();
                    Logs.Write("Close Socket");
                }
                Logs.Write("*** CloseSocketAndFileStream *** ");

                #endregion
            }
            catch
            {
                // ignored
            }
            finally
            {
                // Runs on every path, including the early return after a failed connect and any
                // swallowed exception.
                File.Delete(Inputfile);
            }
        }

        #region Create StockFile

        /// <summary>
        /// Hands the formatting of found parts to ProcessFicheData and passes version 4.0 to match
        /// the response header.
        /// </summary>
        private string CreateStockFile(List<MicroFichePartsInquiry> fichedata, string manufacturer, FicheType type)
        {
            return ProcessFicheData.BuildPartsInquryReturnString(fichedata, type, manufacturer, "4.0");

        }

        /// <summary>
        /// Builds the reply used when the web API returned nothing usable. It names one part number
        /// and passes the whole request along.
        /// </summary>
        private string CreateNotFoundStockFile(FicheType type, string partnumber, FicheData ficheData)
        {
            return ProcessFicheData.BuildNotfoundStockFile(type, partnumber, ficheData, "4.0");
        }
        #endregion

        #endregion Query Tape

        #region Shim Functions

        /// <summary>
        /// Builds a PickTicket element from a D group. Each following line that starts with a
        /// lowercase d sets one field, and the group ends at the first line that starts with
        /// anything else.
        /// </summary>
        private XElement ProcessDetails(string cmd, string val)
        {
            string cost = string.Empty, header = string.Empty, id = string.Empty, mfg = string.Empty, partno = string.Empty,
                        qty = string.Empty, status = string.Empty;

            try
            {
                // DI on the opening line gives the first id, and a later dI line replaces it.
                if (cmd == "DI") id = val;
                // Peek returns the next character without consuming it, so the line that ends the
                // group is left for ProcessData's loop.
                while (_inputStream.Peek() == 'd')
                {
                    var record = _inputStream.ReadLine();
                    // A later duplicate line, such as a second dQ, overwrites the earlier value,
                    // and unknown codes are ignored.
                    var command = record != null ? record.Substring(0, 2) : string.Empty;
                    var value = string.Empty;
                    if (record != null && record.Length > 3)
                    {
                        value = record.Substring(3, record.Length - 3); // Value of key piece of record - only used for first record/line

                    }
                    switch (command)
                    {
                        case "dC":
                            cost = value;
                            break;

                        case "dH":
                            header = value;
                            break;

                        case "dI":
                            id = value;
                            break;

                        case "dM":
                            mfg = value;
                            break;

                        case "dP":
                            partno = value;
                            break;

                        case "dQ":
                            qty = value;
                            break;

                        case "dS":
                            status = value;
                            break;
                    }
                }

                // Fields that never receive a value stay as empty strings, so every PickTicket has
                // the same child elements in the same order.
                var xmlOutput = new XElement("PickTicket",
                                            new XElement("Cost", cost),
                                            new XElement("Header", header),
                                            new XElement("Id", id),
                                            new XElement("Mfg", mfg),
                                            new XElement("PN", partno),
                                            new XElement("Qty", qty),
                                            new XElement("Status", status),
                                            new XElement("FF", _ficheFinder));
                return xmlOutput;
            }

            catch (Exception exc)
            {
                // Errors are logged to shimdebug.txt and return null, so ProcessData adds nothing
                // for this group but keeps parsing the lines that follow.
                WriteError("ProcessData", exc.Message);
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                return null;
            }
        }

        /// <summary>
        /// Builds a HeaderRecord from an H group. HI on the opening line sets the id, and lines
        /// starting with h set the id (hI), description (hN) and status (hS).
        /// </summary>
        private XElement ProcessHeader(string cmd, string val)
        {
            string id = string.Empty, description = string.Empty, status = string.Empty;

            try
            {
                if (cmd == "HI") id = val;
                while (_inputStream.Peek() == 'h')
                {
                    var record = _inputStream.ReadLine();
                    var command = string.Empty;
                    if (record != null)
                        command = record.Substring(0, 2);        // first 1-2 Characters is the command
                    var value = string.Empty;
                    if (record != null && record.Length > 3)
                    {
                        value = record.Substring(3, record.Length - 3); // Value of key piece of record - only used for first record/line
                    }
                    // An hI line replaces the id taken from the opening HI line, and unknown codes
                    // are skipped.
                    switch (command)
                    {
                        case "hI":
                            id = value;
                            break;

                        case "hN":
                            description = value;
                            break;

                        case "hS":
                            status = value;
                            break;
                    }
                }
                var xmlOutput = new XElement("HeaderRecord",
                                            new XElement("ID", id),
                                            new XElement("Desc", description),
                                            new XElement("Status", status),
                                            new XElement("FF", _ficheFinder));
                return xmlOutput;
            }
            catch (Exception exc)
            {
                WriteError("ProcessData", exc.Message);
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                return null;
            }
        }

        /// <summary>
        /// Builds a PartFile element from a P group and also appends one line to the price-tape
        /// work file. PE on the opening line gives the manufacturer, PI gives the part number, and
        /// lines starting with p fill in or replace the fields.
        /// </summary>
        private XElement ProcessParts(string cmd, string val)
        {
            string cost = string.Empty, newpartnumber = string.Empty, desc = string.Empty, lastpurchase = string.Empty,
                mfg = string.Empty, oldpartno = string.Empty, pricetape = string.Empty, msrp = string.Empty, partno = string.Empty,
                retailvalue = string.Empty, salesunits = string.Empty, weight = string.Empty;
            try
            {
                if (cmd == "PE") mfg = val;
                if (cmd == "PI") partno = val;
                // Only lines starting with a lowercase p are read here; codes such as pF, pG and
                // pK are read and dropped.
                while (_inputStream.Peek() == 'p')
                {
                    var record = _inputStream.ReadLine();
                    var command = string.Empty;
                    if (record != null)
                        command = record.Substring(0, 2);        // first 1-2 Characters is the command
                    var value = string.Empty;
                    if (record != null && record.Length > 3)
                    {
                        value = record.Substring(3, record.Length - 3); // Value of key piece of record - only used for first record/line
                    }
                    switch (command)
                    {
                        case "pC":
                            cost = value;
                            break;

                        case "pD":
                            desc = value;
                            break;

                        case "pE":
                            mfg = value;
                            break;

                        case "pF":
                            break;

                        case "pG":
                            break;

                        case "pH":
                            break;

                        case "pI":
                        case "PI":
                            partno = value;
                            break;

                        case "PJ":
                        case "pJ":
                            pricetape = value;
                            break;

                        case "pK":
                            break;

                        case "pL":
                            lastpurchase = value;
                            break;

                        case "pR":
                            retailvalue = value;
                            break;

                        case "pS":
                            msrp = value;
                            break;

                        case "pT":
                            break;

                        case "pU":
                            salesunits = value;
                            break;

                        case "pV":
                            break;

                        case "pW":
                            weight = value;
                            break;

                        case "pX":
                            break;

                        case "pY":
                            newpartnumber = value;
                            break;

                        case "pZ":
                            oldpartno = value;
                            break;
                    }
                }

                // The price-tape line has ten tab-separated fields. For example, PI 123 with pC
                // 4.50 and nothing else gives 123, four tabs, 4.50 and then five tabs, because the
                // pJ value, manufacturer and description come between part number and cost. Last
                // purchase and retail value are not written to this line.
                _priceStream.WriteLine(partno + "\t" +
                                      pricetape + "\t" +
                                      mfg + "\t" +
                                      desc + "\t" +
                                      cost + "\t" +
                                      msrp + "\t" +
                                      salesunits + "\t" +
                                      weight + "\t" +
                                      newpartnumber + "\t" +
                                      oldpartno);

                // The pJ value is sent as SPartNo, while LPurchase and RetValue appear only in the
                // XML.
                var xmlOutput = new XElement("PartFile",
                                            new XElement("Cost", cost),
                                            new XElement("Desc", desc),
                                            new XElement("MFG", mfg),
                                            new XElement("PPartNo", partno),
                                            new XElement("SPartNo", pricetape),
                                            new XElement("LPurchase", lastpurchase),
                                            new XElement("RetValue", retailvalue),
                                            new XElement("MSRP", msrp),
                                            new XElement("SalesUnits", salesunits),
                                            new XElement("Weight", weight),
                                            new XElement("NewPN", newpartnumber),
                                            new XElement("OldPN", oldpartno),
                                            new XElement("FF", _ficheFinder));

                return xmlOutput;
            }
            catch (Exception exc)
            {
                WriteError("ProcessData", exc.Message);
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                return null;
            }
        }

        /// <summary>
        /// Reads an S group into a StockFile element but returns it only when the group contains an
        /// s* line. Otherwise the group is consumed and null is returned, so ProcessData adds
        /// nothing.
        /// </summary>
        private XElement ProcessStock(string cmd, string val)
        {
            string bin = string.Empty, cost = string.Empty, desc = string.Empty, mfg = string.Empty, id = string.Empty,
                minimum = string.Empty, onhand = string.Empty, price = string.Empty, reservedqty = string.Empty, msrp = string.Empty, status = string.Empty,
                suppression = string.Empty, query = "False";
            try
            {
                if (cmd == "SE") mfg = val;
                while (_inputStream.Peek() == 's')
                {
                    var record = _inputStream.ReadLine();
                    var command = string.Empty;
                    if (record != null)
                        command = record.Substring(0, 2);        // first 1-2 Characters is the command
                    var value = string.Empty;
                    if (record != null && record.Length > 3)
                    {
                        value = record.Substring(3, record.Length - 3); // Value of key piece of record - only used for first record/line
                    }
                    switch (command)
                    {
                        // The s* marker also sets _query, which stays true for later groups and
                        // later calls.
                        case "s*":
                            _query = true;
                            query = "True";
                            break;

                        case "sA":
                            break;

                        case "sB":
                            bin = value;
                            break;

                        case "sC":
                            cost = value;
                            break;

                        case "sD":
                            desc = value;
                            break;

                        case "sE":
                            mfg = value;
                            break;

                        case "sF":
                            break;

                        case "sG":
                            break;

                        case "sH":
                            break;

                        case "sI":
                            id = value;
                            break;

                        case "sJ":
                            break;

                        case "sK":
                            break;

                        case "sL":
                            break;

                        case "sM":
                            minimum = value;
                            break;

                        case "sN":
                            break;

                        case "sO":
                            onhand = value;
                            break;

                        case "sP":
                            price = value;
                            break;

                        case "sQ":
                            break;

                        case "sR":
                            reservedqty = value;
                            break;

                        case "sS":
                            msrp = value;
                            break;

                        case "sT":
                            break;

                        case "sU":
                            suppression = value;
                            break;
                    }
                }
                var xmlOutput = new XElement("StockFile",
                                            new XElement("Query", query),
                                            new XElement("Bin", bin),
                                            new XElement("Cost", cost),
                                            new XElement("Desc", desc),
                                            new XElement("MFG", mfg),
                                            new XElement("ID", id),
                                            new XElement("Min", minimum),
                                            new XElement("OH", onhand),
                                            new XElement("CPrice", price),
                                            new XElement("RQTY", reservedqty),
                                            new XElement("MSRP", msrp),
                                            new XElement("Suppression", suppression),
                                            new XElement("FF", _ficheFinder));

                // For example, a group made of SE with sO 5 and no s* line returns null. Adding an
                // s* line makes the same group return a StockFile with Query True and OH 5.
                if (query == "True") return xmlOutput;
                return null;
            }
            catch (Exception exc)
            {
                WriteError("ProcessData", exc.Message);
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                return null;
            }
        }

        /// <summary>
        /// This function handles the price tape in a response.  Each record has 1 line of Price Tape output
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="val"></param>
        private void ProcessPriceTape(string cmd, string val)
        {
            // Reads a T group, where TE on the opening line or a tE line gives the manufacturer.
            // For HLSM it writes "SE <manufacturer>" and "sl <part number>" to the response file,
            // and ProcessData then adds a 0 line; other fiche finders write nothing.
            string chainId = string.Empty, cost = string.Empty, desc = string.Empty, mfg = string.Empty, partno = string.Empty, pricetape = string.Empty;
            List<RequestInfo> lookupList = new List<RequestInfo>();
            try
            {
                if (cmd == "TE") mfg = val; // Reserve manufacturer to use if needed
                // Reading continues while the next line starts with a lowercase t, leaving the
                // next group's opening line for ProcessData.
                while (_inputStream.Peek() == 't')
                {
                    var record = _inputStream.ReadLine();
                    var command = string.Empty;
                    if (record != null)
                        command = record.Substring(0, 2);        // first 1-2 Characters is the command
                    var value = string.Empty;
                    if (record != null && record.Length > 3)
                    {
                        value = record.Substring(3, record.Length - 3); // Value of key piece of record - only used for first record/line
                    }
                    switch (command)
                    {
                        case "tC":
                            chainId = value;
                            break;

                        case "tD":
                            desc = value;
                            break;

                        case "tE":
                            mfg = value;
                            break;

                        case "tI":
                            partno = value;
                            break;

                        case "tS":
                            cost = value;
                            break;

                        case "tZ":
                            pricetape = value;
                            break;
                    }
                }

                var tapelookup =  new RequestInfo
                {
                    CatalogCodeValue = _ficheFinder,
                    FicheFinderSourceCode = mfg,
                    ManufacturerCode = "11191-HA5-306",
                    Qty = "1"
                };

                lookupList.Add(tapelookup);

                // For example, HLSM with TE ABC and tI 123 writes SE ABC, then sl 123, and then
                // the caller's 0.
                if (_ficheFinder == "HLSM")
                {
                    _outputStream.WriteLine("SE {0}", mfg);
                    _outputStream.WriteLine("sl {0}", partno);
                }

                // Debug.WriteLine is compiled only into builds that define DEBUG, so release
                // builds skip this trace.
                System.Diagnostics.Debug.WriteLine(chainId + desc + mfg + partno + cost + pricetape);
            }
            catch (Exception exc)
            {
                WriteError("ProcessData", exc.Message);
                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
            }
        }

        #endregion Shim Functions

        #region Get Data

        private List<ReturnInfo> GetDataFromDms(List<RequestInfo> request)
        {
            return null;
        }

        #endregion Get Data

        #endregion Fiche Functions
    }
}
