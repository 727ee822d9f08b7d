/*
 * Holds the settings of a payment service, each with a default: a QR page URL, a check URL, an
 * account, an article code and a secret.
 */
namespace QRPayLib.Services.DushabeCityService
{

    public class DCConfig
    {
        public string QrUrl { get; set; } = "http://pay.expresspay.tj/";
        public string CheckUrl { get; set; } = "http://203.0.113.10:98/";
        public string Account { get; set; } = "YOUR_ACCOUNT";
        public string Article { get; set; } = "124";
        public string Secret { get; set; } = "YOUR_SECRET";
    }
}
