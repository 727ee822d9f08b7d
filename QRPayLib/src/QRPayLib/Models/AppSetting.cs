/*
 * Holds app payment settings: a numeric payment method, cash and store ids, and an optional info
 * URL.
 */
using QRPay_Base.Enums;
using QRPayLib.Helpers;
using QRPayLib.Services.MulticardService;

namespace QRPayLib.Models
{
    public class AppSetting 
    {
        public int PaymentMethod { get; set; }
        public int CashId { get; set; }
        public int StoreId { get; set; }
        public string? PaymentInfoUrl { get; set; }
    }    
}
