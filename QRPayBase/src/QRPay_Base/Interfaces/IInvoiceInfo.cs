/*
 * Describes an invoice's id, QR link, payment status, phone and close-app flag, which
 * IOrderSender.SetStatus takes.
 */
using QRPay_Base.Enums;

namespace QRPay_Base.Interfaces
{
    public interface IInvoiceInfo
    {
        string uuid { get; set; }
        string qrLink { get; set; }
        PaymentStatus status { get; set; }
        string phone { get; set; }
        bool mustCloseApp { get; set; }
    }
}
