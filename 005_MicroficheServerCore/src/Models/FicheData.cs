using System.Collections.Generic;
using MicroficheServerCore.Enums;

namespace MicroficheServerCore.Models
{
    /// <summary>
    /// FicheData Model Class
    /// </summary>
    public class FicheData
    {
        /// <summary>
        /// RequestType enum
        /// </summary>
        public enum RequestType
        {
            /// <summary>
            /// Stock File
            /// </summary>
            StockFile,

            /// <summary>
            /// Price Tape
            /// </summary>
            PriceTape,

            /// <summary>
            /// Pick Ticket
            /// </summary>
            Pickticket
        }

        /// <summary>
        /// Gets or sets the request type.
        /// </summary>
        /// <value>
        /// The request type.
        /// </value>
        public RequestType Request { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the branch.
        /// </summary>
        /// <value>
        /// The branch.
        /// </value>
        public string Branch { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the customer number.
        /// </summary>
        /// <value>
        /// The customer number.
        /// </value>
        public string CustomerNumber { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        public string Date { get; set; }

        /// <summary>
        /// Gets or sets the line items.
        /// </summary>
        /// <value>
        /// The line items.
        /// </value>
        public List<FicheLineData> LineItems { get; set; }

        /// <summary>
        /// The microfiche MFG
        /// </summary>
        public FicheType MicroficheMfg;
    }
}
