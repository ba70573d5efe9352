namespace MicroficheServerCore.Models
{
    /// <summary>
    /// FicheLineData Model Class
    /// </summary>
    public class FicheLineData
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the manufacturer.
        /// </summary>
        /// <value>
        /// The manufacturer.
        /// </value>
        public string Manufacturer { get; set; }

        /// <summary>
        /// Gets or sets the part number.
        /// </summary>
        /// <value>
        /// The part number.
        /// </value>
        public string PartNumber { get; set; }

        /// <summary>
        /// Gets or sets the on order.
        /// </summary>
        /// <value>
        /// The on order.
        /// </value>
        public string OnOrder { get; set; }

        /// <summary>
        /// Gets or sets the cost.
        /// </summary>
        /// <value>
        /// The cost.
        /// </value>
        public string Cost { get; set; }

        /// <summary>
        /// Gets or sets the MSRP.
        /// </summary>
        /// <value>
        /// The MSRP.
        /// </value>
        public string Msrp { get; set; }

        /// <summary>
        /// Gets or sets the bin.
        /// </summary>
        /// <value>
        /// The bin.
        /// </value>
        public string Bin { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the on hand.
        /// </summary>
        /// <value>
        /// The on hand.
        /// </value>
        public string OnHand { get; set; }

        /// <summary>
        /// Gets or sets the unit of measure.
        /// </summary>
        /// <value>
        /// The unit of measure.
        /// </value>
        public string Uom { get; set; }
    }
}
