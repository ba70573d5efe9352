namespace MicroficheServerCore.Models
{
    /// <summary>
    /// FicheStockFileData Model Class.
    /// </summary>
    public sealed class FicheStockFileData
    {
        /// <summary>
        /// Gets or sets the MFG.
        /// </summary>
        /// <value>
        /// The MFG.
        /// </value>
        public string Mfg { get; set; }

        /// <summary>
        /// Gets or sets the sourcecode.
        /// </summary>
        /// <value>
        /// The sourcecode.
        /// </value>
        public string Sourcecode { get; set; }

        /// <summary>
        /// Gets or sets the partnumber.
        /// </summary>
        /// <value>
        /// The partnumber.
        /// </value>
        public string Partnumber { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the record is found.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is found; otherwise, <c>false</c>.
        /// </value>
        public bool IsFound { get; set; }

        /// <summary>
        /// Gets or sets the object data.
        /// </summary>
        /// <value>
        /// The object data.
        /// </value>
        public MicroFichePartsInquiry Data { get; set; }
    }
}
