/*
 * Holds the settings that MulticardApiService reads: ApplicationId and Secret for the token call,
 * Url for every request, ForTest to switch the host, and StoreId inside each order path.
 */
namespace QRPayLib.Services.MulticardService
{
    public class MultyCardConfig
    {

        public string ApplicationId { get; set; } = "";
        public string Secret { get; set; } = "";
        public string Url { get; set; } = "/";
        public int StoreId { get; set; } = 1;
        public string SecretRecievePayment { get; set; } = "YOUR_RECEIVE_PAYMENT_SECRET";
        public bool ForTest { get; set; }
        public string StoreUuid { get; set; }

    }
}
