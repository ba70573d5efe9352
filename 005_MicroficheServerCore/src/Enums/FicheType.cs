namespace MicroficheServerCore.Enums
{
    /// <summary>
    /// Fiche Type
    /// </summary>
    public enum FicheType
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown,

        /// <summary>
        /// The snapon
        /// </summary>
        Snapon,

        /// <summary>
        /// The ari
        /// </summary>
        Ari,

        /// <summary>
        /// The hlsm
        /// </summary>
        Hlsm,

        /// <summary>
        /// The CALDATRA
        /// </summary>
        Caldatra
    }
}
