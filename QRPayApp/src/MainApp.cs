/*
 * Shows a payment's QR and status windows for order updates that come either from a host through
 * IMain.OrderInfoChanged or as JSON over a TCP port. Both paths build a QrAppModel and end in
 * ShowOrderInfo. That method adds any commission, opens the windows on the first unpaid status and
 * otherwise forwards the model to the loaded screen. The windows live on one STA thread with its
 * own message loop while updates arrive on worker threads, so the screen fields are shared across
 * threads. A Start overload must run first to set the config singletons.
 */
using Newtonsoft.Json;
using QRPay.Helpers;
using QRPay_App.Forms;
using QRPay_App.PortListener;
using QRPay_App.Services;
using QRPay_Base.Interfaces;
using QRPay_Base.Models;
using QRPay_Base.Enums;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using QRPay_App.Models;

namespace QRPay_App
{
    public class MainApp : IDesktopInterface
    {
        /// <summary>
        /// The window thread sets one of these two, picked by AppConfig.SecondScreenStyle, and
        /// clears the other.
        /// </summary>
        SecondScreenForm secondScreen;
        SecondScreenStyleForm secondScreenStyle;
        InformerScreenForm informerScreen;
        TcpPortListener tcpListener;
        IMain main;

        public bool IsWorking = true;
        /// <summary>
        /// Standalone entry: takes the config objects and, when PortListener is above zero, listens
        /// on that port. This overload sets no IMain, so main stays null.
        /// </summary>
        public void Start(AppConfig config, MultyCardConfig multyCardConfig)
        {
            try
            {
                Logger.Log("MainApp starting");
                AppConfig.Instance = config;
                MultyCardConfig.Instance = multyCardConfig;

                if (config.PortListener > 0)
                {
                    tcpListener = new TcpPortListener();
                    tcpListener.NewStatus -= Listener_NewStatus;
                    tcpListener.NewStatus += Listener_NewStatus;
                    // StartListeningQrCodeWin blocks in its accept loop, so it gets its own thread
                    // and Start returns at once.
                    new Thread(() =>
                    {
                        Logger.Log("MainApp tcpListener starting");
                        tcpListener.StartListeningQrCodeWin(config.PortListener);
                        Logger.Log("MainApp tcpListener started");
                    }).Start();
                }

            }
            catch (Exception ex)
            {
                Logger.Log("QRPay_App Start error", ex);
            }
        }

        /// <summary>
        /// Plugin entry: keeps the host, subscribes to its order updates and reads both configs
        /// from JSON. A parse failure is only logged and leaves that config as it was.
        /// </summary>
        public void Start(IMain main, string jsonSetting, string multicardJson)
        {
            try
            {
                this.main = main;
                main.OrderInfoChanged += Main_OrderInfoChanged;
                AppConfig.Instance = JsonConvert.DeserializeObject<AppConfig>(jsonSetting);
                MultyCardConfig.Instance = JsonConvert.DeserializeObject<MultyCardConfig>(multicardJson);
            }
            catch (Exception ex)
            {
                Logger.Log("plugin Start", ex);
            }
        }
        private void Main_OrderInfoChanged(decimal amount, string url, PaymentStatus status, string jsonData, string note, string invoiceId)
        {
            try
            {
                ShowOrderInfo(new QrAppModel
                {
                    amount = amount,
                    url = url,
                    status = status,
                    jsonData = jsonData,
                    note = note,
                    commandDate = DateTime.Now,
                    InvoiceId = invoiceId
                });
            }
            catch (Exception ex)
            {
                Logger.Log("plugin Main_OrderInfoChanged ", ex);
            }
        }
        /// <summary>
        /// Runs on the listener's per-connection thread; text that isn't QrAppModel JSON is logged
        /// and dropped.
        /// </summary>
        private void Listener_NewStatus(string data)
        {
            try
            {
                QrAppModel qrCodeModel = JsonConvert.DeserializeObject<QrAppModel>(data);
                ShowOrderInfo(qrCodeModel);
            }
            catch (Exception ex)
            {
                Logger.Log("QRPay_App Listener_NewStatus error", ex);
            }
        }

