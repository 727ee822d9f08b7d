/*
 * Bridges a restaurant order listener to the host application's IOrderSender events. Start loads
 * the JSON config into static state, warms the menu cache, then subscribes to a
 * BraviniaAuthListener and starts it. The listener's new-order, void, status and session callbacks
 * are raised again with the config's AppType. New and void orders are first flattened by
 * fillOrderInfo into the shared orderInfo field, which later status events reuse. SetStatus passes
 * the host's status on to the listener. When asked to close, it stops the listener and tells each
 * configured local payment port to finish.
 */
using QRPay;
using QRPay.Helpers;
using QRPay_Base.Enums;
using QRPay_Base.Interfaces;
using QRPay_Base.Models;
using BraviniaLibrary.Models;
using BraviniaLibrary.Models.AppModels;
using BraviniaLibrary.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BraviniaLibrary
{
    public class Main : IOrderSender
    {
        /// <summary>
        /// Holds the last order built by fillOrderInfo. Status events report this order, and it
        /// stays unchanged when a new or void callback arrives with a null model.
        /// </summary>
        private OrderInfo orderInfo;
        /// <summary>
        /// Static, so MxikDataRepository reads this same config for its connection details.
        /// Constructing another Main or calling Start again replaces it for every reader.
        /// </summary>
        public static BraviniaConfig _BraviniaConfig { get; set; }
        public static CashInfo CashInfo { get; set; }
        public Main()
        {
            _BraviniaConfig = new BraviniaConfig();
            CashInfo = new CashInfo();
        }
        private BraviniaAuthListener braviniaListener { get; set; }

        public void Start(string configJson)
        {
            try
            {
                Logger.Log("BraviniaLibrary starting", false);

                // The config must be set before the cache warm-up below, because the menu fetch
                // reads its URL and login from this static property. A JSON null yields a default
                // config instead of null.
                _BraviniaConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<BraviniaConfig>(configJson) ?? new BraviniaConfig();
                CashInfo = new CashInfo();

                // Warms the menu cache. With an empty cache this call loads synchronously, so menu
                // data is fetched before any order arrives; the returned item is not used.
                MxikDataRepository.Get(0, 0);

                braviniaListener = new BraviniaAuthListener(_BraviniaConfig);
                // Subscribing before the listener starts means callbacks it raises once running
                // reach the handlers below.
                braviniaListener.OrderStatusChanged += BraviniaListener_OrderStatusChanged;
                braviniaListener.VoidOrderReceived += BraviniaListener_VoidOrderReceived;
                braviniaListener.NewOrderReceived += BraviniaListener_NewOrderReceived;
                braviniaListener.SessionClosed += BraviniaListener_SessionClosed;
                braviniaListener.Start();
                Logger.Log("BraviniaLibrary started", false);
            }
            catch (Exception ex)
            {
                // Failure is logged and Start is retried after one second with no limit, each
                // time on a new thread, so a config that always fails does not deepen the stack.
                Logger.Log("Start", ex, true);
                Thread.Sleep(1000);
                new Thread(() => Start(configJson)).Start();
            }
        }

        public void SetStatus(IInvoiceInfo status)
        {
            // Round-trips the status through JSON to read it as an InvoceInfo with status, data
            // and mustCloseApp. Fields absent from the serialized object keep their default
            // values.
            InvoceInfo model = Newtonsoft.Json.JsonConvert.DeserializeObject<InvoceInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(status));
            braviniaListener?.SetStatus(model.status, model.data);
            // On close the listener is stopped first, then the finish message goes to the payment
            // ports.
            if (model.mustCloseApp)
            {
                braviniaListener.Close();
                sendCloseForAccepts();
            }
            Logger.Log("SetStatus: 1 " + status.ToString(), false);
        }

        public event PlNewOrderHandler NewOrderReceived;

        public event PlNewOrderHandler VoidOrderReceived;

        public event PlOrderStatusHandler OrderStatusChanged;

        public event PlOrderFiscalHandler SetOrderFiscal;

        public event PlSessionClosedHandler SessionClosed;

        #region Private methods

        private void BraviniaListener_NewOrderReceived(decimal amount, OrderModel model, PaymentMethod paymentMethod)
        {
            fillOrderInfo(amount, model, paymentMethod);
            // Falls back to an empty OrderInfo only when no order has ever been filled, and to
            // AppType 0 when there is no config.
            NewOrderReceived?.Invoke(amount, orderInfo ?? new OrderInfo(), _BraviniaConfig?.AppType ?? 0);
        }

        private void BraviniaListener_VoidOrderReceived(decimal amount, OrderModel model, PaymentMethod paymentMethod)
        {
            fillOrderInfo(amount, model, paymentMethod);
            VoidOrderReceived?.Invoke(amount, orderInfo ?? new OrderInfo(), _BraviniaConfig?.AppType ?? 0);
        }

        private void BraviniaListener_OrderStatusChanged(PaymentStatus status)
        {
            // Reports whichever order was last filled, so a status change is tied to the most
            // recent new or void order.
            OrderStatusChanged?.Invoke(orderInfo ?? new OrderInfo(), status, _BraviniaConfig?.AppType ?? 0);
        }

        private void BraviniaListener_SessionClosed()
        {
            SessionClosed?.Invoke(_BraviniaConfig?.AppType ?? 0);
        }

        /// <summary>
        /// Each configured port gets its own connection on the local machine. The text Finish is
        /// sent as UTF-8, then one read waits for a reply before the client is closed. A failure on
        /// one port is logged and the loop moves on to the next.
        /// </summary>
        private void sendCloseForAccepts()
        {
            foreach (var item in _BraviniaConfig.PaymentPortsValue)
            {
                try
                {
                    TcpClient client = new TcpClient("127.0.0.1", item.Port);
                    using (NetworkStream stream = client.GetStream())
                    {
                        byte[] data = Encoding.UTF8.GetBytes("Finish");
                        stream.Write(data, 0, data.Length);

                        byte[] buffer = new byte[client.ReceiveBufferSize];
                        // The reply content is ignored; the read only waits until the peer answers
                        // or closes.
                        stream.Read(buffer, 0, client.ReceiveBufferSize);
                    }
                    client.Close();
                }
                catch (Exception ex)
                {
                    Logger.Log("sendCloseForAccepts-> send: ", ex, true);
                }
            }
        }

        /// <summary>
        /// Rebuilds orderInfo from the order model: totals and references first, then one Item per
        /// dish and combo across all sessions, then duplicates are merged. A null order returns
        /// early and leaves the previous orderInfo in place.
        /// </summary>
        private void fillOrderInfo(decimal amount, OrderModel order, PaymentMethod paymentMethod)
        {
            if (order == null)
                return;

            orderInfo = new OrderInfo();

            orderInfo.guid = order.Guid;
            orderInfo.number = order.SeqNumber;
            // Casting to long drops the fraction, so 1500.75 becomes 1500 for both the order sum
            // and the unpaid sum.
            orderInfo.orderSum = (long)amount;
            orderInfo.unpaidSum = (long)amount;
            // The discount is stored as a positive value: -300 becomes 300.
            orderInfo.discountSum = Math.Abs(order.DiscountSum);
            orderInfo.totalPieces = order.TotalPieces;
            orderInfo.paid = order.Paid;
            orderInfo.finished = order.Finished;

            orderInfo.employee = getInfo(order.Waiter);
            orderInfo.table = getInfo(order.Table);
            orderInfo.cashdesk = getInfo(order.Station);
            orderInfo.cashInfo = new Info(CashInfo?.Id ?? "", 0, CashInfo?.Name ?? "");

            orderInfo.guestCount = order.Guests.Count;
            orderInfo.open = order.OpenTime;
            orderInfo.paymentMethod = paymentMethod;
            orderInfo.RkPaymentCount = order.RkPaymentCount;

            orderInfo.items = new List<Item>();
            orderInfo.discounts = new List<Discount>();
            foreach (var session in order.Session)
            {
                foreach (var item in session.Dish)
                {
                    // Looks up fiscal data by dish Ident, which may refresh the cache once
                    // MxikUpdateMinute minutes have passed (120 without config). With no cached
                    // item, MXIK and package code fall back to 0000, and tax falls back to the
                    // config value, then to empty.
                    MenuItem menuItem = MxikDataRepository.Get(item.Id, _BraviniaConfig?.MxikUpdateMinute ?? 120);

                    orderInfo.items.Add(new Item
                    {
                        price = item.Price,
                        count = item.Quantity,
                        code = item.Code,
                        name = item.Name,
                        mxik = menuItem?.MXIK ?? "0000",
                        packageCode = menuItem?.PackageCode ?? "0000",
                        tax = menuItem?.Tax ?? _BraviniaConfig?.Tax ?? "",
                        units = _BraviniaConfig.DefaultUnit
                    });
                }

                foreach (var item in session.Combo)
                {
                    // Combos are looked up and mapped exactly as dishes are.
                    MenuItem menuItem = MxikDataRepository.Get(item.Id, _BraviniaConfig?.MxikUpdateMinute ?? 120);

                    orderInfo.items.Add(new Item
                    {
                        price = item.Price,
                        count = item.Quantity,
                        code = item.Code,
                        name = item.Name,
                        mxik = menuItem?.MXIK ?? "0000",
                        packageCode = menuItem?.PackageCode ?? "0000",
                        tax = menuItem?.Tax ?? _BraviniaConfig?.Tax ?? "",
                        units = _BraviniaConfig.DefaultUnit
                    });
                }

                foreach (var discount in session.Discount)
                {
                    orderInfo.discounts.Add(new Discount
                    {
                        Amount = discount.Amount,
                        Code = discount.Code,
                        Name = discount.Name
                    });
                }

                // With finished equal to 1, the first session sets close to its RemindTime. A
                // later session with a later RemindTime replaces it, and one that is not later
                // sets the default DateTime. Unfinished orders with at least one session get the
                // default DateTime.
                if (orderInfo.finished == 1)
                {
                    if (orderInfo.close == null || orderInfo.close.Value < session.RemindTime)
                        orderInfo.close = session.RemindTime;
                    else
                        orderInfo.close = new DateTime();
                }
                else
                    orderInfo.close = new DateTime();
            }

            // Lines equal on code, name, price, MXIK, tax, package code and unit are merged, their
            // counts summed and then divided by 1000. For example, two lines of 2000 and 3000
            // become one line with count 5.
            orderInfo.items = orderInfo.items
                .GroupBy(d => new
                {
                    d.code,
                    d.name,
                    d.price,
                    d.mxik,
                    d.tax,
                    d.packageCode,
                    d.units
                }, d => d.count)
                .Select(gr => new Item
                {
                    price = gr.Key.price,
                    name = gr.Key.name,
                    code = gr.Key.code,
                    count = gr.Sum(d => d) / 1000,
                    mxik = gr.Key.mxik,
                    tax = gr.Key.tax,
                    packageCode = gr.Key.packageCode,
                    units = gr.Key.units
                })
                .ToList();
        }
        #endregion

        #region model
        /// <summary>
        /// A null reference gives an empty Info rather than null, so the employee, table and
        /// cashdesk fields are never null.
        /// </summary>
        private Info getInfo(RefModel model)
        {
            if (model == null)
                return new Info();
            return new Info(model.Id, model.Code, model.Name);
        }
        #endregion
    }
}
