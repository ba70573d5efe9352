/*
 * Defines the parsed form of a fiche request. FicheData holds document-level values and a list of
 * FicheLineData items, with every value kept as a string. ProcessFicheData.ProcessDocument fills
 * both from the line-based text.
 */
using System;
using System.Collections.Generic;


namespace MicroficheServerCommon
{
    public class FicheData
    {
        /// <summary>
        /// StockFile is 0, so a parsed request with neither an SE nor a DH line still reports
        /// StockFile.
        /// </summary>
        public enum RequestType
        {
            StockFile = 0,
            PriceTape = 1,
            Pickticket = 2
        }
        

        #region Properties
        public RequestType Request { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// This is a public field, not a property. It stays FicheType.Unknown unless a $V or $H
        /// line sets it.
        /// </summary>
        public FicheType MicroficheMfg;
        public string Branch { get; set; }
        public string Name { get; set; }
        public string CustomerNumber { get; set; }
        public string Status { get; set; }
        public string Date { get; set; }

        /// <summary>
        /// This field is null on a newly constructed FicheData. ProcessDocument assigns an empty
        /// list before adding items.
        /// </summary>
        public List<FicheLineData> LineItems;
        #endregion

    }

    public class FicheLineData
    {
        public string Id { get; set; }
        public string Manufacturer { get; set; }
        public string PartNumber { get; set; }
        public string OnOrder { get; set; }
        public string Cost { get; set; }
        public string Msrp { get; set; }
        public string Bin { get; set; }
        public string Description { get; set; }
        public string OnHand { get; set; }
        public string Uom { get; set; }
    }
}
