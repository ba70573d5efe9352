/*
 * Holds one part's availability result as strings: part number, quantity, cost, Dsp and first bin.
 */
namespace MicroficheServerCommon
{
    public class ReturnInfo
    {
        public string PartNumber { get; set; }
        public string QtyAvailable { get; set; }
        public string Cost { get; set; }
        public string Dsp { get; set; }
        public string BinLocation1 { get; set; }

    }
}
