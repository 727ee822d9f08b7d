/*
 * Parameters for fetching the last registered receipt: only the factory ID.
 */
namespace CaldaFen
{
    class GetLastRegisteredReceiptParamModel
    {
        public string FactoryID { get; set; }
    }
}
