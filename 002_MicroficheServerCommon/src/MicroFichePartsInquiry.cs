/*
 * Carries one part lookup result as strings, plus an IsFound flag. BuildPartsInquryReturnString
 * writes each non-empty field under its own two-letter code.
 */
namespace MicroficheServerCommon
{
    public sealed class MicroFichePartsInquiry
    {
        public string PartNumber { get; set; }
        public string Description { get; set; }
        public string BinLocation { get; set; }
        public string QuantyOnHand { get; set; }
        public string CustomerPrice { get; set; }
        public string DealerCost { get; set; }
        public string SuggestRetailPrice { get; set; }
        public string QuantityOnOrder { get; set; }
        public string UnitOfMeasure { get; set; }
        public string Comments { get; set; }
        public bool IsFound { get; set; }
    }
}
