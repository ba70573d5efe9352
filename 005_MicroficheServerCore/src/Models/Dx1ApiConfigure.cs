namespace MicroficheServerCore.Models
{
    /// <summary>
    /// CALDATRA Api Configure
    /// </summary>
    public class Dx1ApiConfigure
    {
        /// <summary>
        /// Gets or sets the organization id.
        /// </summary>
        /// <value>
        /// The organization identifier.
        /// </value>
        public string OrganizationId { get; set; }

        /// <summary>
        /// Gets or sets the dealer ship id.
        /// </summary>
        /// <value>
        /// The dealer ship identifier.
        /// </value>
        public string DealerShipId { get; set; }

        /// <summary>
        /// Gets or sets the host.
        /// </summary>
        /// <value>
        /// The host.
        /// </value>
        public string Host { get; set; }

        /// <summary>
        /// Gets or sets the protocol.
        /// </summary>
        /// <value>
        /// The protocol.
        /// </value>
        public string Protocol { get; set; }

        /// <summary>
        /// Gets or sets the fiche authentication.
        /// </summary>
        /// <value>
        /// The fiche authentication.
        /// </value>
        public string FicheAuth { get; set; }
    }
}
