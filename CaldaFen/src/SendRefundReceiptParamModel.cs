/*
 * Parameters for the refund call: the factory ID plus a refund receipt.
 */
namespace CaldaFen
{
    class SendRefundReceiptParamModel
    {
        public string FactoryID { get; set; }

        public RefundReceipt Receipt { get; set; }
    }
}
