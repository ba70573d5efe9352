/*
 * Turns fiche request text into structured data, answers single-part stock queries from a remote
 * parts API, and writes replies as tagged text lines that end in QUIT. ProcessDocument parses the
 * raw request into a FicheData. That result can go to ProcessMicroficheStockFileAsync, which takes
 * exactly one line item, or to ConvertFicheDataToFicheDatax, which emits XML.
 * ProcessMicroficheStockFileAsync first checks a static in-memory cache (the list plus one shared
 * timestamp, used by every call in the process). On a miss it calls GetDx1Information, which reads
 * connection settings through Dx1Configure, and then formats the result with the Build methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MicroficheServerCore.Enums;
using MicroficheServerCore.Models;
using Newtonsoft.Json;
using System.Xml.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace MicroficheServerCore
{
    /// <summary>
    /// Fiche Data Helper
    /// </summary>
    public static class FicheDataHelper
    {
        /// <summary>
        /// MicroficheCacheTime
        /// </summary>
        private const int MicroficheCacheTime = 5;

        /// <summary>
        /// _fiche stock file data list
        /// </summary>
        private static List<FicheStockFileData> _ficheStockFileDataList;

        /// <summary>
        /// _fiche stock file create time
        /// </summary>
        private static DateTime? _ficheStockFileCreateTime;

        /// <summary>
        /// Build Parts Inqury Return String
        /// </summary>
        /// <param name="lineItems">line item</param>
        /// <param name="ficheType">Fiche Type</param>
        /// <param name="manufacturer">manufacturer</param>
        /// <param name="version">Version Number</param>
        /// <returns>parts inqury data string</returns>
        public static string BuildPartsInquryReturnString(List<MicroFichePartsInquiry> lineItems, FicheType ficheType, string manufacturer = "", string version = "4.0")
        {
            // if not found
            if (lineItems == null || lineItems.Count == 0)
            {
                // The manufacturer goes into the part number slot here. With an empty LineItems
                // list no SE line can be written, so a non-empty manufacturer comes out as an
                // uppercased sI line, and an empty one gives just "$V 4.0" and QUIT.
                return BuildNotfoundStockFile(ficheType, manufacturer, new FicheData { LineItems = new List<FicheLineData>() }, version);
            }

            // Ari and Hlsm replies use CRLF line endings and every other fiche type uses LF. The
            // same rule is repeated in BuildNotfoundStockFile.
            string splitString = "\n";
            if (ficheType == FicheType.Ari || ficheType == FicheType.Hlsm)
            {
                splitString = "\r\n";
            }

            StringBuilder result = new StringBuilder();
            // Each record is a two-letter tag, a space, then the value. With the default version
            // the header is "$V 4.0" followed by the separator.
            result.Append("$V ");
            result.Append(version + splitString);
            // Only Ari and Hlsm replies carry an SE manufacturer line after the version header.
            if (ficheType == FicheType.Ari || ficheType == FicheType.Hlsm)
            {
                result.Append("SE ");
                result.Append(manufacturer + splitString);
            }

            // Found things to show
            foreach (var line in lineItems)
            {
                // Each part opens with an sI line, and every optional field after it is written
                // only when non-empty. For example, part "123" with bin "A1" and no other data
                // gives "sI 123", "sB A1".
                result.Append("sI ");
                result.Append(line.PartNumber + splitString);

                if (!string.IsNullOrEmpty(line.BinLocation))
                {
                    result.Append("sB ");
                    result.Append(line.BinLocation + splitString);
                }

                if (!string.IsNullOrEmpty(line.QuantyOnHand))
                {
                    result.Append("sO ");
                    result.Append(line.QuantyOnHand + splitString);
                }

                if (!string.IsNullOrEmpty(line.QuantityOnOrder))
                {
                    result.Append("sZ ");
                    result.Append(line.QuantityOnOrder + splitString);
                }

                if (!string.IsNullOrEmpty(line.DealerCost))
                {
                    result.Append("sC ");
                    result.Append(line.DealerCost + splitString);
                }

                if (!string.IsNullOrEmpty(line.Description))
                {
                    result.Append("sD ");
                    result.Append(line.Description + splitString);
                }

                if (!string.IsNullOrEmpty(line.SuggestRetailPrice))
                {
                    result.Append("sS ");
                    result.Append(line.SuggestRetailPrice + splitString);
                }

                if (!string.IsNullOrEmpty(line.CustomerPrice))
                {
                    result.Append("sP ");
                    result.Append(line.CustomerPrice + splitString);
                }

                // Unit of measure is the one field whose tag starts with "p" rather than "s".
                if (!string.IsNullOrEmpty(line.UnitOfMeasure))
                {
                    result.Append("pU ");
                    result.Append(line.UnitOfMeasure + splitString);
                }

                if (!string.IsNullOrEmpty(line.Comments))
                {
                    result.Append("sA ");
                    result.Append(line.Comments + splitString);
                }
            }

            // QUIT ends every reply, even one with no part lines.
            result.Append("QUIT" + splitString);
            return result.ToString();
        }

        /// <summary>
        /// Build Not found Stock File
        /// </summary>
        /// <param name="ficheType">fiche Type</param>
        /// <param name="partnumber">parnumber</param>
        /// <param name="ficheDataIn">fiche Data In</param>
        /// <param name="version">version number</param>
        /// <returns>stock file</returns>
        /// <exception cref="ArgumentNullException">The manufacturer file is mandatory.</exception>
        public static string BuildNotfoundStockFile(FicheType ficheType, string partnumber, FicheData ficheDataIn, string version = "4.0")
        {
            // Only ficheDataIn is checked; a null or empty partnumber is allowed and leaves out
            // the part line.
            if (ficheDataIn == null)
            {
                throw new ArgumentNullException("ficheDataIn");
            }
            string splitString = "\n";
            if (ficheType == FicheType.Ari || ficheType == FicheType.Hlsm)
            {
                splitString = "\r\n";
            }

            // Specify header data
            string result = "$V " + version + splitString;
            // With no part number the reply is only the header and QUIT, for example "$V
            // 4.0\nQUIT\n" for Snapon.
            if (!string.IsNullOrEmpty(partnumber))
            {
                // Unlike BuildPartsInquryReturnString, only Ari adds SE here, and it takes the
                // manufacturer from the first request line, uppercased.
                if (ficheType == FicheType.Ari)
                {
                    var line = ficheDataIn.LineItems.FirstOrDefault();
                    if (line != null && !string.IsNullOrEmpty(line.Manufacturer))
                    {
                        result = result + "SE " + line.Manufacturer.ToUpper() + splitString;
                    }
                }

                // The part number is echoed uppercased whatever case the request used.
                result = result + "sI " + partnumber.ToUpper() + splitString;
            }

            result = result + "QUIT" + splitString;

            return result;
        }

        /// <summary>
        /// Create Stock File
        /// </summary>
        /// <param name="result">result info</param>
        /// <param name="manufacturer">manufacturer</param>
        /// <param name="type">fiche type</param>
        /// <returns>stock file</returns>
        private static string CreateStockFile(MicroFichePartsInquiry result, string manufacturer, FicheType type)
        {
            // A single inquiry is wrapped in a one-element list so the shared formatter can be
            // reused with version fixed at "4.0".
            var resultStr = new List<MicroFichePartsInquiry>() { result };
            return BuildPartsInquryReturnString(resultStr, type, manufacturer, "4.0");
        }

        /// <summary>
        /// Creates the notfound file return stirng.
        /// </summary>
        /// <param name="type">Fiche Type</param>
        /// <param name="partnumber">Partnumber</param>
        /// <param name="ficheData">Fiche data</param>
        /// <returns>return stirng data.</returns>
        public static string CreateNotFoundStockFile(FicheType type, string partnumber, FicheData ficheData)
        {
            // Always builds a version "4.0" reply.
            return BuildNotfoundStockFile(type, partnumber, ficheData, "4.0");
        }

        /// <summary>
        /// Processes the microfiche stock file.
        /// </summary>
        /// <param name="ficheinfo">The ficheinfo.</param>
        /// <param name="type">The type.</param>
        /// <returns>returns the string.</returns>
        public static string ProcessMicroficheStockFileAsync(FicheData ficheinfo, FicheType type)
        {
            // Any exception in the body, including a null ficheinfo or a failure to read the
            // settings file in GetDx1Information, ends at the outer catch as a not-found reply
            // without a part line.
            try
            {
                // if multiple line then split into multiple files not supported
                if (ficheinfo.LineItems.Count != 1)
                {
                    return CreateNotFoundStockFile(type, null, ficheinfo);
                }

                var stockFileQuery = ficheinfo.LineItems.First();

                // check local cache
                if (_ficheStockFileDataList != null)
                {
                    // The lookup compares manufacturer and part number with ordinal,
                    // case-sensitive equality and takes the earliest matching entry.
                    var stockData = _ficheStockFileDataList.FirstOrDefault(o => o.Mfg == stockFileQuery.Manufacturer && o.Partnumber == stockFileQuery.PartNumber);
                    if (stockData != null)
                    {
                        // if the data is still in cache, then return the data
                        if (_ficheStockFileCreateTime.HasValue && (DateTime.Now - _ficheStockFileCreateTime.Value).TotalMinutes < MicroficheCacheTime)
                        {
                            if (stockData.IsFound)
                            {
                                return CreateStockFile(stockData.Data, stockFileQuery.Manufacturer, type);
                            }

                            // A cached miss answers with not-found without calling the API again.
                            return CreateNotFoundStockFile(type, stockData.Partnumber, ficheinfo);
                        }

                        // if time has expired then reset the data
                        _ficheStockFileDataList = new List<FicheStockFileData>();
                        _ficheStockFileCreateTime = DateTime.Now;
                    }
                }
                else
                {
                    // The first call in the process creates the cache.
                    _ficheStockFileDataList = new List<FicheStockFileData>();
                    _ficheStockFileCreateTime = DateTime.Now;
                }

                // An empty string stands for any HTTP failure or timeout in GetDx1Information.
                string dx1Result = GetDx1Information(ficheinfo, type);
                if (string.IsNullOrEmpty(dx1Result))
                {
                    return CreateNotFoundStockFile(type, stockFileQuery.PartNumber, ficheinfo);
                }

                // use try catch to prevent invalid JSON data.
                MicroFichePartsInquiry inquiry;
                // A body that is not valid JSON for the model gives a not-found reply instead of
                // an exception.
                try
                {
                    inquiry = JsonConvert.DeserializeObject<MicroFichePartsInquiry>(dx1Result);
                }
                catch (Exception)
                {
                    return CreateNotFoundStockFile(type, stockFileQuery.PartNumber, ficheinfo);
                }

                // A JSON body of literal null deserializes to null.
                if (inquiry == null)
                {
                    return CreateNotFoundStockFile(type, stockFileQuery.PartNumber, ficheinfo);
                }

                if (!inquiry.IsFound)
                {
                    // save the not found result in local cache when a found entry exists
                    if (_ficheStockFileDataList.Any(o => o.Mfg == stockFileQuery.Manufacturer && o.Partnumber == stockFileQuery.PartNumber && o.IsFound))
                    {
                        var stockInfo = new FicheStockFileData()
                        {
                            Mfg = stockFileQuery.Manufacturer,
                            Sourcecode = type.ToString(),
                            Partnumber = stockFileQuery.PartNumber,
                            Data = inquiry,
                            IsFound = false
                        };
                        _ficheStockFileDataList.Add(stockInfo);
                        _ficheStockFileCreateTime = DateTime.Now;
                    }

                    return CreateNotFoundStockFile(type, stockFileQuery.PartNumber, ficheinfo);
                }
                else
                {
                    // found, so save it in local cache
                    var stockInfo = new FicheStockFileData()
                    {
                        Mfg = stockFileQuery.Manufacturer,
                        Sourcecode = type.ToString(),
                        Partnumber = stockFileQuery.PartNumber,
                        Data = inquiry,
                        IsFound = true
                    };
                    // Found results are always cached and refresh the shared timestamp.
                    _ficheStockFileDataList.Add(stockInfo);
                    _ficheStockFileCreateTime = DateTime.Now;
                }

                // The SE line uses the manufacturer from the request, not anything returned by the
                // API.
                return CreateStockFile(inquiry, stockFileQuery.Manufacturer, type);
            }
            catch (Exception)
            {
                return CreateNotFoundStockFile(type, null, ficheinfo);
            }
        }

        /// <summary>
        /// Gets the CALDATRA information.
        /// </summary>
        /// <param name="inpData">The inpData object.</param>
        /// <param name="type">The requested type.</param>
        /// <returns>returns the CALDATRA Information.</returns>
        private static string GetDx1Information(FicheData inpData, FicheType type)
        {
            // Settings are read from disk on every call. Exceptions here are not caught in this
            // method and reach the caller's outer catch.
            Dx1ApiConfigure current = Dx1Configure.GetCurrentDealership();
            string url = current.Protocol + "//" + current.Host;
            string organizationId = current.OrganizationId;
            string dealershipId = current.DealerShipId;
            string partnumber = string.Empty;
            string catalogCodeValue = string.Empty;
            string urlPath = "/api/PartsMicroficheFinder/GetMicrofichePartsInquiry";

            // Uses the first line item with a part number. If there is none, partNumber and
            // catalogCodeValue stay empty strings.
            var firstLineItem = inpData.LineItems.FirstOrDefault(o => !string.IsNullOrEmpty(o.PartNumber));
            if (firstLineItem != null)
            {
                partnumber = firstLineItem.PartNumber;
                catalogCodeValue = firstLineItem.Manufacturer;
            }

            // The values are URL encoded, so characters such as '&' or spaces stay inside their
            // value. The fiche type is sent by its enum name, for example "Ari".
            string[] args =
            {
                "organizationId=" + Uri.EscapeDataString(organizationId ?? string.Empty),
                "dealershipId=" + Uri.EscapeDataString(dealershipId ?? string.Empty),
                "catalogCodeValue=" + Uri.EscapeDataString(catalogCodeValue ?? string.Empty),
                string.Format("ficheFinderSourceCode={0}", type),
                "partNumber=" + Uri.EscapeDataString(partnumber)
            };
            // For example:
            // ".../GetMicrofichePartsInquiry?organizationId=o&dealershipId=d&catalogCodeValue=HON&ficheFinderSourceCode=Ari&partNumber=A%20B".
            url = url + urlPath + "?" + string.Join("&", args);

            // Setup the cookie for the authnetication
            CookieContainer cookieContainer = new CookieContainer();
            // The FedAuth cookie is scoped to the request URL's host, so the handler sends it only
            // on this call.
            cookieContainer.Add(new Uri(url), new Cookie("FedAuth", current.FicheAuth));
            using (HttpClientHandler handler = new HttpClientHandler())
            {
                ////Use the cookieconatiner that was configured above.
                handler.CookieContainer = cookieContainer;
                // A new handler and client are created and disposed on every lookup.
                using (HttpClient client = new HttpClient(handler))
                {
                    // GetStringAsync throws on a non-success status or a timeout, and .Result
                    // wraps that in an AggregateException. Both are caught and become an empty
                    // string. The caller's thread blocks for up to 20 seconds.
                    try
                    {
                        //// Timeout is = 20 seconds
                        client.Timeout = TimeSpan.FromSeconds(20);
                        ////Switch the process to a background thread to perform the webtask call
                        string response = Task.Run(() => client.GetStringAsync(new Uri(url))).Result;
                       return response;
                    }
                    catch (Exception)
                    {
                        return string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Processes the document.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>returns the formatted document.</returns>
        /// <exception cref="System.ArgumentNullException">data</exception>
        /// <exception cref="System.Exception">InvalidRequestFromSnaponDI</exception>
        public static FicheData ProcessDocument(string data)
        {
            // A null document throws, while an empty string gives a FicheData with no line items.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Lines are split on LF only; a trailing CR is stripped later from the contents.
            string[] lines = data.Split('\n');

            FicheData result = new FicheData();
            result.LineItems = new List<FicheLineData>();
            FicheLineData item = new FicheLineData();
            bool stop = false;
            int count = 0;
            bool offByOne = false;
            foreach (string line in lines)
            {
                // Lines shorter than two characters carry no tag and are skipped.
                if (string.IsNullOrEmpty(line) || line.Length < 2)
                {
                    continue;
                }

                // DONE and QUIT are matched as whole lines. Otherwise the tag is the first two
                // characters and the value starts at index 3, so "sI 12345" gives tag "sI" and
                // value "12345", and "sI " gives an empty value.
                string ficheStrId = line == "DONE" || line == "QUIT" ? line : line.Substring(0, 2);
                string ficheContents = string.Empty;
                if (line.Length > 3)
                {
                    ficheContents = line.Remove(0, 3);
                    ficheContents = ficheContents.Replace("\r", string.Empty);
                }

                switch (ficheStrId)
                {
                    case "$V":
                        result.Version = ficheContents;
                        // Version "4.0" marks the document as Ari. A later $H line can still
                        // switch it to Snapon.
                        if (result.Version == "4.0")
                        {
                            result.MicroficheMfg = FicheType.Ari;
                        }

                        break;
                    case "$C":
                        result.CustomerNumber = ficheContents;
                        break;
                    case "$B":
                        result.Branch = ficheContents;

                        break;
                    case "$H":
                        // A header of "MSI", or one containing "Snap-on" or "PartsManager Pro",
                        // marks Snapon.
                        if (ficheContents == "MSI")
                        {
                            result.MicroficheMfg = FicheType.Snapon;
                        }

                        if (ficheContents.Contains("Snap-on"))
                        {
                            result.MicroficheMfg = FicheType.Snapon;
                        }

                        if (ficheContents.Contains("PartsManager Pro"))
                        {
                            result.MicroficheMfg = FicheType.Snapon;
                        }

                        break;
                    case "DH":
                        result.Request = FicheData.RequestType.Pickticket;
                        break;
                    case "dC":
                        item.Cost = ficheContents;
                        break;
                    case "hN":
                        result.Date = ficheContents;
                        break;
                    case "SE":
                        // SE marks a stock-file request and also sets the current item's
                        // manufacturer.
                        result.Request = FicheData.RequestType.StockFile;
                        item.Manufacturer = ficheContents;
                        break;
                    case "sI":
                        item.PartNumber = ficheContents;
                        break;
                    case "dI":
                        // This exception is not caught in this method and reaches the caller.
                        if (string.IsNullOrEmpty(ficheContents))
                        {
                            // sometimes the snapon system sends in an empty dI and s* which results in an empty object added to the LineItems collection.
                            // Thus a count mismatch and nothing is returned
                            throw new Exception("InvalidRequestFromSnaponDI");
                        }

                        // A non-numeric value makes Convert.ToInt32 throw a FormatException.
                        count = Convert.ToInt32(ficheContents);

                        // A first dI of 0 turns on offByOne for the rest of the document, so every
                        // later count is shifted by one. For example, "dI 0" becomes count 1 and
                        // names the current item, and "dI 1" becomes count 2 and closes it.
                        if (count == 0)
                        {
                            offByOne = true;
                        }

                        if (offByOne)
                        {
                            count++;
                        }

                        // The first dI only labels the pending item. Each later dI stores the
                        // pending item and opens a new one carrying the new Id. With 1-based
                        // input, "dI 1" labels item one and "dI 2" stores it and starts item two.
                        if (count == 1)
                        {
                            item.Id = ficheContents;
                            break;
                        }

                        result.LineItems.Add(item);
                        item = new FicheLineData() { Id = ficheContents };

                        break;
                    case "s*":
                        if (result.Version == "4.0")
                        {
                            // In version 4.0 documents, s* closes the item and numbers items in
                            // order, so two s* lines give Ids "1" and "2".
                            count++;
                            item.Id = count.ToString();
                        }

                        result.LineItems.Add(item);
                        item = new FicheLineData();

                        break;
                    case "dM":
                        item.Manufacturer = ficheContents;
                        break;
                    case "dP":
                        item.PartNumber = ficheContents;
                        break;
                    case "dQ":
                        item.OnOrder = ficheContents;

                        break;
                    case "dS":
                        result.Status = ficheContents;
                        break;
                    case "DONE":
                        stop = true;
                        // The pending item is added only when count differs from the stored items.
                        // After "dI 1", "dI 2", "DONE", one item is stored and count is 2, so item
                        // two is added. After 4.0 s* lines the counts match and the empty pending
                        // item is dropped.
                        if (count != result.LineItems.Count)
                        {
                            result.LineItems.Add(item);
                        }

                        break;
                    case "QUIT":
                        break;
                    default:
                        break;
                }
            }

            // Without a DONE line the pending item is always added; empty ones are filtered out
            // next.
            if (!stop)
            {
                result.LineItems.Add(item);
            }

            // Items without a part number are removed, including an empty trailing item or one
            // that had only a dI.
            result.LineItems = result.LineItems.Where(o => !string.IsNullOrEmpty(o.PartNumber)).ToList();
            return result;
        }

        /// <summary>
        /// Converts the microfiche MFG data to ficheDatax.
        /// </summary>
        /// <param name="data">The input data.</param>
        /// <returns>Returns Data Microfiche.</returns>
        public static XElement ConvertFicheDataToFicheDatax(FicheData data)
        {
            XElement result = new XElement("FicheDatax");

            // PickTicket and StockFile requests replace this element with a new child of result
            // for each line. For PriceTape no child is created, so fields go into this detached
            // element and nothing appears in the result.
            XElement element = new XElement("foo");

            foreach (FicheLineData ficheLineData in data.LineItems)
            {
                if (data.Request == FicheData.RequestType.Pickticket)
                {
                    result.Add(element = new XElement("PickTicket"));
                }
                else if (data.Request == FicheData.RequestType.StockFile)
                {
                    result.Add(element = new XElement("PartInquiry"));
                }

                // FF holds the fiche type's enum name, for example "Ari", and Status is the
                // document-level status repeated on each line.
                element.Add(new XElement("FF", data.MicroficheMfg.ToString()));

                element.Add(new XElement("Cost", ficheLineData.Cost));
                element.Add(new XElement("Id", ficheLineData.Id));
                element.Add(new XElement("Mfg", ficheLineData.Manufacturer));
                element.Add(new XElement("PN", ficheLineData.PartNumber));
                element.Add(new XElement("Qty", ficheLineData.OnOrder));
                element.Add(new XElement("Status", data.Status));
            }

            return result;
        }
    }
}
