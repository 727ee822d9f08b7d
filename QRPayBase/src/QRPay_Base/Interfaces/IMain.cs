/*
 * Lets a listener follow order changes through OrderInfoChanged and cancel the current order by
 * its invoice id.
 */
using QRPay_Base.Enums;

namespace QRPay_Base.Interfaces
{
    public interface IMain
    {
        event OrderInfoEvent OrderInfoChanged;
        void CancelCurrentOrder(string invoiceId);
    }

    public delegate void OrderInfoEvent(decimal amount, string url, PaymentStatus status, string jsonData, string note, string invoiceId);
}
