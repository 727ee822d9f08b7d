/*
 * Parameters for sale, advance and credit calls: the factory ID plus the receipt.
 */
namespace CaldaFen
{
    class SendReceiptParamModel
    {
        public string FactoryID { get; set; }

        public Receipt Receipt { get; set; }
    }
}
