/*
 * Holds the tag names used to frame messages, each a ten-character name such as MicroFiche, with
 * matching XML open and close tags and the XML declaration line; Tasks lists the message kinds by
 * name.
 */
namespace MicroficheServerCommon
{
    public static class CommonStrings
    {
        /// <summary>
        /// Each bare header and ending pair holds the same string, while the Xml forms differ only
        /// by the slash in the closing tag.
        /// </summary>
        public const string FicheHeader = "MicroFiche";
        public const string XmlFicheHeader = "<MicroFiche>";
        public const string FicheEnding = "MicroFiche";
        public const string XmlFicheEnding = "</MicroFiche>";
        public const string FicheDataHeader = "FicheDatax";
        public const string XmlFicheDataHeader = "<FicheDatax>";
        public const string FicheDataEnding = "FicheDatax";
        public const string XmlFicheDataEnding = "</FicheDatax>";
        public const string PrintEnding = "Printingxx";
        public const string PrintHeader = "Printingxx";
        public const string XmlPrintHeader = "<Printingxx>";
        public const string XmlPrintEnding = "</Printingxx>";
        public const string InitHeader = "InitShimxx";
        public const string InitEnding = "InitShimxx";
        public const string XmlInitHeader = "<InitShimxx>";
        public const string XmlInitEnding = "</InitShimxx>";
        public const string Headerstring = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
        public const string StartFicheHeader = "StartFiche";
        public const string StartFicheEnding = "StartFiche";
        public const string XmlStartFicheHeader = "<StartFiche>";
        public const string XmlStartFicheEnding = "</StartFiche>";
        /// <summary>
        /// StartQB has no bare ending constant, unlike the other message kinds.
        /// </summary>
        public const string StartQBHeader = "StartQBxxx";
        public const string XmlStartQBHeader = "<StartQBxxx>";
        public const string XmlStartQBEnding = "</StartQBxxx>";
        /// <summary>
        /// Members take their numeric values from declaration order, FicheDataHeader = 0 through
        /// StartQb = 5, which is not the order of the constants above, so reordering them changes
        /// any stored or compared value.
        /// </summary>
        public enum Tasks
        {
            FicheDataHeader,
            FicheHeader,
            PrintHeader,
            InitHeader,
            StartFicheFinder,
            StartQb
        }
    }
}