        //for orderInfoEvent
        private void ShowOrderInfo(QrAppModel model)
        {
            try
            {
                Logger.Log($"OrderInfoChanged: " +
                    $"A: {model.amount} " +
                    $"U: {model.url} " +
                    $"S: {model.status} " +
                    $"J: {model.jsonData} " +
                    $"N: {model.note} " +
                    $"D: {model.commandDate} " +
                    $"II: {model.InvoiceId}");

                // Grosses the amount up so that taking the percentage leaves the amount: amount 98
                // with CommissionPercent 2 gives 98 / 0.98 = 100, so commissionAmount is 2. At 100
                // percent the divisor is zero and the decimal division throws, which the outer
                // catch logs.
                if (MultyCardConfig.Instance.CommissionPercent > 0)
                {
                    model.commissionAmount = ((model.amount / (1 - (MultyCardConfig.Instance.CommissionPercent / 100))) - model.amount);
                }

                // Only an unpaid status may open windows, and && skips isShowWindow otherwise.
                // isNewShow is true when this call started the window thread, which builds the
                // forms from this model itself.
                bool isNewShow = model.status < PaymentStatus.Payed && isShowWindow(model);

                new Thread(() =>
                 {
                     try
                     {
                         // For existing windows, polls once a second up to five times for a loaded
                         // screen. If none loads, only the informer gets the update; this waiting
                         // is why the work runs off the caller's thread.
                         if (!isNewShow)
                             for (int i = 0; i < 5; i++)
                             {
                                 if (secondScreen?.isLoaded ?? false)
                                 {
                                     secondScreen?.OrderInfo(model);
                                     break;

                                 }
                                 else if (secondScreenStyle?.isLoaded ?? false)
                                 {
                                     secondScreenStyle?.OrderInfo(model);
                                     break;
                                 }
                                 Task.Delay(1000).Wait();
                             }
                         // Right after a new window thread starts, informerScreen may still be
                         // null; that thread sends the same info itself.
                         informerScreen?.Info(model.note, model.status, model.InvoiceId);
                         if (informerScreen != null)
                         {
                             // A paid or later status closes the informer for good. isShowWindow
                             // makes a new one only when it also opens new screens.
                             if (model.status >= PaymentStatus.Payed)
                             {
                                 Logger.Log("informerScreen must close");
                                 informerScreen.CloseScreen();
                                 informerScreen = null;
                             }
                         }

                     }
                     catch (Exception ex)
                     {
                         Logger.Log("QRPay_App ShowOrderInfo error", ex);
                     }
                 }).Start();

            }
            catch (Exception ex)
            {
                Logger.Log("QRPay_App->ShowOrderInfo", ex, true);
            }
        }

        /// <summary>
        /// Set while a window thread is making the screens, so that a second status arriving before
        /// it has assigned them does not open another window.
        /// </summary>
        bool isScreenOpening;
        /// <summary>
        /// Returns false and does nothing while screens exist or are being made. Otherwise it
        /// claims isScreenOpening and starts the thread that owns the windows, returning true
        /// before the forms exist.
        /// </summary>
        bool isShowWindow(QrAppModel model = null)
        {
            try
            {
                Logger.Log($"Second screen is " + ((secondScreen != null || secondScreenStyle != null) ? "not null" : "null"));
                // The check and the flag set share one lock so two statuses arriving together
                // cannot both start a window thread.
                lock (this)
                {
                    if (secondScreen != null || secondScreenStyle != null || isScreenOpening)
                    {
                        return false;
                    }
                    isScreenOpening = true;
                }
                Thread windowThread = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        Logger.Log($"secondScreen showing");
                        if (AppConfig.Instance.SecondScreenStyle == 1)
                        {
                            secondScreenStyle = new SecondScreenStyleForm(model, this);
                            secondScreen = null;
                        }
                        else
                        {
                            secondScreen = new SecondScreenForm(model, this);
                            secondScreenStyle = null;
                        }
                        isScreenOpening = false;
                        if (!AppConfig.Instance.IsHideQrCodeForm)
                        {
                            if (secondScreen != null)
                                secondScreen.Show();
                            else if (secondScreenStyle != null)
                                secondScreenStyle.Show();
                        }

                        Logger.Log($"informer Screen is " + (informerScreen != null ? "not null" : "null"));
                        Logger.Log($"informerScreen showing");
                        if (informerScreen == null)
                            informerScreen = new InformerScreenForm(model.InvoiceId, main);
                        informerScreen.Info(model.note, model.status, model.InvoiceId);

                        if (!AppConfig.Instance.IsHideInfoForm)
                            informerScreen.ShowScreen();
                        // Runs a message loop on this thread so the forms made here keep getting
                        // their messages. It blocks while the loop runs, keeping the thread alive
                        // as long as the windows.
                        System.Windows.Forms.Application.Run();
                    }
                    catch (Exception ex)
                    {
                        isScreenOpening = false;
                        Logger.Log($"QRPay_App isShowWindow error", ex);
                    }
                }));
                // WinForms windows need a single-threaded apartment. As a background thread, it
                // doesn't keep the process running once the foreground threads end.
                windowThread.SetApartmentState(ApartmentState.STA);
                windowThread.IsBackground = true;
                windowThread.Start();
            }
            catch (Exception ex)
            {
                Logger.Log("QRPay_App->showWindow error:", ex, true);
            }
            return true;
        }

        /// <summary>
        /// Closes any open windows through CloseMe and clears the fields, so a later status would
        /// open new ones, then marks the app as not working.
        /// </summary>
        public void Close()
        {
            if (secondScreen != null)
                secondScreen.CloseMe();
            if (secondScreenStyle != null)
                secondScreenStyle.CloseMe();
            if (informerScreen != null)
                informerScreen.CloseMe();
            secondScreen = null; secondScreenStyle = null; informerScreen = null;

            IsWorking = false;
        }
    }
}
