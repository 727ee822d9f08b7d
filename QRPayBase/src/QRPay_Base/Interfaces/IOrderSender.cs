/*
 * Declares an order source that is started with a JSON config and accepts invoice status updates
 * through SetStatus. It raises events for new, voided and status-changed orders, for fiscal data
 * and for a closed session. Each handler also receives an int app value.
 */
using QRPay_Base.Enums;
using QRPay_Base.Models;

namespace QRPay_Base.Interfaces
{
    public interface IOrderSender
    {
        void Start(string configJson);
        void SetStatus(IInvoiceInfo model);
        event PlNewOrderHandler NewOrderReceived;
        event PlNewOrderHandler VoidOrderReceived;
        event PlOrderStatusHandler OrderStatusChanged;
        event PlOrderFiscalHandler SetOrderFiscal;
        event PlSessionClosedHandler SessionClosed;

    }
    public delegate void PlNewOrderHandler(decimal amount, OrderInfo model, int app);
    public delegate void PlOrderStatusHandler(OrderInfo model, PaymentStatus status, int app);
    public delegate void PlOrderFiscalHandler(string uuid, string fiscalData, int app);
    public delegate void PlSessionClosedHandler(int app);
}
