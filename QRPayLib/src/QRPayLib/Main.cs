/*
 * Runs one payment order at a time. Cash-register plugins raise events that open an order in
 * currentOrder and create an invoice with the chosen provider, and a POS terminal request can run
 * alongside it. A 3-second timer polls the provider for the result and also triggers periodic
 * fiscal and payment-info uploads. Every status goes through sendInfo, which fiscalizes paid
 * orders on the virtual fiscal drive, stores the status, notifies the plugins and clears
 * currentOrder on a final status. The constructor must run before Start, and Stop ends the
 * session; the timer, plugin threads, the terminal task and the cancel listener all share
 * currentOrder, lastOrderInfo and postTerminalService.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using QRPay;
using QRPay.Helpers;
using QRPay_Base.Enums;
using QRPay_Base.Interfaces;
using QRPay_Base.Models;
using QRPayLib.Data;
using QRPayLib.Helpers;
using QRPayLib.Models;
using QRPayLib.Models.PluginHelpers;
using QRPayLib.Repositories;
using QRPayLib.Services.DushabeCityService;
using QRPayLib.Services.MulticardService;
using QRPayLib.Services.PaymentService;
using QRPayLib.Services.PostTerminalService;
using QRPayLib.Services.SoliqService;
using QRPayLib.Services.TcpSender;
using QRPayLib.Services.UzQrService;
using QRPayLib.Services.UzQrService.Models;
using CaldaFen;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Receipt = CaldaFen.Receipt;
using Timer = System.Timers.Timer;

namespace QRPayLib
{
    /// <summary>
    /// Holds at most one order in progress at a time; a new order from a plugin replaces whatever
    /// currentOrder held before.
    /// </summary>
    public class Main : IMain
    {
        /// <summary>
        /// Pairs an id built from the order guid and amount with the last known status; the timer
        /// re-reports a Payed status recorded here on its next tick while an order is still
        /// current.
        /// </summary>
        public class LastOrderInfo
        {
            public LastOrderInfo(string id, PaymentStatus status)
            {
                Id = id;
                Status = status;
            }

            public string Id { get; set; }
            public PaymentStatus Status { get; set; }
        }
        /// <summary>
        /// Static, so one dictionary is shared by every Main instance and every thread.
        /// </summary>
        public static ConcurrentDictionary<string, string> memoryToken = new ConcurrentDictionary<string, string>();
        private IConfiguration configuration;
        /// <summary>
        /// The single order in progress, or null when there is none. It is set by
        /// cash_NewOrderReceived and cleared by sendInfo on any final status and by
        /// CancelCurrentOrder. It is read and replaced from several threads.
        /// </summary>
        private OrderData currentOrder;
        /// <summary>
        /// Order-sender plugins filled by loadPlugins; sendForCashPlugins passes every reported
        /// status to each of them in list order.
        /// </summary>
        private List<IOrderSender> cashes = new();
        /// <summary>
        /// Non-null only from the start of a terminal request until its reply arrives, a QR-only
        /// fallback, or a cancellation. While it is set, the timer applies the terminal timeout and
        /// sendInfo forwards statuses to the terminal.
        /// </summary>
        private PostTerminalApiService postTerminalService;
        private AppSetting appSetting;
        private MultyCardConfig multyCardConfig;
        private DCConfig dcConfig;
        private PostTerminalConfig postConfig;
        private VirtualPosConfig virtualPosConfig;
        private AppConfig qrAppConfig;
        private FiscalSetting fiscalSetting;
        /// <summary>
        /// Tracks the newest order from cash_NewOrderReceived and is not cleared with currentOrder,
        /// so its status outlives the order it describes.
        /// </summary>
        private LastOrderInfo lastOrderInfo;
        private QRPayLib.Helpers.ScanReaderHelper scanHelper;
        private QRPayLib.Helpers.AppUpdaterChecker appUpdater;
        private PaymentAggregatorSetting paymentAggregatorSetting;



        public event OrderInfoEvent OrderInfoChanged;

        /// <summary>
        /// Reads each settings section and falls back to a default instance when a section is
        /// missing, so later code can read these fields without null checks. Exceptions are logged
        /// and not rethrown, so the object can exist with some fields left unset.
        /// </summary>
        public Main(IConfiguration configuration)
        {
            try
            {
                new KillOtherRunningThisApp().Start();
                Logger.Log("Main start", true);
                this.configuration = configuration;
                appSetting = configuration.GetSection("AppInfo").Get<AppSetting>() ?? new AppSetting();
                multyCardConfig = configuration.GetSection("MultyCard").Get<MultyCardConfig>() ?? new MultyCardConfig();
                dcConfig = configuration.GetSection("DCConfig").Get<DCConfig>() ?? new DCConfig();
                postConfig = configuration.GetSection("PostTerminal").Get<PostTerminalConfig>() ?? new PostTerminalConfig();
                virtualPosConfig = configuration.GetSection("VirtualPos").Get<VirtualPosConfig>() ?? new VirtualPosConfig();
                qrAppConfig = configuration.GetSection("QrAppConfig").Get<AppConfig>() ?? new AppConfig();
                fiscalSetting = configuration.GetSection("Fiscal").Get<FiscalSetting>() ?? new FiscalSetting();
                paymentAggregatorSetting = configuration.GetSection("PaymentAggregator").Get<PaymentAggregatorSetting>() ?? new PaymentAggregatorSetting();
                // UpdateInfo has no fallback and can reach AppUpdaterChecker as null when the
                // section is missing.
                var updateInfo = configuration.GetSection("UpdateInfo").Get<UpdateInfo>();


                appUpdater = new QRPayLib.Helpers.AppUpdaterChecker(updateInfo);
                appUpdater.Start();

                // Only creates the timer; Start attaches Timer_Elapsed and starts it.
                // Timer_Elapsed relies on this 3000 ms spacing for its ten-second and hourly
                // windows.
                timer = new Timer(3000);
            }
            catch (Exception ex)
            {
                Logger.Log("Main Error", ex, true);
            }
        }

        private CancelListener cancelListener;
        /// <summary>
        /// Runs its steps in order: timer, database migration, QR app check, optional cancel
        /// listener, then plugins. If any step throws, Start waits one second and runs again on a
        /// new thread, repeating until one run gets through. Steps that had already succeeded run
        /// again on each retry.
        /// </summary>
        public void Start()
        {
            try
            {
                // Start can run again after a failure, so the handler is detached before it is
                // attached: each run leaves it attached once.
                timer.Elapsed -= Timer_Elapsed;
                timer.Elapsed += Timer_Elapsed;
                timer.Start();

                // Applies pending EF Core migrations before any plugin is loaded, so orders arrive
                // only after the schema is brought up to date.
                using (var context = new QRContext())
                {
                    context.Database.Migrate();
                }

                var sender = new QrAppSender(this, qrAppConfig);
                sender.CheckAppIsRunning();

                // The cancel listener uses the next port after PortListener, for example 5000
                // gives 5001. It is skipped when PortListener is zero or negative, and its
                // InvoiceCanceled event goes to CancelCurrentOrder.
                if (qrAppConfig.PortListener > 0)
                {
                    cancelListener = new CancelListener(qrAppConfig.PortListener + 1);
                    cancelListener.InvoiceCanceled += CancelCurrentOrder;
                    cancelListener.Start();
                }

                // loadPlugins catches its own exceptions, so a plugin failure is logged without
                // triggering Start's retry.
                loadPlugins();
                Logger.Log("QrPayLibStart Allplugins started", false);
            }
            catch (Exception ex)
            {
                Logger.Log("QrPayLibStart: ", ex, false);
                Thread.Sleep(1000);
                // Retries on a fresh thread instead of looping, so the caller's thread is released
                // after the one-second pause.
                new Thread(Start).Start();
                return;
            }
        }

        private Timer timer;
        /// <summary>
        /// Whether a Z-report session is believed open on the virtual fiscal drive. getFiscalData
        /// sets it after a successful or already-opened reply, and it is cleared by
        /// cash_SessionClosed and by the virtualPosNotOpened error.
        /// </summary>
        private bool isOpenPosSession;
        /// <summary>
        /// Allows exactly one retry of a sale after a virtualPosTimePast error; getFiscalData
        /// resets it after any send that does not take that retry.
        /// </summary>
        private bool isRepeatTimePast;
        /// <summary>
        /// Error codes compared with the fiscal drive's replies in getFiscalData.
        /// </summary>
        private const int virtualPosAlreadyOpened = 36912;
        private const int virtualPosNotOpened = 36909;
        private const int virtualPosTimePast = 36888;

        /// <summary>
        /// Fires every 3 seconds on a thread-pool thread. While an order has an invoice id, it asks
        /// the provider matching PaymentMethod: DC goes to DushanbeCityService, UzQrRahmat to
        /// UzQrApiService, and any other method to BasePaymentService. It then applies the terminal
        /// timeout and runs the time-based uploads. A new service object is built from the settings
        /// on every tick.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                var now = DateTime.Now;
                if (currentOrder != null)
                {
                    if (!string.IsNullOrEmpty(currentOrder?.invoiceId))
                    {
                        if (currentOrder.PaymentMethod == PaymentMethod.DC)
                        {
                            var status = new DushanbeCityService(dcConfig).RecieptStatus(currentOrder?.invoiceId, currentOrder.Amount);
                            // Only success is acted on for DC; any other reply leaves the order
                            // waiting for the next tick.
                            if (status.success)
                            {
                                Logger.Log("DushanbeCityService success", false);

                                if (currentOrder != null)
                                {
                                    currentOrder.PayedFrom = OrderData.PayedType.DushanbeCity;
                                    Console.WriteLine($"sendInfo: 1");
                                    sendInfo(new MulticardInvoice(currentOrder, PaymentStatus.Payed, ""), "");
                                    if (lastOrderInfo != null)
                                    {
                                        lastOrderInfo.Status = PaymentStatus.Payed;
                                    }
                                }
                            }
                        }
                        else if (currentOrder.PaymentMethod == PaymentMethod.UzQrRahmat)
                        {
                            var status = new UzQrApiService(multyCardConfig).ReceiptStatus(currentOrder?.invoiceId);
                            // The provider's status string is compared with the enum names.
                            // success reports Payed, while canceled or error reports Error. Any
                            // other value, or a null reply, keeps waiting.
                            if (status?.data?.status == PaymentInfoStatus.success.ToString())
                            {
                                if (currentOrder != null)
                                {
                                    currentOrder.PayedFrom = OrderData.PayedType.UzQrRahmat;
                                    Console.WriteLine($"sendInfo: 1");
                                    sendInfo(new MulticardInvoice(currentOrder, PaymentStatus.Payed, ""), "");
                                    if (lastOrderInfo != null)
                                    {
                                        lastOrderInfo.Status = PaymentStatus.Payed;
                                    }
                                }
                            }
                            else if (status?.data?.status == PaymentInfoStatus.canceled.ToString() || status?.data?.status == PaymentInfoStatus.error.ToString())
                            {
                                if (currentOrder != null)
                                {
                                    Console.WriteLine($"sendInfo: 1");
                                    sendInfo(new MulticardInvoice(currentOrder, PaymentStatus.Error, ""), "");
                                    if (lastOrderInfo != null)
                                    {
                                        lastOrderInfo.Status = PaymentStatus.Error;
                                    }
                                }
                            }
                        }
                        else
                        {
                            var status = new BasePaymentService(multyCardConfig).RecieptIsPayed(currentOrder?.invoiceId);
                            // Item1 means paid and Item2 means failed. Item1 is checked first, so
                            // a paid result wins if both are set.
                            if (status.Item1)
                            {
                                if (currentOrder != null)
                                {
                                    currentOrder.PayedFrom = OrderData.PayedType.Rahmat;
                                    Console.WriteLine($"sendInfo: 1");
                                    sendInfo(new MulticardInvoice(currentOrder, PaymentStatus.Payed, ""), "");
                                    if (lastOrderInfo != null)
                                    {
                                        lastOrderInfo.Status = PaymentStatus.Payed;
                                    }
                                }
                            }
                            else if (status.Item2)
                            {
                                if (currentOrder != null)
                                {
                                    Console.WriteLine($"sendInfo: 1");
                                    sendInfo(new MulticardInvoice(currentOrder, PaymentStatus.Error, ""), "");
                                    if (lastOrderInfo != null)
                                    {
                                        lastOrderInfo.Status = PaymentStatus.Error;
                                    }
                                }
                            }
                        }
                    }

                    // lastOrderInfo can be set to Payed by the new-order thread or the terminal
                    // task, so a payment recorded there is reported again on the next tick while
                    // an order is current.
                    if (lastOrderInfo.Status == PaymentStatus.Payed)
                    {
                        Console.WriteLine($"sendInfo: 3");
                        sendInfo(new MulticardInvoice(currentOrder, PaymentStatus.Payed, ""),"");
                    }

                    // Rejects a terminal payment that outlives its timeout. For example, an order
                    // created at 12:00:00 with Timeout 60 is rejected on the first tick after
                    // 12:01:00, as long as the terminal call is still pending (postTerminalService
                    // is cleared when its reply arrives).
                    if (postTerminalService != null && currentOrder != null)
                        if (currentOrder.CreateDate.AddSeconds(postConfig.Timeout) < DateTime.Now && currentOrder != null)
                        {
                            Console.WriteLine($"sendInfo: 4");
                            sendInfo(new MulticardInvoice(currentOrder, PaymentStatus.Rejected, "From PostTerminal"), "");
                        }
                }

                // Matches seconds ending in 0 or 1. With 3-second ticks not every ten-second span
                // is hit: ticks at :09 and :12 skip the :10–:11 window, while ticks at :21 and :30
                // both match.
                if (now.Second % 10 == 0 || now.Second % 10 == 1)
                {
                    var fiscal =  new FiscalRepository(fiscalSetting, multyCardConfig);
                    fiscal.SendFiscalData();
                }

                // Runs on the tick in the first three seconds of each hour: the ticks are 3000 ms
                // apart, so one of them falls there.
                if (now.Minute == 0)
                {
                    if (now.Second < 3)
                    {
                        // Runs on a pool thread, so a slow upload can overlap the next tick.
                        new QRPay.Helpers.PaymentInfoSender(appSetting).SendData();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("timer_elapsed: ", ex, true);
            }
        }

        /// <summary>
        /// Replaces cashes with the order-sender plugins found by PluginService and starts the
        /// desktop plugins with this instance as their host. It then subscribes the five cash
        /// handlers on each sender. An exception partway through leaves the later senders
        /// unsubscribed.
        /// </summary>
        private void loadPlugins()
        {
            try
            {
                var pluginService = new PluginService(configuration);
                cashes = pluginService.GetOrderSenderPlugin();
                pluginService.GetDesktopPluginAndStart(this);
                foreach (IOrderSender sender in cashes)
                {
                    sender.NewOrderReceived += cash_NewOrderReceived;
                    sender.VoidOrderReceived += cash_VoidOrderReceived;
                    sender.OrderStatusChanged += cash_OrderStatusChanged;
                    sender.SetOrderFiscal += cash_SetOrderFiscal;
                    sender.SessionClosed += cash_SessionClosed;
                }
            }
            catch (Exception e)
            {
                Logger.Log("loadPlugins error", e, true);
            }
        }

        /// <summary>
        /// Closes the Z-report, blocking on the call, and then marks the session closed so the next
        /// fiscalization opens a new one. If the close throws, the flag keeps its previous value.
        /// </summary>
        private void cash_SessionClosed(int app)
        {
            try
            {
                var fiscalDriveAPI = new FiscalDriveAPI(virtualPosConfig.Url, virtualPosConfig.FactoryId);
                _ = fiscalDriveAPI.CloseZReport().Result;
                isOpenPosSession = false;
            }
            catch (Exception ex)
            {
                Logger.Log("cash_SessionClosed", ex, true);
            }
        }

        /// <summary>
        /// Returns at once and does the work on a new thread. The order id is guid plus amount
        /// text, so guid "abc" with 1500 gives "abc1500". The amount passed to OrderData.New is
        /// truncated to int, so 1500.75 becomes 1500.
        /// </summary>
        public void cash_NewOrderReceived(decimal amount, OrderInfo model, int app)
        {
            new Thread(() =>
            {
                try
                {
                    string uuid = model.guid + amount.ToString();
                    lastOrderInfo = new LastOrderInfo(uuid, PaymentStatus.InProcess);

                    Logger.Log($"New amount: {amount}");
                    // fillPackageCode contains no await, so although it is async void it finishes
                    // before the next line, and package codes are filled before the order is
                    // built.
                    fillPackageCode(model);
                    currentOrder = OrderData.New((int)amount, model);
                    var notcreated = "";
                    var isPayed = false;

                    // Rahmat and Both create or fetch a receipt. A canceled receipt is reactivated
                    // and a new one is created, which replaces res. A failure puts the provider's
                    // error into notcreated with a leading space, so the string is non-empty even
                    // when the error text is empty.
                    if (currentOrder.PaymentMethod == PaymentMethod.Rahmat || currentOrder.PaymentMethod == PaymentMethod.Both)
                    {
                        var res = new BasePaymentService(multyCardConfig).CreateOrGetReceipt(amount, model);
                        if (res.IsSuccess && !string.IsNullOrEmpty(res.InvoiceId))
                        {
                            if (res.IsCanceled)
                            {
                                new BasePaymentService(multyCardConfig).ActivateReceipt(res.InvoiceId);
                                res = new BasePaymentService(multyCardConfig).CreateReceipt(amount, model);
                            }
                            currentOrder.SetInvoiceData(res.InvoiceId, res.QrUrl, res.Phone);

                            if (res.IsPayed)
                            {
                                currentOrder.PayedFrom = OrderData.PayedType.Rahmat;
                                isPayed = true;
                            }
                        }
                        else
                        {
                            notcreated = " " + res.Error;
                        }
                    }

                    // The terminal request runs on its own task, so this thread carries on and
                    // reports the QR invoice without waiting for the terminal.
                    if (currentOrder.PaymentMethod == PaymentMethod.PostTerminal || currentOrder.PaymentMethod == PaymentMethod.Both)
                    {
                        sendInvoiceToPostTerminal(amount);
                    }


                    if (currentOrder.PaymentMethod == PaymentMethod.DC)
                    {
                        var orderDetail = new OrderDetail();
                        orderDetail.Fill(model);

                        var res = new DushanbeCityService(dcConfig).CreateReciept(amount, orderDetail);
                        // An empty uuid sets no invoice data and adds nothing to notcreated, so
                        // the order is still reported as InProcess below.
                        if (!string.IsNullOrEmpty(res.uuid))
                        {
                            currentOrder.SetInvoiceData(res.uuid, res.checkout_url, res.phone);
                        }
                    }

                    if (currentOrder.PaymentMethod == PaymentMethod.UzQrRahmat)
                    {
                        var res = new UzQrApiService(multyCardConfig).CreateOrGetReceipt(amount, model);
                        if (res != null && !string.IsNullOrEmpty(res.uuid))
                        {
                            currentOrder.SetInvoiceData(res.uuid, res.checkout_url, res.phone);

                            if (res.status == PaymentInfoStatus.success.ToString())
                            {
                                currentOrder.PayedFrom = OrderData.PayedType.UzQrRahmat;
                                isPayed = true;
                            }
                        }
                    }


                    // Picks one report: paid with no error gives Payed, no error gives InProcess
                    // with the waiting note, and any error text gives Error with that text trimmed
                    // as the note.
                    if (string.IsNullOrEmpty(notcreated) & isPayed)
                    {
                        Console.WriteLine($"sendInfo: 5 (already payed)");
                        sendInfo(new MulticardInvoice(currentOrder, PaymentStatus.Payed, ""),"");
                        if (lastOrderInfo != null)
                        {
                            lastOrderInfo.Status = PaymentStatus.Payed;
                        }
                    }
                    else if (string.IsNullOrEmpty(notcreated))
                    {
                        Console.WriteLine($"sendInfo: 5");
                        sendInfo(new MulticardInvoice(currentOrder, PaymentStatus.InProcess, "To'lov kutilmoqda\r\nОжидание оплаты"), "To'lov kutilmoqda\r\nОжидание оплаты");
                    }
                    else
                    {
                        Console.WriteLine($"sendInfo: 6");
                        sendInfo(new MulticardInvoice(currentOrder, PaymentStatus.Error, notcreated), notcreated.Trim());
                    }
                }
                catch (Exception ex)
                {
                    // A cancelled request drops the terminal service and reports nothing for the
                    // order.
                    if (ex is TaskCanceledException || ex.InnerException is TaskCanceledException)
                    {
                        postTerminalService = null;
                        return;
                    }

                    Console.WriteLine($"sendInfo: 7");
                    sendInfo(new MulticardInvoice(currentOrder, PaymentStatus.Error, ex.Message), ex.Message);
                }

            }).Start();
        }

        public void cash_VoidOrderReceived(decimal amount, OrderInfo model, int app)
        {
            cancelPayment(model, amount);
        }

        /// <summary>
        /// Forwards a status reported by a plugin for whatever order is current; the plugin's model
        /// is not used, and the call is ignored when there is no order.
        /// </summary>
        private void cash_OrderStatusChanged(OrderInfo model, PaymentStatus status, int app)
        {
            try
            {
                if (currentOrder == null)
                {
                    return;
                }

                Console.WriteLine($"sendInfo: 8");
                sendInfo(new MulticardInvoice(currentOrder, status, ""),"");
            }
            catch (Exception ex)
            {
                Logger.Log("cash_OrderStatusChanged", ex, true);
            }
        }

        private readonly object sendLock = new object();
        /// <summary>
        /// Handles every status report. It logs, snapshots the order, fiscalizes Payed and
        /// TerminalPayed, and stores the status. Then it tells the terminal, the cash plugins and,
        /// for QR-based methods, the desktop plugins. Any status other than NewOrderCreated or
        /// InProcess counts as final and clears currentOrder at the end.
        /// </summary>
        private void sendInfo(MulticardInvoice model, string note)
        {
            // One status at a time: a second report of the same order waits here and then finds
            // currentOrder already cleared.
            lock (sendLock)
            try
            {
                if (model == null)
                {
                    Logger.Log("sendInfo model is null");
                    return;
                }
                Logger.Log("sendInfo: " + JsonConvert.SerializeObject(model));
                Console.WriteLine("sendInfo: " + JsonConvert.SerializeObject(model));

                var fiscalInfo = string.Empty;

                // With no current order nothing is stored or sent, even if the model carries data
                // of its own.
                if (currentOrder == null)
                {
                    return;
                }

                // Takes a deep copy of the current order through a JSON round trip. Other threads
                // (the timer, the terminal task, the cancel listener) can replace currentOrder
                // while this method runs, so everything below reads the snapshot. Changes made to
                // the copy, such as IsSendedToFix set inside getFiscalData, are not written back to
                // currentOrder; the lock keeps a second report from fiscalizing it again.
                var copiedOrder = JsonConvert.DeserializeObject<OrderData>(JsonConvert.SerializeObject(currentOrder));

                Logger.Log("getFiscalData: ");
                // Only paid statuses are fiscalized; for every other status fiscalInfo stays
                // empty, and that empty value is what SetStatus and the desktop plugins receive.
                if (model.status == PaymentStatus.Payed || model.status == PaymentStatus.TerminalPayed)
                {
                    fiscalInfo = getFiscalData(copiedOrder.invoiceId, copiedOrder);
                    var fiscal = new FiscalRepository(fiscalSetting, multyCardConfig);
                    fiscal.CreateData(copiedOrder);
                }

                try
                {
                    if (model.status != PaymentStatus.NewOrderCreated && model.status != PaymentStatus.InProcess)
                    {
                        new QRPayLib.Repositories.PaymentRepository().SetStatus(model.uuid, model.status, fiscalInfo);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("sendInfo PaymentRepository.SetStatus: ", ex, false);
                }

                try
                {
                    if (model.status != PaymentStatus.NewOrderCreated && model.status != PaymentStatus.InProcess)
                    {
                        // A payment taken by the terminal itself is not echoed back to it. The
                        // flag is true when the status's numeric value is below 250.
                        if (copiedOrder.PayedFrom != OrderData.PayedType.PostTerminal)
                        {
                            postTerminalService?.SendStatus(copiedOrder.qrLink, (int)model.status < 250);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("postTerminalService send: ", ex, false);
                }

                Logger.Log("sendForCashPlugins ");
                sendForCashPlugins(model);
                // Reads currentOrder rather than the copy. A PostTerminal-only order is never
                // announced to desktop plugins.
                if (currentOrder?.PaymentMethod == PaymentMethod.Rahmat ||
                    currentOrder?.PaymentMethod == PaymentMethod.Both ||
                    currentOrder?.PaymentMethod == PaymentMethod.DC ||
                    currentOrder?.PaymentMethod == PaymentMethod.UzQrRahmat)
                {
                    sendForDesktopPlugins(model.status, note ?? "", copiedOrder.Amount, copiedOrder.qrLink, fiscalInfo, copiedOrder.invoiceId);
                }

                if (model.status != PaymentStatus.NewOrderCreated && model.status != PaymentStatus.InProcess)
                {
                    currentOrder = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("sendInfo", ex, true);
            }
        }

        /// <summary>
        /// Raises OrderInfoChanged. If a subscriber throws, the subscribers after it in the
        /// invocation list do not receive this status.
        /// </summary>
        private void sendForDesktopPlugins(PaymentStatus status, string note, int amount, string qrlink, string jsonData, string invoiceId)
        {
            try
            {
                OrderInfoChanged?.Invoke(amount, qrlink, status, jsonData, note, invoiceId);
            }
            catch (Exception ex)
            {
                Logger.Log("sendForDesktopPlugins", ex, true);
            }
        }

        /// <summary>
        /// An exception from one plugin ends the loop, so the plugins after it miss this status.
        /// </summary>
        private void sendForCashPlugins(IInvoiceInfo status)
        {
            try
            {
                foreach (var item in cashes)
                {
                    item.SetStatus(status);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("sendForCashPlugins", ex, true);
            }
        }

        /// <summary>
        /// Fills an empty packageCode from the item's mxik through PackageService. A null model or
        /// item list leaves nothing to do, and an exception stops the loop with the earlier items
        /// already filled.
        /// </summary>
        private async void fillPackageCode(OrderInfo model)
        {
            try
            {
                foreach (var item in model?.items ?? new List<QRPay_Base.Models.Item>())
                {
                    if (string.IsNullOrEmpty(item.packageCode) && !string.IsNullOrEmpty(item.mxik))
                    {
                        item.packageCode = PackageService.GetPackageCode(item.mxik);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("fillPackageCode", ex);
            }
        }

        /// <summary>
        /// Does nothing when no terminal Url is configured. Otherwise it sets postTerminalService
        /// before the access check, so the timer's timeout applies while the terminal waits. It
        /// clears the field as soon as the reply arrives.
        /// </summary>
        private void sendInvoiceToPostTerminal(decimal amount)
        {
            if (!string.IsNullOrEmpty(postConfig.Url))
            {
                Task.Run(() =>
                {
                    try
                    {
                        postTerminalService = new PostTerminalApiService(postConfig.Url, postConfig.Timeout);
                        if (postTerminalService.IsPosAccess())
                        {
                            var response = postTerminalService.CreateReciept(amount, currentOrder?.qrLink);
                            postTerminalService = null;
                            Logger.Log("Post-terminal result: " + JsonConvert.SerializeObject(response));

                            // The order may have been paid by QR, timed out or canceled while the
                            // terminal waited; in that case the reply is only logged.
                            if (currentOrder == null)
                            {
                                return;
                            }

                            if (response.isPayed)
                            {
                                // Counts the terminal payment only if no other source has already
                                // marked the order as paid.
                                if (currentOrder.PayedFrom == OrderData.PayedType.None)
                                {
                                    currentOrder.PayedFrom = OrderData.PayedType.PostTerminal;

                                    Console.WriteLine($"sendInfo: 11");
                                    sendInfo(new MulticardInvoice(currentOrder, PaymentStatus.Payed, ""), "");
                                    if (lastOrderInfo != null)
                                    {
                                        lastOrderInfo.Status = PaymentStatus.Payed;
                                    }
                                }
                            }
                            else
                            {
                                Console.WriteLine($"sendInfo: 12");
                                sendInfo(new MulticardInvoice(currentOrder, PaymentStatus.Error, response.DESCRIPTION), response.DESCRIPTION);
                            }
                        }
                        else
                        {
                            // With Both the QR invoice stays open, so only the terminal is dropped.
                            if (currentOrder?.PaymentMethod == PaymentMethod.Both)
                            {
                                postTerminalService = null;
                                Logger.Log("Post-terminal not access");
                                return;
                            }
                            // A terminal-only order cannot be paid any other way, so an
                            // unreachable terminal ends it with an Error status.
                            currentOrder.PayedFrom = OrderData.PayedType.PostTerminal;
                            Console.WriteLine($"sendInfo: 13");
                            sendInfo(new MulticardInvoice(currentOrder, PaymentStatus.Error, "Post-terminal aktiv holatda emas\r\nPos-терминал не активен"), "Post-terminal aktiv holatda emas\r\nPos-терминал не активен");
                            if (lastOrderInfo != null)
                            {
                                lastOrderInfo.Status = PaymentStatus.Error;
                            }
                            Logger.Log("Post-terminal not access");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Cancellations are expected and not logged; other errors are logged
                        // without reporting a status.
                        if (!(ex is TaskCanceledException || ex.InnerException is TaskCanceledException))
                        {
                            Logger.Log("PostTerminalApiService: CreateReciept-> ", ex);
                        }
                    }
                });

            }
        }

        /// <summary>
        /// Returns the fiscal drive's reply as JSON, or an empty string when fiscalization is off,
        /// the uuid is null, the order was already sent, or an exception occurs. The order is
        /// marked as sent before the request so that a repeat call returns early.
        /// </summary>
        private string getFiscalData(string uuid, OrderData orderData)
        {
            try
            {
                if (!virtualPosConfig.IsAccess)
                {
                    return "";
                }

                if (uuid == null)
                {
                    return "";
                }

                if (orderData?.IsSendedToFix == true)
                {
                    return "";
                }

                if (orderData != null)
                {
                    orderData.IsSendedToFix = true;
                }
                Logger.Log("Virtual config: " + JsonConvert.SerializeObject(virtualPosConfig));

                // Opens a Z-report only when no session is known. A clean reply or
                // virtualPosAlreadyOpened marks it open, and any other error leaves the flag
                // false, so the sale is still attempted.
                if (!isOpenPosSession)
                {
                    try
                    {
                        var openZReport = new FiscalDriveAPI(virtualPosConfig.Url, virtualPosConfig.FactoryId).OpenZReport().Result;
                        if (openZReport.Error?.Code == virtualPosAlreadyOpened)
                        {
                            isOpenPosSession = true;
                        }
                        if (openZReport.Error == null)
                        {
                            isOpenPosSession = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("getFiscalData open-> " + uuid, ex, true);
                    }
                }
                // Последний этап - SendSaleReceipt
                var receipt = new Receipt();
                receipt.Time = DateTime.Now;
                receipt.Location = new Location { Latitude = virtualPosConfig.Latitude, Longitude = virtualPosConfig.Longitude };
                // The whole order amount is recorded as card payment, with no cash part.
                receipt.ReceivedCard = orderData.Amount;
                receipt.ReceivedCash = 0;
                receipt.ExtraInfo = new ExtraInfo { PhoneNumber = orderData.phone, QRPaymentProvider = 0, QRPaymentID = "", TIN = "" };

                receipt.Items = new List<CaldaFen.Item>();
                // For example, price 11200, count 1 and TaxInt 12 give VAT 11200*12/112 = 1200.
                // The price is cast to int, so any fraction is dropped, and TaxInt 0 gives VAT 0.
                foreach (var item in orderData?.Order.items)
                {
                    // Quantity is sent as count times 1000, for example 1.5 becomes 1500. VAT is the
                    // tax included in the line's price times count, at VATPercent.
                    receipt.Items.Add(new CaldaFen.Item { Amount = (int)(item.count * 1000), Barcode = "", CommissionInfo = new CommissionInfo { PINFL = "", TIN = "" }, Discount = 0, Label = "", Name = item.name, PackageCode = item.packageCode, Price = (int)item.price, Other = 0, SPIC = item.mxik, Units = 1, VAT = (int)Math.Round(item.price * item.count * item.TaxInt / (100 + item.TaxInt)), VATPercent = item.TaxInt });
                }

                Logger.Log("getFiscalData ->SendSaleReceipt->receipt-> " + uuid + " " + JsonConvert.SerializeObject(receipt), true);
                var fix = new FiscalDriveAPI(virtualPosConfig.Url, virtualPosConfig.FactoryId).SendSaleReceipt(receipt).Result;
                // virtualPosNotOpened clears the session flag and calls this method again, which
                // reopens the Z-report first. virtualPosTimePast is retried once: a second such
                // error in a row falls through and returns the error reply.
                if (fix.Error != null)
                {
                    if (fix.Error.Code == virtualPosNotOpened)
                    {
                        isOpenPosSession = false;
                        orderData.IsSendedToFix = false;
                        return getFiscalData(uuid, orderData);
                    }
                    if (fix.Error.Code == virtualPosTimePast && !isRepeatTimePast)
                    {
                        isRepeatTimePast = true;
                        orderData.IsSendedToFix = false;
                        return getFiscalData(uuid, orderData);
                    }
                }
                // Reset here so that the next sale gets its own time-past retry.
                isRepeatTimePast = false;

                var returnData = JsonConvert.SerializeObject(fix);

                Logger.Log("getFiscalData ->SendSaleReceipt-> " + uuid + ": " + returnData, true);
                // Sends the receipt's QR URL, or an empty string, through the same handler the
                // plugins use, with app 0.
                cash_SetOrderFiscal(uuid, fix.Result?.QRCodeURL ?? "", 0);

                return returnData;
            }
            catch (Exception ex)
            {
                Logger.Log("getFiscalData-> " + uuid, ex, true);
                return "";
            }
        }

        /// <summary>
        /// Called both by plugins and by getFiscalData; it builds a new MulticardApiService for
        /// each call and passes the uuid and fiscal data to SetFiscalReciept.
        /// </summary>
        private void cash_SetOrderFiscal(string uuid, string fiscalData, int app)
        {
            try
            {
                Logger.Log($"Main setOrderFiscal from plugin: id: {uuid} f:{fiscalData} a:{app}", true);
                var multicardService = new MulticardApiService(multyCardConfig);
                multicardService.SetFiscalReciept(uuid, fiscalData);
            }
            catch (Exception ex)
            {
                Logger.Log("cash_SetOrderFiscal-> " + fiscalData, ex, true);
            }
        }

        /// <summary>
        /// Acts only when the requested id equals the current invoice id; an empty id or a mismatch
        /// is logged and ignored. The order is reported as Error and then cleared even if sendInfo
        /// throws. lastOrderInfo is set to Error so the timer does not re-report a Payed status.
        /// </summary>
        public void CancelCurrentOrder(string invoiceId)
        {
            try
            {
                if (currentOrder == null || string.IsNullOrEmpty(invoiceId) || currentOrder.invoiceId != invoiceId)
                {
                    Logger.Log("CancelCurrentOrder skipped: requested=" + invoiceId + ", currentOrder=" + (currentOrder == null ? "null" : currentOrder.invoiceId));
                    return;
                }
                Logger.Log("CancelCurrentOrder: " + invoiceId);
                try
                {
                    Console.WriteLine($"sendInfo: 15");
                    sendInfo(new MulticardInvoice(currentOrder, PaymentStatus.Error, ""), "");
                }
                finally { 
                    currentOrder = null;
                }
                if (lastOrderInfo  != null)
                {
                    lastOrderInfo.Status = PaymentStatus.Error;
                }
            }
            catch(Exception ex)
            {
                Logger.Log("CancelCurrentOrder", ex, true);
            }
        }

        /// <summary>
        /// Sends an Error model with mustCloseApp. sendInfo returns early when no order is current,
        /// so that message goes out only while an order is in progress. Then it stops the QR app,
        /// the cancel listener and, last, the timer, so a tick can still run during shutdown.
        /// </summary>
        public void Stop()
        {
            var model = new MulticardInvoice("", PaymentStatus.Error);
            model.mustCloseApp = true;
            Console.WriteLine($"sendInfo: 14");
            sendInfo(model, "");

            QrAppSender.StopProgram(qrAppConfig.ExeName);
            cancelListener?.Stop();
            timer?.Stop();
        }

        private void cancelPayment(OrderInfo model, decimal amount)
        {
            try
            {
                var orderData = new QRPayLib.Repositories.PaymentRepository().GetPayment(model.guid, (int)amount);
            }
            catch (Exception ex)
            {
                Logger.Log("cancelPayment(VOID): ", ex, true);
            }
        }
    }
}
