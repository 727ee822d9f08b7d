/*
 * Carries a base URL, a merchant id and a key for a payment service, with no logic.
 */
namespace QRPayLib.Services.PaymeService.Models
{
    public class PaymeSettings
    {
        public string Baseurl { get; set; }
        public string MerchantId { get; set; }
        public string PaymeKey { get; set; }
    }
}
