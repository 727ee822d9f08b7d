/*
 * Carries one order's payment state, as stored in MainHelper's table and returned to HTTP callers.
 */
using QRPay_Base.Enums;
using QRPay_Base.Interfaces;

namespace WebApiLibrary.Interfaces
{
    public class InvoiceResultInfo : IInvoiceInfo
    {
        /// <summary>
        /// Lets Newtonsoft.Json create the object empty when Main.SetStatus copies a core result
        /// through JSON.
        /// </summary>
        public InvoiceResultInfo()
        {

        }

        public InvoiceResultInfo(string id, PaymentStatus _status)
        {
            uuid = id;
            status = _status;
        }

        public string uuid { get; set; }
        public string qrLink { get; set; }
        public PaymentStatus status { get; set; }
        public string phone { get; set; }
        public string data { get; set; }
        public bool mustCloseApp { get; set; }
    }
}
