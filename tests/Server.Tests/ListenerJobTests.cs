/*
 * Runs the listener jobs against the single server started by the ServerApp fixture, over three
 * channels: the WebSocket port 5655 used by dealer web apps, the shim port 3500 that ARIShim.exe
 * reaches, and the Snap-on desktop port saved by J2. Results are read from the main window's trace
 * lines, the dealership file and each client's ClientLog. The K names run after the J jobs under
 * the ByName orderer, and open tabs, settings and the stub API carry from one test to the next.
 * For that reason each test closes the tabs it opens, and K6 disposes the API only once the
 * earlier jobs no longer need it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using App.Values;
using MicroficheServer;
using MicroficheServer.Properties;
using Newtonsoft.Json.Linq;
using TestHarness;
using Xunit;

namespace Server.Tests
{
    /// <summary>The listeners' jobs (K1..K6), run after the start jobs on the same server.</summary>
    public partial class ServerJobTests
    {
        /// <summary>
        /// An ARI-format pick ticket with one item, fed to the shim in K4 and K7. Its fields come
        /// back in the forwarded JSON.
        /// </summary>
        private const string PickTicketInput = "$V 4.0\nDH 7\ndI 1\ndM HON\ndP 12345\ndQ 2\ndC 5.00\n";

        /// <summary>
        /// A dealer web app: a WebSocket client over TLS. A named tab is returned once the server has
        /// read it, with the connection id the server gave it.
        /// </summary>
        private (WebSocketClient Client, ClientLog Log, string Id) WebApp(string tab = null)
        {
            var log = new ClientLog();
            var client = new WebSocketClient(log, null);
            client.ConnectTo("wss://127.0.0.1:5655/");
            // With no tab name, no Init is sent, so the server holds the connection without a tab
            // name. K4 relies on this for its last case.
            if (tab == null) return (client, log, null);
            var init = "{\"Command\":\"Init\",\"Value\":\"" + tab + "\"}";
            var echo = "Echoing '" + init + "' to client ";
            // The echo text is counted before sending, so a matching line left over from an
            // earlier tab with the same name does not end the wait.
            var before = app.Lines().Count(l => l.Contains(echo));
            client.SendText(init);
            ServerApp.WaitFor(() => app.Lines().Count(l => l.Contains(echo)) > before, "the tab " + tab);
            var line = app.Lines().Last(l => l.Contains(echo));
            // The id is the text after the echo prefix on the newest matching line, with the line
            // end and the closing period trimmed.
            return (client, log, line.Substring(line.IndexOf(echo) + echo.Length).TrimEnd('\r', '\n', '.'));
        }

        /// <summary>Closes a tab and waits until the server has dropped it: it hears of a close only after answering it.</summary>
        private void CloseTab((WebSocketClient Client, ClientLog Log, string Id) web)
        {
            web.Client.Disconnect();
            // Waits for the server's line naming this id. If a test went on first, the server
            // could still route data to the closed tab.
            ServerApp.WaitFor(() => app.HasLine("Client " + web.Id + " has disconnected."), "the server to drop the tab");
        }

        /// <summary>The dealership file; empty while the server has deleted it to write it again.</summary>
        private string Dealership()
        {
            try
            {
                return File.ReadAllText(Path.Combine(app.WorkDir, "\\CurrentDealership.txt"));
            }
            catch (FileNotFoundException)
            {
                // Returning an empty string lets WaitFor keep polling through the moment the file
                // is missing.
                return "";
            }
        }

        private void RunShim(string input)
        {
            // Writes the input to IN in the server's work directory and runs ARIShim.exe under
            // Mono with the IN and OUT paths. The server then hears of the ticket through its shim
            // listener.
            var inFile = Path.Combine(app.WorkDir, "IN");
            File.WriteAllText(inFile, input);
            MonoRun.Run(Repo.Path("001_ARIShim/bin/Debug/ARIShim.exe"), app.WorkDir, new[] { inFile, Path.Combine(app.WorkDir, "OUT") });
        }

        /// <summary>
        /// Replies start with "DataIn 1 " followed by a JSON array, and the tests check its first
        /// object.
        /// </summary>
        private static JObject PickTicket(string dataIn) => (JObject)JArray.Parse(dataIn.Substring("DataIn 1 ".Length))[0];

        [Fact]
        public void K1_SetupOrgAndDealerWritesTheDealershipFile()
        {
            var web = WebApp();
            // The Value is split on commas into protocol, host with port, org, dealer and auth.
            // These come back in the file as Protocol, Host, DealerShipId and FicheAuth.
            web.Client.SendText("{\"Command\":\"SetupOrgAndDealer\",\"Value\":\"http:,127.0.0.1:" + app.Api.Port + ",org9,dealer9," + ApiStub.Auth + "\"}");
            ServerApp.WaitFor(() => Dealership().Contains("org9"), "the dealership file");
            var saved = JObject.Parse(Dealership());
            Assert.Equal("http:", (string)saved["Protocol"]);
            Assert.Equal("127.0.0.1:" + app.Api.Port, (string)saved["Host"]);
            Assert.Equal("dealer9", (string)saved["DealerShipId"]);
            Assert.Equal(ApiStub.Auth, (string)saved["FicheAuth"]);

            // A Value with only three fields does not replace the file, as the Contains("org9")
            // check below shows.
            web.Client.SendText("{\"Command\":\"SetupOrgAndDealer\",\"Value\":\"http:,elsewhere,org0\"}");
            // Text that is no command leaves the link open.
            web.Client.SendText("not a command");
            // The JSON literal null is also taken without closing the link.
            web.Client.SendText("null");
            web.Client.SendText("{\"Command\":\"Init\",\"Value\":\"after\"}");
            // The echo of this later Init shows that the link stayed open and that the server
            // reached the commands sent before it.
            ServerApp.WaitFor(() => app.HasLine("Echoing '{\"Command\":\"Init\",\"Value\":\"after\"}'"), "the next command");
            Assert.Contains("org9", Dealership());
            web.Client.Disconnect();
        }

        [Fact]
        public void K2_FicheListAnswersWithTheEnabledCatalogsASecondLater()
        {
            var web = WebApp("Tab A");
            var asked = DateTime.Now;
            web.Client.SendText("{\"Command\":\"FicheList\"}");
            web.Client.SendText("{\"Command\":\"FicheList\"}");
            var answer = web.Log.WaitFor("DataIn");
            // An answer is expected after about one second, and 0.9 gives the timer some slack.
            Assert.True(DateTime.Now - asked > TimeSpan.FromSeconds(0.9));
            // Only HLSM and the Snap-on catalog are listed because J2 enabled just those two.
            Assert.Equal("DataIn 1 V20180328:{\"MicroficheList\":[\"HLSM\",\"Snap-on Parts Manager Pro\"]}", answer);
            // Each request is answered once.
            Assert.Equal(answer, web.Log.WaitFor("DataIn"));
            // No third DataIn may come within two seconds, so two requests give exactly two
            // answers.
            Assert.Throws<TimeoutException>(() => web.Log.WaitFor("DataIn", 2));
            web.Client.Disconnect();
        }

        [Fact]
        public void K3_StartRunsTheCatalogProgramOnce()
        {
            var web = WebApp();
            try
            {
                // Start runs the gcc-built hlsm, which sleeps 30 seconds, from the path J2 saved,
                // so the process is still running when it is counted.
                web.Client.SendText("{\"Command\":\"Start\",\"Value\":\"HLSM\"}");
                ServerApp.WaitFor(() => Process.GetProcessesByName("hlsm").Length == 1, "the program");
                web.Client.SendText("{\"Command\":\"Start\",\"Value\":\"HLSM\"}");
                // The Init acts as a marker: once its echo appears, the second Start has been
                // handled, and the count below shows it launched nothing.
                web.Client.SendText("{\"Command\":\"Init\",\"Value\":\"after start\"}");
                ServerApp.WaitFor(() => app.HasLine("after start"), "the next command");
                Assert.Single(Process.GetProcessesByName("hlsm"));

                web.Client.SendText("{\"Command\":\"Start\",\"Value\":\"ARI Parts Smart - Desktop\"}");
                // The fixture set the ARI path to a file that does not exist, so the server shows
                // a message box with this text, and the test closes it.
                Assert.True(MonoRun.CloseWindow(Resources.DmsListener_ProcessDocument_Cant_start_Process_for_exe_ + "/nonexistent/ARI.exe", 20));
            }
            finally
            {
                // Kills hlsm even on failure, so a leftover process cannot skew a later count.
                foreach (var p in Process.GetProcessesByName("hlsm")) p.Kill();
                web.Client.Disconnect();
            }
        }

        [Fact]
        public void K4_ShimPickTicketsGoToTheTabOrTheChosenTab()
        {
            var a = WebApp("Tab A");
            RunShim(PickTicketInput);

            var ticket = PickTicket(a.Log.WaitFor("DataIn"));
            Assert.Equal("12345", (string)ticket["PartNumber"]);
            Assert.Equal("HON", (string)ticket["Manufacturer"]);
            // The key is spelled "Quanity", as the server writes it.
            Assert.Equal("2", (string)ticket["Quanity"]);
            Assert.Equal("5.00", (string)ticket["Cost"]);
            Assert.Equal("ARI", (string)ticket["FicheFinderSourceCode"]);

            // Two tabs: the user chooses Tab B.
            var b = WebApp("Tab B");
            // With two named tabs the server cannot pick one, so it opens the ChooseTabOfDms
            // dialog.
            RunShim(PickTicketInput);
            ServerApp.WaitFor(() => app.OpenForm<ChooseTabOfDms>() != null, "the tab choice");
            app.Ui(() =>
            {
                var choose = app.OpenForm<ChooseTabOfDms>();
                var tabs = ServerApp.Field<ListBox>(choose, "_tabs");
                // The choice is made in the dialog's private _tabs list by TabName, and its accept
                // button is clicked on the UI thread.
                tabs.SelectedItem = tabs.Items.Cast<ConnectionInformation>().First(c => c.TabName == "Tab B");
                ((Button)choose.AcceptButton).PerformClick();
            });
            Assert.Equal("12345", (string)PickTicket(b.Log.WaitFor("DataIn"))["PartNumber"]);
            // Both tabs are closed so the next case has only a client with no tab name.
            CloseTab(a);
            CloseTab(b);

            // A client with no tab: the window says so.
            var c2 = WebApp();
            RunShim(PickTicketInput);
            // With only an unnamed client open, the ticket goes to no tab and the window prints
            // this line.
            ServerApp.WaitFor(() => app.HasLine("A CALDATRA Web has been disconnected from the server."), "the window's line");
            c2.Client.Disconnect();
        }

        [Fact]
        public void K5_Dx1FicheDataGoesToTheTabAndTheSenderHearsTheResult()
        {
            var tab = WebApp("Tab D");
            var sender = WebApp();
            const string lines = "dx1fichedata:[{\"Id\":\"1\",\"Manufacturer\":\"HON\",\"PartNumber\":\"90001-KA3-000\",\"Quanity\":\"3\",\"FicheFinderSourceCode\":\"CALDATRA\",\"Cost\":\"0.50\"}]";
            var sent = DateTime.Now;
            // A client with no tab sends the dx1fichedata prefix followed by a JSON array of
            // items, and the server sends them on to the named tab.
            sender.Client.SendText(lines);
            var ticket = PickTicket(tab.Log.WaitFor("DataIn"));
            Assert.Equal("90001-KA3-000", (string)ticket["PartNumber"]);
            Assert.Equal("3", (string)ticket["Quanity"]);
            // The sender hears "True" once the tab has the data, after at least about a second.
            Assert.Equal("DataIn 1 True", sender.Log.WaitFor("DataIn"));
            Assert.True(DateTime.Now - sent > TimeSpan.FromSeconds(0.9));

            CloseTab(tab);
            sender.Client.SendText(lines);
            // With the tab closed there is nowhere to deliver, so the sender hears "False".
            Assert.Equal("DataIn 1 False", sender.Log.WaitFor("DataIn"));
            sender.Client.Disconnect();
        }

        [Fact]
        public void K6_CatalogPortAnswersInquiriesAndForwardsPickTickets()
        {
            // Starts the Snap-on listener on the UI thread on the port J2 saved.
            app.Ui(() => app.Window.Sol.Start(Settings.Default.SnaponDesktopPort));
            var tab = WebApp("Tab F");
            using (var catalog = new TcpClient("127.0.0.1", int.Parse(Settings.Default.SnaponDesktopPort)))
            {
                var stream = catalog.GetStream();
                string Ask(params string[] pieces)
                {
                    foreach (var piece in pieces)
                    {
                        var bytes = Encoding.UTF8.GetBytes(piece);
                        stream.Write(bytes, 0, bytes.Length);
                        // Each piece is written after a 100 ms pause, so a request can arrive
                        // split across reads.
                        System.Threading.Thread.Sleep(100);
                    }
                    var answer = new StringBuilder();
                    int b;
                    while (!answer.ToString().EndsWith("QUIT\n") && (b = stream.ReadByte()) >= 0) answer.Append((char)b);
                    return answer.ToString();
                }

                // A request that fails (an empty dI) is answered by nothing, and the next one starts afresh.
                using (var failing = new TcpClient("127.0.0.1", int.Parse(Settings.Default.SnaponDesktopPort)))
                {
                    var bad = Encoding.UTF8.GetBytes("$V 2\n$H Snap-on Parts Manager Pro\nDH 7\ndI \nQUIT\n");
                    failing.GetStream().Write(bad, 0, bad.Length);
                    // An empty dI makes the server close the connection without a reply, so
                    // ReadByte returns -1 at once.
                    Assert.Equal(-1, failing.GetStream().ReadByte());
                }
                const string found = "$V 4.0\nsI 11191-HA5-306\nsB A1\nsO 4\nsZ 1\nsC 3.10\nsD Gasket\nsS 5.99\nsP 5.50\npU EA\nsA ok\nQUIT\n";
                // The request is split after the SE line and is still answered as one whole
                // request.
                Assert.Equal(found, Ask("$V 2\n$H Snap-on Parts Manager Pro\nSE HON\n", "sI 11191-HA5-306\nQUIT\n"));
                Assert.Equal("$V 4.0\nsI ZZ-1\nQUIT\n", Ask("$V 2\n$H Snap-on Parts Manager Pro\nSE HON\nsI zz-1\nQUIT\n"));
                // Within five minutes the repeat is answered from the cache, with the service gone.
                app.Api.Dispose();
                Assert.Equal(found, Ask("$V 2\n$H Snap-on Parts Manager Pro\nSE HON\nsI 11191-HA5-306\nQUIT\n"));

                // A pick ticket on this port is answered with a bare "$V 2" reply and sent on to
                // the tab, with Snapon as its source code.
                Assert.Equal("$V 2\nQUIT\n", Ask("$V 2\n$H Snap-on Parts Manager Pro\nDH 7\ndI 1\ndM HON\ndP 12345\ndQ 2\nDONE\nQUIT\n"));
                var ticket = PickTicket(tab.Log.WaitFor("DataIn"));
                Assert.Equal("12345", (string)ticket["PartNumber"]);
                Assert.Equal("Snapon", (string)ticket["FicheFinderSourceCode"]);
            }
            tab.Client.Disconnect();
        }

        [Fact]
        public void K7_ShortShimReplyAfterAnXmlMessageLeavesTheListenerRunning()
        {
            // A not-found stock reply with no part is shorter than the "</FicheDatax>" end tag, and
            // a declaration with no root tag after it is shorter than the declaration and the tag.
            foreach (var text in new[] { "$V 4.0\nQUIT\n", "<?xml version=\"1.0\" encoding=\"utf-8\"?><a/>" })
            {
                // Connects as the shim would and sends a text too short for the server's end-tag
                // or declaration checks. The server closes the link, so Read returns 0.
                using (var shim = new TcpClient("127.0.0.1", 3500))
                {
                    var reply = Encoding.UTF8.GetBytes(text);
                    shim.GetStream().Write(reply, 0, reply.Length);
                    Assert.Equal(0, shim.GetStream().Read(new byte[1], 0, 1));
                }
            }
            var received = app.Lines().Count(l => l.Contains("Shim Received: {<?xml"));
            // A real shim run after the short replies still gets a "Shim Received" line, which
            // shows the listener kept running.
            RunShim(PickTicketInput);
            ServerApp.WaitFor(() => app.Lines().Count(l => l.Contains("Shim Received: {<?xml")) > received, "the next shim message");

            // A document without the declaration is read once, as it came.
            var tab = WebApp("Tab G");
            using (var shim = new TcpClient("127.0.0.1", 3500))
            {
                // The XML has no declaration. Its single PickTicket reaches the tab with the PN
                // value as PartNumber.
                var xml = Encoding.UTF8.GetBytes("<FicheDatax><PickTicket><PN>777</PN></PickTicket></FicheDatax>");
                shim.GetStream().Write(xml, 0, xml.Length);
                Assert.Equal("777", (string)PickTicket(tab.Log.WaitFor("DataIn"))["PartNumber"]);
            }
            CloseTab(tab);
            // The listener is waiting for its next client again.
            ServerApp.WaitFor(() => app.Lines().Count(l => l == "Shim Client issue AcceptAsync") > app.Lines().Count(l => l.StartsWith("OnAcceptCompleted")), "the listener");
        }
    }
}
