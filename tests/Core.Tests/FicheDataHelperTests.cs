/*
 * Checks FicheDataHelper: ProcessDocument turns line-based catalog text into FicheData with a
 * fiche type, a request type and line items, and the Build methods and
 * ConvertFicheDataToFicheDatax turn parsed data back into replies or XML.
 * ProcessMicroficheStockFileAsync looks parts up through an ApiStub named in a dealership file and
 * keeps its answers in a static cache. The cache time lives in a static field, and the stock test
 * changes the process-wide working directory, so the tests in this assembly run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MicroficheServerCore;
using MicroficheServerCore.Enums;
using MicroficheServerCore.Models;
using TestHarness;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Tests
{
    /// <summary>005's parsing, reply forms and five-minute stock cache.</summary>
    public class FicheDataHelperTests
    {
        [Fact]
        public void SnaponInquiryAndPickTicketAreParsed()
        {
            // A "$H" header naming Snap-on and an SE line followed by sI lines give a Snapon
            // stock-file request, with the SE manufacturer paired with each sI part.
            var inquiry = FicheDataHelper.ProcessDocument("$V 2\r\n$H Snap-on PartsManager Pro\r\nSE HON\r\nsI A1\r\nQUIT\r\n");
            Assert.Equal(FicheType.Snapon, inquiry.MicroficheMfg);
            Assert.Equal(FicheData.RequestType.StockFile, inquiry.Request);
            Assert.Equal("HON:A1", string.Join(",", inquiry.LineItems.Select(l => l.Manufacturer + ":" + l.PartNumber)));

            // Each dI starts a new line item and the d-lines after it fill that item: dQ becomes
            // OnOrder and dC becomes Cost. The second item has neither, so it renders as "1:B2::".
            var pick = FicheDataHelper.ProcessDocument("$V 2\n$H MSI\nDH 3\ndI 0\ndM HON\ndP A1\ndQ 2\ndC 1.00\ndI 1\ndP B2\nDONE\nQUIT\n");
            Assert.Equal(FicheData.RequestType.Pickticket, pick.Request);
            Assert.Equal(new[] { "0:A1:2:1.00", "1:B2::" }, pick.LineItems.Select(l => $"{l.Id}:{l.PartNumber}:{l.OnOrder}:{l.Cost}"));
            // A dI with no value does not give an empty item; it throws a plain Exception carrying
            // this message.
            Assert.Equal("InvalidRequestFromSnaponDI", Assert.Throws<Exception>(() => FicheDataHelper.ProcessDocument("$V 2\nDH\ndI \n")).Message);
        }

        [Fact]
        public void Version4IsAriAndItsLinesAreNumbered()
        {
            // "$V 4.0" with no $H header is read as Ari, and the "s*" lines split items, which are
            // numbered "1", "2" in order.
            var data = FicheDataHelper.ProcessDocument("$V 4.0\nSE HON\nsI A1\ns*\nsI B2\ns*\nDONE\n");
            Assert.Equal(FicheType.Ari, data.MicroficheMfg);
            Assert.Equal(new[] { "1", "2" }, data.LineItems.Select(l => l.Id));
        }

        [Fact]
        public void ReplyForms()
        {
            // Only the first part has a dealer cost, so the replies carry an sC line after A1 and
            // none after B2.
            var parts = new List<MicroFichePartsInquiry> { new MicroFichePartsInquiry { PartNumber = "A1", DealerCost = "2" }, new MicroFichePartsInquiry { PartNumber = "B2" } };
            // One SE header for the whole reply.
            Assert.Equal("$V 4.0\r\nSE HON\r\nsI A1\r\nsC 2\r\nsI B2\r\nQUIT\r\n", FicheDataHelper.BuildPartsInquryReturnString(parts, FicheType.Hlsm, "HON"));
            // The Snapon form takes the version as its last argument, ends lines with "\n" rather
            // than "\r\n" and has no SE header.
            Assert.Equal("$V 2\nsI A1\nsC 2\nsI B2\nQUIT\n", FicheDataHelper.BuildPartsInquryReturnString(parts, FicheType.Snapon, "HON", "2"));

            // The request is written in lower case so the next asserts can show the reply
            // upper-casing it.
            var request = FicheDataHelper.ProcessDocument("$V 4.0\nSE hon\nsI a1\n");
            // The manufacturer comes from the parsed request and both values are upper-cased:
            // "hon" becomes "HON" and "a1" becomes "A1".
            Assert.Equal("$V 4.0\r\nSE HON\r\nsI A1\r\nQUIT\r\n", FicheDataHelper.BuildNotfoundStockFile(FicheType.Ari, "a1", request));
            Assert.Equal("$V 2\nsI A1\nQUIT\n", FicheDataHelper.BuildNotfoundStockFile(FicheType.Snapon, "a1", request, "2"));
            // The request argument is required: null throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => FicheDataHelper.BuildNotfoundStockFile(FicheType.Ari, "a1", null));
            // No parts: the not-found form, with the manufacturer in the part's place.
            Assert.Equal("$V 4.0\r\nsI HON\r\nQUIT\r\n", FicheDataHelper.BuildPartsInquryReturnString(new List<MicroFichePartsInquiry>(), FicheType.Ari, "hon"));
        }

        [Fact]
        public void PickTicketsBecomeFicheDatax()
        {
            // A Snap-on pick ticket with one item, with manufacturer, part, quantity and status
            // but no dC cost.
            var data = FicheDataHelper.ProcessDocument("$V 2\n$H MSI\nDH\ndI 1\ndM HON\ndP A1\ndQ 2\ndS OPEN\nDONE\n");
            // The result has a FicheDatax root with a PickTicket element for the item. FF holds
            // the fiche type, and Cost is an empty element because the ticket gave none.
            var xml = FicheDataHelper.ConvertFicheDataToFicheDatax(data);
            Assert.Equal("<FicheDatax><PickTicket><FF>Snapon</FF><Cost /><Id>1</Id><Mfg>HON</Mfg><PN>A1</PN><Qty>2</Qty><Status>OPEN</Status></PickTicket></FicheDatax>",
                xml.ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
        }

        [Fact]
        public void StockLookupIsCachedForFiveMinutes()
        {
            // The lookup finds the dealership file through the working directory, so the test
            // points it at a scratch directory and restores the old one in the finally block.
            var dir = Repo.NewWorkDir();
            var saved = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            try
            {
                var request = FicheDataHelper.ProcessDocument("$V 2\n$H MSI\nSE HON\nsI 11191-HA5-306\nQUIT\n");
                string found;
                using (var api = new ApiStub())
                {
                    // The dealership file directs the lookup to the stub's port, using the stub's
                    // auth value.
                    Repo.WriteDealership(dir, api.Port, ApiStub.Auth);
                    // The method returns the reply string directly. Even for a Snapon request the
                    // reply uses the "$V 4.0" header with "\n" line ends.
                    found = FicheDataHelper.ProcessMicroficheStockFileAsync(request, FicheType.Snapon);
                    Assert.Equal("$V 4.0\nsI 11191-HA5-306\nsB A1\nsO 4\nsZ 1\nsC 3.10\nsD Gasket\nsS 5.99\nsP 5.50\npU EA\nsA ok\nQUIT\n", found);
                    var unknown = FicheDataHelper.ProcessDocument("$V 2\nSE HON\nsI zz-1\n");
                    // A part the service does not know gets the not-found form with its number
                    // upper-cased: "zz-1" becomes "ZZ-1".
                    Assert.Equal("$V 4.0\nsI ZZ-1\nQUIT\n", FicheDataHelper.ProcessMicroficheStockFileAsync(unknown, FicheType.Snapon));
                    // This request has two items, each closed by "s*", and the asserted reply is
                    // only the header and QUIT.
                    Assert.Equal("$V 4.0\nQUIT\n", FicheDataHelper.ProcessMicroficheStockFileAsync(
                        FicheDataHelper.ProcessDocument("$V 2\nSE HON\nsI A\ns*\nsI B\ns*\n"), FicheType.Snapon));
                    // An '&' in the catalog stays in its value.
                    Assert.Equal("$V 4.0\nsI 33-2129\nsO 2\nsD Air filter\nQUIT\n", FicheDataHelper.ProcessMicroficheStockFileAsync(
                        FicheDataHelper.ProcessDocument("$V 2\nSE K&N\nsI 33-2129\n"), FicheType.Snapon));
                }

                // The service is gone: the repeat is answered from the cache.
                Assert.Equal(found, FicheDataHelper.ProcessMicroficheStockFileAsync(request, FicheType.Snapon));

                // Six minutes later the cache has expired and the lookup fails.
                typeof(FicheDataHelper).GetField("_ficheStockFileCreateTime", BindingFlags.NonPublic | BindingFlags.Static)
                    .SetValue(null, (DateTime?)DateTime.Now.AddMinutes(-6));
                // The cache time field was moved six minutes back and the stub is disposed. The
                // entry therefore counts as expired, the lookup cannot reach the service, and the
                // reply falls back to the not-found form.
                Assert.Equal("$V 4.0\nsI 11191-HA5-306\nQUIT\n", FicheDataHelper.ProcessMicroficheStockFileAsync(request, FicheType.Snapon));
            }
            finally
            {
                // Restored even when an assert fails, so other tests in the process do not run in
                // the scratch directory.
                Environment.CurrentDirectory = saved;
            }
        }
    }
}
