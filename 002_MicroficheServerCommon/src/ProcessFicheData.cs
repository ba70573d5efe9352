/*
 * Translates between a line-based fiche text format and the shared data types. ProcessDocument
 * splits input on newlines and reads a two-character code plus the text after the third character.
 * From these it fills a FicheData header and a list of FicheLineData items, moving to a new item
 * on dI counts or s* separators. BuildPartsInquryReturnString goes the other way: a $V version
 * line, then each inquiry's fields under their codes, then QUIT. BuildNotfoundStockFile writes the
 * same frame holding only the requested part. Ari and Hlsm output uses CRLF line endings, while
 * other types use LF.
 */
using MicroficheServerCommon;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using static MicroficheServerCommon.FicheData;

namespace MicroficheServerCommon
{
    public static class ProcessFicheData
    {
        /// <summary>
        /// Throws ArgumentNullException on null input. Unknown codes are ignored. Only items with a
        /// non-empty PartNumber survive into the returned LineItems.
        /// </summary>
        public static FicheData ProcessDocument(string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            var lines = data.Split(new[] { '\n' });
            FicheData UtilityOut = new FicheData
            {
                LineItems = new List<FicheLineData>()
            };
            // This is the item under construction. Codes such as sI, dM, dP, dQ and dC write into
            // it until a dI, s* or DONE line adds it to the list.
            var LineItem = new FicheLineData();
            // This records whether a DONE line was seen. Without one, the pending item is added
            // after the loop.
            bool sendStatus = false;
            // For dI lines this holds the parsed number, plus one once a zero has appeared. For
            // version 4.0 s* lines it numbers the items. DONE compares it against the list size.
            int count = 0;
            bool StatusFound = false;
            foreach (var line in lines)
            {


                // Lines under two characters are skipped, because the key needs two characters.
                if (string.IsNullOrEmpty(line) || line.Length < 2)
                {
                    continue;
                }


                String key;
                if (line == "DONE" || line == "QUIT")
                {
                    key = line;
                }
                else
                {
                    // The key is the first two characters. For example, "sI AB12" gives "sI".
                    key = line.Substring(0, 2);
                }

                var value = string.Empty;
                // The value starts after the code and its separator, and carriage returns are
                // stripped from it. For example, "$V 4.0\r" gives "4.0". A line of three
                // characters or fewer gives an empty value.
                if (line.Length > 3)
                {
                    value = line.Remove(0, 3);
                    value = value.Replace("\r", string.Empty);
                }

                switch (key)
                {
                    //Common Requests
                    case "$V":
                        UtilityOut.Version = value; //primary request
                        // Only the exact value "4.0" selects Hlsm. The same check later turns on
                        // sequential Ids for s* lines.
                        if (UtilityOut.Version == "4.0")
                        { UtilityOut.MicroficheMfg = FicheType.Hlsm; }
                        break;
                    case "DH":  //Pickticket request
                        UtilityOut.Request = RequestType.Pickticket;
                        break;

                    //Stock File Request
                    case "$C":
                        UtilityOut.CustomerNumber = value;
                        break;
                    case "$H":
                        // The three tests are independent, and any match selects Snapon. Any other
                        // value leaves MicroficheMfg as it was, for example Hlsm from an earlier
                        // $V line.
                        if (value == "MSI")
                            UtilityOut.MicroficheMfg = FicheType.Snapon;
                        if (value.Contains("Snap-on"))
                            UtilityOut.MicroficheMfg = FicheType.Snapon;
                        if (value.Contains("PartsManager Pro"))
                            UtilityOut.MicroficheMfg = FicheType.Snapon;
                        break;
                    case "$B":
                        UtilityOut.Branch = value;
                        break;
                    case "hN":
                        UtilityOut.Date = value;
                        break;
                    case "SE": //PartManufacturer (Optional)
                        UtilityOut.Request = RequestType.StockFile;
                        LineItem.Manufacturer = value;
                        break;
                    case "sI": //PartNumber (Required)
                        LineItem.PartNumber = value;
                        break;
                    // An empty value throws. A non-numeric value makes Convert.ToInt32 throw
                    // FormatException.
                    case "dI":
                        if (string.IsNullOrEmpty(value))
                        {
                            throw new Exception("InvalidRequestFromSnaponDI");
                        }
                        else
                        {
                            //Snapon Parse
                            count = System.Convert.ToInt32(value);
                            if (count == 0)
                            { StatusFound = true; }

                            // Once a zero has appeared, StatusFound stays true and every later
                            // count is raised by one. Trace: "dI 0" gives count 1 and sets Id "0"
                            // on the current item. "dI 1" then gives count 2, which adds that item
                            // and starts a new one with Id "1". The Id always keeps the raw value,
                            // not the count.
                            if (StatusFound)
                            {
                                count = count + 1;
                            }

                            if (count == 1)
                            {
                                LineItem.Id = value;
                            }
                            else
                            {
                                // A first dI above 1 adds the still-empty starting item here. The
                                // final filter drops it when it has no PartNumber.
                                UtilityOut.LineItems.Add(LineItem);
                                LineItem = new FicheLineData { Id = value };
                            }
                        }
                        break;
                    case "s*":
                        // In version 4.0 each s* closes the current item with the next sequential
                        // Id: "1", "2", "3" when no dI came first. Other versions close the item
                        // without setting an Id.
                        if (UtilityOut.Version == "4.0")
                        {
                            count = count + 1;
                            LineItem.Id = count.ToString();
                        }

                        UtilityOut.LineItems.Add(LineItem);
                        LineItem = new FicheLineData();
                        break;
                    //Response Requests for hlsm
                    case "dM":
                        LineItem.Manufacturer = value;
                        break;
                    case "dP":
                        LineItem.PartNumber = value;
                        break;
                    case "dQ":
                        LineItem.OnOrder = value;
                        break;

                    case "dS":
                        // The status goes on the document, not on the current item.
                        UtilityOut.Status = value;
                        break;

                    case "dC":
                        LineItem.Cost = value;
                        break;



                    //End codes
                    case "DONE":
                        // DONE adds the pending item only when count differs from the list size.
                        // For example, after "dI 1" and "dI 2" the list holds one item and count
                        // is 2, so the second item is added. In 4.0, where s* closes every item,
                        // the two match and nothing extra is added. Neither DONE nor QUIT ends the
                        // loop.
                        sendStatus = true;
                        if (count != UtilityOut.LineItems.Count)
                        {
                            UtilityOut.LineItems.Add(LineItem);
                        }
                        break;
                    case "QUIT":
                        break;
                }
            }

            // The pending item is added even if it is empty. The PartNumber filter that follows
            // removes it in that case, along with any other item whose part number is null or
            // empty.
            if (!sendStatus)
            {
                UtilityOut.LineItems.Add(LineItem);
            }


            // Trim off any null part numbers.
            UtilityOut.LineItems = UtilityOut.LineItems.Where(o => !string.IsNullOrEmpty(o.PartNumber)).ToList();

            return UtilityOut;
        }
        /// <summary>
        /// A null or empty list returns BuildNotfoundStockFile's output with manufacturer passed as
        /// its part number. For example, manufacturer "abc" gives "$V 4.0", "sI ABC", "QUIT".
        /// </summary>
        public static string BuildPartsInquryReturnString(
            List<MicroFichePartsInquiry> lineItems,
            FicheType ficheType,
            string manufacturer = "",
            string version = "4.0")
        {
            if (lineItems == null || lineItems.Count == 0)
            {
                return BuildNotfoundStockFile(ficheType, manufacturer, null, version);
            }
            var NL = "\n";
            // Ari and Hlsm get CRLF line endings. Snapon, Caldatra and Unknown get LF.
            if ((ficheType == FicheType.Ari) || (ficheType == FicheType.Hlsm))
                NL = "\r\n";
            StringBuilder fiche = new StringBuilder();

            fiche.Append("$V " );
            fiche.Append(version + NL);

            foreach (var lineItem in lineItems)
            {
                // Each item is preceded by an SE line carrying the same manufacturer argument for
                // every item.
                if ((ficheType == FicheType.Ari) || (ficheType == FicheType.Hlsm))
                {
                    fiche.Append("SE ");
                    fiche.Append(manufacturer + NL);
                }
                // The sI line is written even for an empty or null part number, which leaves just
                // the code and newline. The fields after it appear only when non-empty, always in
                // this fixed order.
                fiche.Append("sI ");
                fiche.Append(lineItem.PartNumber + NL);

                if (!string.IsNullOrEmpty(lineItem.BinLocation))
                {
                    fiche.Append("sB ");
                    fiche.Append(lineItem.BinLocation + NL);
                }
                if (!string.IsNullOrEmpty(lineItem.QuantyOnHand))
                {
                    fiche.Append("sO ");
                    fiche.Append(lineItem.QuantyOnHand + NL);
                }
                if (!string.IsNullOrEmpty(lineItem.QuantityOnOrder))
                {
                    fiche.Append("sZ ");
                    fiche.Append(lineItem.QuantityOnOrder + NL);
                }
                if (!string.IsNullOrEmpty(lineItem.DealerCost))
                {
                    fiche.Append("sC ");
                    fiche.Append(lineItem.DealerCost + NL);
                }
                if (!string.IsNullOrEmpty(lineItem.Description))
                {
                    fiche.Append("sD ");
                    fiche.Append(lineItem.Description + NL);
                }
                if (!string.IsNullOrEmpty(lineItem.SuggestRetailPrice))
                {
                    fiche.Append("sS ");
                    fiche.Append(lineItem.SuggestRetailPrice + NL);
                }
                if (!string.IsNullOrEmpty(lineItem.CustomerPrice))
                {
                    fiche.Append("sP ");
                    fiche.Append(lineItem.CustomerPrice + NL);
                }
                if (!string.IsNullOrEmpty(lineItem.UnitOfMeasure))
                {
                    fiche.Append("pU ");
                    fiche.Append(lineItem.UnitOfMeasure + NL);
                }
                if (!string.IsNullOrEmpty(lineItem.Comments))
                {
                    fiche.Append("sA ");
                    fiche.Append(lineItem.Comments + NL);
                }
            }

            // The output ends with QUIT and never with DONE.
            fiche.Append("QUIT" + NL);
            return fiche.ToString();
        }

