/*
 * Extra receipt details sent inside Receipt.ExtraInfo and serialized under their property names as
 * written.
 */
namespace CaldaFen
{
    public class ExtraInfo
    {
        public string TIN { get; set; }
        public int QRPaymentProvider { get; set; }
        public string PhoneNumber { get; set; }
        public string QRPaymentID { get; set; }
    }
}
