/*
 * Runs each built shim under Mono against the parts service from the class fixture. IN and OUT
 * live in a fresh scratch folder whose dealership file points at that service. Each test writes
 * IN, runs the shim and answers any expected message box. It then compares OUT, the bytes received
 * by a listener on port 3500, and whether IN was removed. Tests run one at a time because they
 * share the fixed port 3500.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;
using TestHarness;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Shims.Tests
{
    /// <summary>The shims' jobs, each run as the dealer system runs it: mono SHIM IN OUT.</summary>
    public class ShimJobTests : IClassFixture<ApiStubFixture>
    {
        /// <summary>
        /// Pairs each shim with the FF value expected in every XML record it sends.
        /// </summary>
        public static readonly TheoryData<string, string> Shims = new TheoryData<string, string>
        {
            { Ari, "ARI" },
            { HondaIn, "HondaIn" },
            { QuavoLix, "MIVOLOR" },
        };

        private const string Ari = "001_ARIShim/bin/Debug/ARIShim.exe";
        private const string HondaIn = "003_HondaInShim/bin/Debug/HondaInShim.exe";
        private const string QuavoLix = "002_MicroficheServerCommon/src/QuavoLix/bin/Debug/QuavoLix.exe";

        /// <summary>
        /// Both parts exist in the stub's data; the input uses CRLF, while the expected replies use
        /// LF.
        /// </summary>
        private const string StockInquiry = "$V 4.0\r\nSE HON\r\nsI 11191-HA5-306\r\ns*\r\nsI 90001-KA3-000\r\ns*\r\nQUIT\r\n";

        /// <summary>
        /// Holds a header (HI), a part file record (PI), two stock groups of which only the first
        /// ends with s*, and a pick ticket (DH).
        /// </summary>
        private const string Records = "$V 4.0\nHI 7\nhN Smith\nhS OPEN\nPI 12345\npJ S9\npE 01\npD Widget\npC 4.00\n" +
                                       "SE HON\nsI 999\nsO 3\ns*\nSE HON\nsI 111\nDH 1\ndI 1\ndM HON\ndP 12345\ndQ 2\ndC 5.00\n";

        private readonly ApiStub _api;
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder and dealership
        /// file while the stub is shared.
        /// </summary>
        private readonly string _dir = Repo.NewWorkDir();

        public ShimJobTests(ApiStubFixture fixture)
        {
            _api = fixture.Api;
            Repo.WriteDealership(_dir, _api.Port, ApiStub.Auth);
        }

        private string In => Path.Combine(_dir, "IN");
        private string Out => Path.Combine(_dir, "OUT");

        /// <summary>
        /// IN is rewritten before every run, and the shim receives IN and OUT as its two arguments.
        /// </summary>
        private int Run(string shim, string input, params string[] boxes)
        {
            File.WriteAllText(In, input);
            return MonoRun.Run(Repo.Path(shim), _dir, new[] { In, Out }, boxes);
        }

        [Theory]
        [InlineData(Ari)]
        [InlineData(HondaIn)]
        [InlineData(QuavoLix)]
        public void StockInquiryWritesFoundPartsAndSendsThemTo3500(string shim)
        {
            // Opened before the run so the shim finds port 3500 listening.
            using (var listener = new OneShotListener(3500))
            {
                Run(shim, StockInquiry);
                // Built from the first stub part: sB bin, sO on hand, sZ on order, sC dealer cost,
                // sD description, sS suggested retail, sP customer price, pU unit and sA comments.
                // The second part has only on hand, cost and description, so only those lines
                // appear.
                var expected = "$V 4.0\nsI 11191-HA5-306\nsB A1\nsO 4\nsZ 1\nsC 3.10\nsD Gasket\nsS 5.99\nsP 5.50\npU EA\nsA ok\n" +
                               "sI 90001-KA3-000\nsO 12\nsC 0.50\nsD Bolt\nQUIT\n";
                Assert.Equal(expected, File.ReadAllText(Out));
                Assert.Equal(expected, listener.Text());
                Assert.False(File.Exists(In));
            }
        }

        [Fact]
        public void UnknownPartGivesTheNotFoundFile()
        {
            // The part is upper-cased, and the not-found file holds only the version, one sI line
            // and QUIT.
            Run(Ari, "$V 4.0\nSE HON\nsI zz-404\ns*\nQUIT\n");
            Assert.Equal("$V 4.0\nsI ZZ-404\nQUIT\n", File.ReadAllText(Out));
            Assert.False(File.Exists(In));
        }

        [Fact]
        public void CatalogWithAnAmpersandIsAskedForWhole()
        {
            // Only the K&N entry has on hand 2 and "Air filter", so this reply shows that the
            // lookup matched that catalog.
            Run(QuavoLix, "$V 4.0\nSE K&N\nsI 33-2129\ns*\nQUIT\n");
            Assert.Equal("$V 4.0\nsI 33-2129\nsO 2\nsD Air filter\nQUIT\n", File.ReadAllText(Out));
        }

        [Fact]
        public void ServiceAnswerThatIsNoListGivesTheNotFoundFile()
        {
            // A service that answers with a web page.
            var web = new TcpListener(IPAddress.Loopback, 0);
            web.Start();
            // Reads request lines up to the blank line that ends the headers, then answers with an
            // HTML page of exactly the 20 bytes its Content-Length gives.
            Task.Run(() =>
            {
                using (var client = web.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                {
                    while (reader.ReadLine().Length > 0) { }
                    var answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: 20\r\nConnection: close\r\n\r\n<html>Sign in</html>");
                    client.GetStream().Write(answer, 0, answer.Length);
                }
            });
            // Points the shim at this server instead of the stub.
            Repo.WriteDealership(_dir, ((IPEndPoint)web.LocalEndpoint).Port, ApiStub.Auth);
            using (var listener = new OneShotListener(3500))
            {
                Run(HondaIn, StockInquiry);
                // An answer that is not a parts list gives the not-found form for the first
                // requested part only, both in OUT and on port 3500.
                Assert.Equal("$V 4.0\nsI 11191-HA5-306\nQUIT\n", File.ReadAllText(Out));
                Assert.Equal("$V 4.0\nsI 11191-HA5-306\nQUIT\n", listener.Text());
                Assert.False(File.Exists(In));
            }
            web.Stop();
        }

        [Fact]
        public void WrongFedAuthTellsTheSessionExpiredAndGivesTheNotFoundFile()
        {
            // Any auth other than ApiStub.Auth; the run then requires a box with this title to
            // appear and be closed.
            Repo.WriteDealership(_dir, _api.Port, "stale");
            Run(HondaIn, StockInquiry, "Caldatra Unauthorized Access");
            Assert.Equal("$V 4.0\nsI 11191-HA5-306\nQUIT\n", File.ReadAllText(Out));
        }

        [Theory]
        [MemberData(nameof(Shims))]
        public void RecordsGoTo3500AsFicheDataxXml(string shim, string ficheFinder)
        {
            using (var listener = new OneShotListener(3500))
            {
                Run(shim, Records);
                // Parsed as XML with one child element per record.
                var text = listener.Text();
                Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", text);
                var root = XElement.Parse(text);
                Assert.Equal("FicheDatax", root.Name.LocalName);
                var pick = root.Element("PickTicket");
                Assert.Equal("12345", pick.Element("PN").Value);
                Assert.Equal("2", pick.Element("Qty").Value);
                Assert.Equal("5.00", pick.Element("Cost").Value);
                Assert.Equal("Smith", root.Element("HeaderRecord").Element("Desc").Value);
                Assert.Equal("S9", root.Element("PartFile").Element("SPartNo").Value);
                // Only the stock group holding "s*" is sent.
                Assert.Single(root.Elements("StockFile"));
                Assert.Equal("999", root.Element("StockFile").Element("ID").Value);
                foreach (var record in root.Elements())
                {
                    // Every record, of whatever kind, carries the shim's FF value.
                    Assert.Equal(ficheFinder, record.Element("FF").Value);
                }
                Assert.Equal("$V 4.0\nQUIT\n", File.ReadAllText(Out));
                // The PI record's values 12345, S9, 01, Widget and 4.00 are followed by five empty
                // tab-separated fields. The file name starts with a backslash, as with the
                // dealership file.
                Assert.Equal("12345\tS9\t01\tWidget\t4.00\t\t\t\t\t\n", File.ReadAllText(Path.Combine(_dir, "\\shimpricetape.txt")));
                Assert.False(File.Exists(In));
            }
        }

        [Fact]
        public void CommentLineIsCopiedAndNoXmlIsSent()
        {
            using (var listener = new OneShotListener(3500))
            {
                // The lower-case $c line comes back as $C in OUT.
                Run(QuavoLix, "$V 4.0\nDH 1\ndP 12345\n$T\n$c Call the customer\n");
                Assert.Equal("$V 4.0\n$C Call the customer\nQUIT\n", File.ReadAllText(Out));
                // An empty string rather than null means the shim connected to port 3500 and
                // closed without sending anything.
                Assert.Equal("", listener.Text());
            }
        }

        [Fact]
        public void RecordThatFailsToParseIsReportedAndTheFilesAreClosed()
        {
            using (var listener = new OneShotListener(3500))
            {
                // The line "x" cannot be parsed. A box with this title must appear, OUT keeps only
                // the version line, and IN is still deleted.
                Run(QuavoLix, "$V 4.0\nDH 7\nx\n", "Error in connecting to communication server");
                Assert.Equal("$V 4.0\n", File.ReadAllText(Out));
                Assert.Equal("", listener.Text());
                Assert.False(File.Exists(In));
            }
        }

        [Fact]
        public void RecordsWithNothingOn3500KeepTheInputFile()
        {
            // Nothing listens on port 3500 here, and IN is left in place.
            Run(Ari, Records);
            Assert.Equal("$V 4.0\n", File.ReadAllText(Out));
            Assert.True(File.Exists(In));
        }

        [Theory]
        [InlineData(Ari, "ARIShim Usage Error")]
        [InlineData(HondaIn, "HondaInShim Usage Error")]
        [InlineData(QuavoLix, "QuavoLix Usage Error")]
        public void WrongArgumentCountShowsUsageAndConvertsNothing(string shim, string title)
        {
            File.WriteAllText(In, StockInquiry);
            // With only IN given, the usage box is shown, the exit code is 0, and IN stays while
            // OUT is never created.
            Assert.Equal(0, MonoRun.Run(Repo.Path(shim), _dir, new[] { In }, title));
            Assert.True(File.Exists(In));
            Assert.False(File.Exists(Out));
        }
    }

    /// <summary>
    /// xUnit creates this once for the class, so one stub process serves every test, and disposes
    /// it after them, which kills the stub.
    /// </summary>
    public sealed class ApiStubFixture : System.IDisposable
    {
        public readonly ApiStub Api = new ApiStub();
        public void Dispose() => Api.Dispose();
    }
}
