/*
 * A receipt line item and the commission details it may carry; all amounts and rates are plain int
 * values, serialized under their property names.
 */
namespace CaldaFen
{
    public class CommissionInfo
    {
        public string PINFL { get; set; }
        public string TIN { get; set; }
    }

    public class Item
    {
        public int Discount { get; set; }
        public int Amount { get; set; }
        public string Label { get; set; }
        public int VAT { get; set; }
        public int Units { get; set; }
        public string Name { get; set; }
        public string SPIC { get; set; }
        public int VATPercent { get; set; }
        public int Price { get; set; }
        /// <summary>
        /// Optional; when it is null it is written as JSON null, since no null handling is set
        /// here.
        /// </summary>
        public CommissionInfo CommissionInfo { get; set; }
        public string Barcode { get; set; }
        public string PackageCode { get; set; }
        public int Other { get; set; }
    }
}
