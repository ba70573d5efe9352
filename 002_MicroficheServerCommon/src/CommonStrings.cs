/*
 * String constants for XML-style tags and bare tag names, plus enums for task kinds and microfiche
 * vendor types. Every bare tag name is exactly ten characters long. Each tag has a bracketed
 * opening form, a closing form with a slash, and a bare name.
 */
namespace MicroficheServerCommon
{
    public static class CommonStrings
    {
        public const string Headerstring = @"<?xml version=""1.0"" encoding=""utf-8""?>";
        public const string XmlStartQBHeader = @"<StartQBxxx>";
        public const string StartQBHeader = @"StartQBxxx";
        public const string XmlStartQBEnding = @"</StartQBxxx>";
        public const string XmlPrintHeader = @"<Printingxx>";
        public const string PrintHeader = @"Printingxx";
        /// <summary>
        /// Each bare Ending constant holds the same text as its Header constant. Only the Xml forms
        /// differ, by the slash.
        /// </summary>
        public const string PrintEnding = @"Printingxx";
        public const string XmlPrintEnding = @"</Printingxx>";
        public const string XmlInitHeader = @"<InitShimxx>";
        public const string InitHeader = @"InitShimxx";
        public const string XmlInitEnding = @"</InitShimxx>";
        public const string XmlFicheHeader = @"<MicroFiche>";
        public const string FicheHeader = @"MicroFiche";
        public const string XmlFicheEnding = @"</MicroFiche>";
        public const string FicheEnding = @"MicroFiche";
        public const string XmlFicheDataHeader = @"<FicheDatax>";
        public const string FicheDataHeader = @"FicheDatax";
        public const string XmlFicheDataEnding = @"</FicheDatax>";
        public const string FicheDataEnding = @"FicheDatax";
        public const string XmlStartFicheHeader = @"<StartFiche>";
        public const string StartFicheHeader = @"StartFiche";
        public const string XmlStartFicheEnding = @"</StartFiche>";
        public const string StartFicheEnding = @"StartFiche";
        public const string InitEnding = @"InitShimxx";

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
    /// <summary>
    /// Unknown is the first member, so its value is 0. A FicheType field that nothing assigns
    /// therefore reads Unknown, as FicheData.MicroficheMfg does until ProcessDocument sets it.
    /// </summary>
    public enum FicheType
    {
        Unknown,
        Snapon,
        Ari,
        Hlsm,
        Caldatra
    }
}