        /// <summary>
        /// An empty partnumber yields only the $V and QUIT lines. For Ari, the first incoming
        /// item's manufacturer is added upper-cased as an SE line. Trace: Ari, "ab12", manufacturer
        /// "xyz" gives "$V 4.0\r\nSE XYZ\r\nsI AB12\r\nQUIT\r\n".
        /// </summary>
        public static string BuildNotfoundStockFile(FicheType ficheType, string partnumber, FicheData ficheDataIn, string version = "4.0")
        {
            var NL = "\n";
            if ((ficheType == FicheType.Ari) || (ficheType == FicheType.Hlsm))
                NL = "\r\n";
            string fiche = "$V " + version + NL;
            if (!string.IsNullOrEmpty(partnumber))
            {
                if (ficheType == FicheType.Ari && ficheDataIn != null && ficheDataIn.LineItems != null)
                {
                    var lineItem = ficheDataIn.LineItems.FirstOrDefault();
                    if (lineItem != null && !string.IsNullOrEmpty(lineItem.Manufacturer))
                    {
                        fiche = fiche + "SE " + lineItem.Manufacturer.ToUpper() + NL;
                    }
                }

                fiche = fiche + "sI " + partnumber.ToUpper() + NL;
            }

            fiche = fiche + "QUIT" + NL;
            return fiche;
        }


    }
}
