/*
 * Invoice record implementing IInvoiceInfo. It can be filled through a chain of constructors, each
 * adding one more field to uuid and status, or copied from an OrderData together with a status and
 * a data string.
 */
using QRPay_Base.Enums;
using QRPay_Base.Interfaces;
using QRPay_Base.Models;

namespace QRPayLib.Models
{
    public class MulticardInvoice: IInvoiceInfo
    {
        /// <summary>
        /// Leaves every string property null and status at its enum default.
        /// </summary>
        public MulticardInvoice() { }
        public MulticardInvoice(string uuid, PaymentStatus status)
        {
            this.uuid = uuid;
            this.status = status;
        }
        public MulticardInvoice(string uuid, PaymentStatus status, string qrLink)
        {
            this.uuid = uuid;
            this.status = status;
            this.qrLink = qrLink;
        }
        public MulticardInvoice(string uuid, PaymentStatus status, string qrLink, string phone)
        {
            this.uuid = uuid;
            this.status = status;
            this.qrLink = qrLink;
            this.phone = phone;
        }
        public MulticardInvoice(string uuid, PaymentStatus status, string qrLink, string phone, string data)
        {
            this.uuid = uuid;
            this.status = status;
            this.qrLink = qrLink;
            this.phone = phone;
            this.data = data;
        }
        /// <summary>
        /// A null order gives empty strings, not nulls, for uuid, qrLink and phone. Status and data
        /// come from the arguments either way.
        /// </summary>
        public MulticardInvoice(OrderData order, PaymentStatus status, string data)
        {
            uuid = order?.invoiceId ?? "" ;
            this.status = status;
            qrLink = order?.qrLink ?? "";
            phone = order?.phone ?? "";
            this.data = data;
        }
        public string uuid { get; set; }
        public string qrLink { get; set; }
        public PaymentStatus status { get; set; }
        public string phone { get; set; }
        public string data { get; set; }
        /// <summary>
        /// No constructor sets this flag, so it stays false unless a caller assigns it.
        /// </summary>
        public bool mustCloseApp { get; set; } = false;
    }
}
