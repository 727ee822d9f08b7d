/*
 * Sale and refund receipt result: the base receipt data plus sequence number, fiscal sign and QR
 * URL.
 */
namespace CaldaFen
{
    public class FiscalReceiptDataResultModel : ReceiptDataResultModel
    {
        public string ReceiptSeq { get; set; }

        public string FiscalSign { get; set; }

        public string QRCodeURL { get; set; }
    }
}
