namespace MicroficheServerCore.Models
{
    /// <summary>
    /// MicroFicheParts Inquiry Model Class.
    /// </summary>
    public sealed class MicroFichePartsInquiry
    {
        /// <summary>
        /// Gets or sets the part number.
        /// </summary>
        /// <value>
        /// The part number.
        /// </value>
        public string PartNumber { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the bin location.
        /// </summary>
        /// <value>
        /// The bin location.
        /// </value>
        public string BinLocation { get; set; }

        /// <summary>
        /// Gets or sets the quanty on hand.
        /// </summary>
        /// <value>
        /// The quanty on hand.
        /// </value>
        public string QuantyOnHand { get; set; }

        /// <summary>
        /// Gets or sets the customer price.
        /// </summary>
        /// <value>
        /// The customer price.
        /// </value>
        public string CustomerPrice { get; set; }

        /// <summary>
        /// Gets or sets the dealer cost.
        /// </summary>
        /// <value>
        /// The dealer cost.
        /// </value>
        public string DealerCost { get; set; }

        /// <summary>
        /// Gets or sets the suggest retail price.
        /// </summary>
        /// <value>
        /// The suggest retail price.
        /// </value>
        public string SuggestRetailPrice { get; set; }

        /// <summary>
        /// Gets or sets the quantity on order.
        /// </summary>
        /// <value>
        /// The quantity on order.
        /// </value>
        public string QuantityOnOrder { get; set; }

        /// <summary>
        /// Gets or sets the unit of measure.
        /// </summary>
        /// <value>
        /// The unit of measure.
        /// </value>
        public string UnitOfMeasure { get; set; }

        /// <summary>
        /// Gets or sets the comments.
        /// </summary>
        /// <value>
        /// The comments.
        /// </value>
        public string Comments { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the record is found.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is found; otherwise, <c>false</c>.
        /// </value>
        public bool IsFound { get; set; }
    }
}
