/*
 * Carries a TimeOut number and an AppName as plain settings, with no logic.
 */
using QRPay;

namespace QRPayLib.Services.MulticardService
{
    public class PaymentAggregatorSetting
    {
        public int TimeOut { get; set; }
        public string AppName { get; set; }
    }
}
