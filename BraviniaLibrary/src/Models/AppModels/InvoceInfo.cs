/*
 * Implements IInvoiceInfo as a mutable data object whose lower-case property names follow that
 * interface.
 */
using QRPay_Base.Enums;
using QRPay_Base.Interfaces;

namespace BraviniaLibrary.Models.AppModels
{
    public class InvoceInfo : IInvoiceInfo
    {
        public InvoceInfo() { }

        /// <summary>
        /// Presets only uuid and status, leaving qrLink, phone and data null and mustCloseApp
        /// false.
        /// </summary>
        public InvoceInfo(string id, PaymentStatus _status)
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
