/*
 * Feeds raw request text to ProcessFicheData.ProcessDocument and checks the manufacturer type,
 * request kind, status and numbered line items it reports. It then checks the exact reply text
 * that the reply builders produce for found and missing parts. Line endings, upper-casing, and
 * which fields or SE lines appear are all compared character for character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MicroficheServerCommon;
using Xunit;

namespace Shims.Tests
{
    /// <summary>The request parsing and reply forms that the shims' stock path rests on.</summary>
    public class ProcessFicheDataTests
    {
        [Fact]
        public void SnaponPickTicketWithZeroBasedIdsKeepsEveryLine()
        {
            // The "$H Snap-on ..." header gives Snapon. Each dI starts a line item that the
            // following dM, dP, dQ and dC fill, so the second item, with only dP, keeps an empty
            // manufacturer, count and cost.
            var data = ProcessFicheData.ProcessDocument(
                "$V 2\n$H Snap-on PartsManager Pro\nDH 5\ndI 0\ndM HON\ndP A1\ndQ 2\ndC 1.50\ndI 1\ndP B2\ndS OPEN\nDONE\nQUIT\n");
            Assert.Equal(FicheType.Snapon, data.MicroficheMfg);
            Assert.Equal(FicheData.RequestType.Pickticket, data.Request);
            Assert.Equal("OPEN", data.Status);
            Assert.Equal(new[] { "0:A1:HON:2:1.50", "1:B2:::" },
                data.LineItems.Select(l => $"{l.Id}:{l.PartNumber}:{l.Manufacturer}:{l.OnOrder}:{l.Cost}"));
        }

        [Fact]
        public void OneBasedIdsAndDoneWithoutQuit()
        {
            // An "$H MSI" header is also read as Snapon, and the ids are kept as written rather
            // than renumbered.
            var data = ProcessFicheData.ProcessDocument("$V 2\n$H MSI\nDH\ndI 1\ndP A1\ndI 2\ndP B2\nDONE\n");
            Assert.Equal(FicheType.Snapon, data.MicroficheMfg);
            Assert.Equal(new[] { "1", "2" }, data.LineItems.Select(l => l.Id));
        }

        [Fact]
        public void EmptyDiAbortsTheParse()
        {
            var ex = Assert.Throws<Exception>(() => ProcessFicheData.ProcessDocument("$V 2\nDH\ndI\ndP A1\nDONE\n"));
            Assert.Equal("InvalidRequestFromSnaponDI", ex.Message);
        }

        [Fact]
        public void StockInquiryNumbersItsLinesAndDoneAddsNoneTwice()
        {
            // With no $H line, version 4.0 gives Hlsm. Ids 1 and 2 come from order, and the second
            // item has no manufacturer, so an SE value does not carry over to later sI lines.
            var data = ProcessFicheData.ProcessDocument("$V 4.0\r\nSE HON\r\nsI A1\r\ns*\r\nsI B2\r\ns*\r\nDONE\nQUIT\r\n");
            Assert.Equal(FicheType.Hlsm, data.MicroficheMfg);
            Assert.Equal(FicheData.RequestType.StockFile, data.Request);
            Assert.Equal(new[] { "1:A1:HON", "2:B2:" }, data.LineItems.Select(l => $"{l.Id}:{l.PartNumber}:{l.Manufacturer}"));
        }

        [Fact]
        public void LaterSeLineTurnsAPickTicketIntoAStockInquiry()
        {
            // Whichever of SE and DH comes last decides the request type.
            Assert.Equal(FicheData.RequestType.StockFile, ProcessFicheData.ProcessDocument("$V 4.0\nDH 1\nSE HON\nsI A1\n").Request);
            Assert.Equal(FicheData.RequestType.Pickticket, ProcessFicheData.ProcessDocument("$V 4.0\nSE HON\nDH 1\ndP A1\n").Request);
        }

        [Fact]
        public void FoundReplyForAriAndHlsmUsesCrlfAndAnSeLinePerPart()
        {
            var parts = new List<MicroFichePartsInquiry>
            {
                new MicroFichePartsInquiry { PartNumber = "A1", BinLocation = "B", QuantyOnHand = "1" },
                new MicroFichePartsInquiry { PartNumber = "B2", Comments = "c" },
            };
            // Ari uses CRLF and repeats SE before each part, while Snapon version 2 uses LF with
            // no SE lines. Empty fields get no line, so B2 shows only sI and sA.
            Assert.Equal("$V 4.0\r\nSE HON\r\nsI A1\r\nsB B\r\nsO 1\r\nSE HON\r\nsI B2\r\nsA c\r\nQUIT\r\n",
                ProcessFicheData.BuildPartsInquryReturnString(parts, FicheType.Ari, "HON"));
            Assert.Equal("$V 2\nsI A1\nsB B\nsO 1\nsI B2\nsA c\nQUIT\n",
                ProcessFicheData.BuildPartsInquryReturnString(parts, FicheType.Snapon, "HON", "2"));
        }

        [Fact]
        public void NotFoundReplyEchoesThePartAndOnlyAriTheManufacturer()
        {
            // Lower-case input is upper-cased in the replies. Ari adds an SE line and Hlsm only an
            // sI line, while an empty part leaves just the version and QUIT.
            var request = ProcessFicheData.ProcessDocument("$V 4.0\nSE hon\nsI a1\ns*\n");
            Assert.Equal("$V 4.0\r\nSE HON\r\nsI A1\r\nQUIT\r\n", ProcessFicheData.BuildNotfoundStockFile(FicheType.Ari, "a1", request));
            Assert.Equal("$V 4.0\r\nsI A1\r\nQUIT\r\n", ProcessFicheData.BuildNotfoundStockFile(FicheType.Hlsm, "a1", request));
            Assert.Equal("$V 4.0\nQUIT\n", ProcessFicheData.BuildNotfoundStockFile(FicheType.Caldatra, "", request));
            // An empty list is answered with the not-found form.
            Assert.Equal("$V 4.0\nsI HON\nQUIT\n",
                ProcessFicheData.BuildPartsInquryReturnString(new List<MicroFichePartsInquiry>(), FicheType.Caldatra, "hon"));
        }
    }
}
