/*
 * Payment service settings with one process-wide instance set by MainApp.Start. Defaults apply
 * when the JSON omits a field, and a CommissionPercent of 0 leaves order amounts without
 * commission.
 */
namespace QRPay_App.Services
{
    public class MultyCardConfig
    {
        static MultyCardConfig _config;
        public static MultyCardConfig Instance 
        {
            get => _config;
            set => _config = value;
        }
        public bool ForTest { get; set; }
        public string ApplicationId { get; set; } = "";
        public string Secret { get; set; } = "";
        public string Url { get; set; } = "/";
        public int StoreId { get; set; } = 1;
        public string SecretRecievePayment { get; set; } = "YOUR_RECEIVE_PAYMENT_SECRET";
        public decimal CommissionPercent { get; set; }
    }
}
