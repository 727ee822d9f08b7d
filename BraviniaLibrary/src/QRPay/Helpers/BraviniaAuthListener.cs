/*
 * Listens on one or more TCP ports for XML payment requests, gives each connection its own thread,
 * and answers with an XML document behind a minimal HTTP 200 header. Start opens the listeners.
 * Each accept loop starts recievedData per client, which reads the request with GetData, pulls out
 * the action id, station and order with getActionAndParams, then branches in startActions on
 * AuthPay, VoidPay, or anything else as a confirmation. An authorization raises NewOrderReceived
 * and blocks its thread polling the payResult field until the status leaves Processing or
 * WaitingLongResult, or the timeout passes; outside code updates that field through SetStatus.
 * payResult and statusInfo are single fields shared by every connection thread. Close stops all
 * listeners, and an accept loop that fails while still active restarts them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using QRPay;
using QRPay_Base.Enums;
using BraviniaLibrary.Models.AppModels;

namespace QRPay.Helpers
{
    public class BraviniaAuthListener
    {
        int port;
        /// <summary>
        /// Shared by every accept loop: Start sets it, Close clears it, and a loop that ends while
        /// it is still true triggers a full restart.
        /// </summary>
        bool isListenActive = false;
        private BraviniaConfig braviniaConfig;
        /// <summary>
        /// Seconds an authorization waits for a final status. It starts from the config here; when
        /// payment ports are configured, each AuthPay replaces it with the matching port's TimeOut,
        /// or 60 if none matches, and the new value persists.
        /// </summary>
        private int timeOut = 60;
        /// <summary>
        /// One status shared by all connection threads: SetStatus writes it, the AuthPay wait loop
        /// polls it, and a later confirmation request reports it.
        /// </summary>
        private PaymentStatus payResult = PaymentStatus.Processing;

        /// <summary>
        /// Holds every listener Start opened so Close can stop them all.
        /// </summary>
        private List<TcpListener> listeners = new List<TcpListener>();
        /// <summary>
        /// Extra text from SetStatus, appended in parentheses to DisplayT; each AuthPay clears it
        /// first.
        /// </summary>
        private string statusInfo = string.Empty;

        /// <summary>
        /// Sent as DisplayT with OpResult 0 when startActions refuses a partial payment.
        /// </summary>
        private string errorText = "Смешанная оплата отключена, обратитесь в службу поддержки или вашему администратору за подробностями.";
        public BraviniaAuthListener(BraviniaConfig braviniaConfig)
        {
            this.braviniaConfig = braviniaConfig;
            timeOut = braviniaConfig.TimeOut;
        }

        public void Start()
        {
            // Set before any listener starts so the accept loops enter their while loop.
            isListenActive = true;
            // With no port list, a single listener on PortListener handles card payments only.
            if (this.braviniaConfig.PaymentPortsValue == null || this.braviniaConfig.PaymentPortsValue.Count() == 0)
            {
                TcpListener listener = new System.Net.Sockets.TcpListener(IPAddress.Any, this.braviniaConfig.PortListener);
                this.listeners.Add(listener);
                listener.Start();
                new Thread(() => this.startListeners(listener, this.braviniaConfig.PortListener, PaymentMethod.Card)).Start();
            }
            else
            {
                // This extra UzQr listener on a fixed port opens only when exactly one payment
                // port is configured; with two or more, none is added.
                var uzQrPort = 31779;
                if (this.braviniaConfig.PaymentPortsValue.Count == 1)
                {
                    TcpListener uzQrListener = new TcpListener(IPAddress.Any, uzQrPort);
                    this.listeners.Add(uzQrListener);
                    uzQrListener.Start();
                    new Thread(() => this.startListeners(uzQrListener, uzQrPort, PaymentMethod.UzQr)).Start();
                }

                // Each entry's numeric Type is cast straight to PaymentMethod, so it must hold a
                // value of that enum.
                foreach (BraviniaConfig.PortDatas data in this.braviniaConfig.PaymentPortsValue)
                {
                    TcpListener listener = new System.Net.Sockets.TcpListener(IPAddress.Any, data.Port);
                    this.listeners.Add(listener);
                    listener.Start();
                    // The foreach variable is a fresh copy per iteration in current C#, so each
                    // thread gets its own port and type.
                    new Thread(() => this.startListeners(listener, data.Port, (PaymentMethod)data.Type)).Start();
                }
            }
        }

        /// <summary>
        /// Accept loop for one listener, run on its own thread. It starts a thread per connection
        /// so that a long AuthPay wait does not block new connections. Stopping the listener makes
        /// the pending AcceptSocket throw, which ends the loop through the catch.
        /// </summary>
        private void startListeners(TcpListener listener, int port, PaymentMethod paymentMethod)
        {
            try
            {
                Logger.Log("Port listener started: " + port.ToString() + " Payment: " + paymentMethod.ToString(), false);
                Console.WriteLine("Port listener started: " + port.ToString() + " Payment: " + paymentMethod.ToString());
                while (this.isListenActive)
                {
                    System.Net.Sockets.Socket client = listener.AcceptSocket();
                    // The lambda captures this iteration's client, declared inside the loop.
                    Thread thread = new Thread(() => this.recievedData(client, paymentMethod));
                    thread.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.Log("BraviniaAuthListener - Start Error: ", ex, false);
                Console.WriteLine(ex.Message);
            }
            Logger.Log("Bravinia listener stoped " + port.ToString() + " Payment: " + paymentMethod.ToString(), false);
            // Only a loop that ended while listening restarts; after Close the loops just end.
            if (isListenActive)
                restartListener();
        }

        ///<summary>
        ///Restart port listening.
        ///</summary>
        private void restartListener()
        {
            try
            {
                Logger.Log("Restart port listener", false);
                // Close clears isListenActive before stopping listeners, so the other accept loops
                // that fail as a result see it false and end without restarting in turn. Start
                // then sets it true again and reopens every port after a one-second pause.
                Close();
                Thread.Sleep(1000);
                Start();
            }
            catch (Exception ex)
            {
                Logger.Log("restartListener", ex, true);
            }


        }

        ///<summary>
        ///Close listening port.
        ///</summary>
        public void Close()
        {
            try
            {
                // Cleared first so accept loops can tell a requested stop from a failure.
                isListenActive = false;
                foreach(var listener in listeners)
                {
                    if(listener != null)
                        listener.Stop();
                }
                // Emptied so the next Close does not stop these listeners again.
                listeners.Clear();
            }
            catch (Exception ex)
            {
                Logger.Log("TcpPortListener->closeListener: ", ex, false);
            }
        }

        /// <summary>
        /// Outside code reports the progress of the current payment here. ReceivedWithdrawal is
        /// folded into Received, so AuthPay treats both as success. info is stored only for
        /// statuses at or after Received in the enum's numeric order; earlier statuses leave the
        /// previous statusInfo.
        /// </summary>
        public void SetStatus(PaymentStatus status, string info)
        {
            System.Console.WriteLine(string.Format("RK SetStatus: {0} {1}", status, info));
            if (status == PaymentStatus.Received || status == PaymentStatus.ReceivedWithdrawal)
                payResult = PaymentStatus.Received;
            else
                payResult = status;

            if (payResult >= PaymentStatus.Received)
            {
                statusInfo = info;
            }

            Logger.Log("SetStatus: 2 " + status.ToString() + info, false);

        }

        /// <summary>
        /// NewOrderReceived fires for a nonzero AuthPay that passes the checks, VoidOrderReceived
        /// for VoidPay, OrderStatusChanged for final outcomes, and SessionClosed for a DoShift
        /// message.
        /// </summary>
        public event NewOrderHandler NewOrderReceived;
        public event NewOrderHandler VoidOrderReceived;
        public event OrderStatusHandler OrderStatusChanged;

        public event SessionCloseHandler SessionClosed;

        public delegate void NewOrderHandler(decimal amount, BraviniaLibrary.Models.OrderModel rkModel, PaymentMethod paymentMethod);
        public delegate void OrderStatusHandler(PaymentStatus status);
        public delegate void SessionCloseHandler();

        /// <summary>
        /// Result of getActionAndParams. IsSuccess false means the connection was already handled,
        /// with the socket closed for DoShift, so recievedData must send nothing.
        /// </summary>
        class ActionValue
        {
            public ActionValue(bool isSuccess, long id, BraviniaLibrary.Models.OrderModel rkModel = null)
            {
                IsSuccess = isSuccess;
                ActionId = id;
                RkModel = rkModel;
            }

            public bool IsSuccess { get; set; }
            public long ActionId { get; set; }
            public BraviniaLibrary.Models.OrderModel RkModel { get; set; }

            public static ActionValue Success(long actionId, BraviniaLibrary.Models.OrderModel rkModel) { return new ActionValue(true, actionId, rkModel); }
            public static ActionValue Error() { return new ActionValue(false, -1); }
        }

        /// <summary>
        /// Handles one connection on its own thread: read, parse, act, then write a single response
        /// and close. A failure while acting is answered with a VoidPayResponse carrying the
        /// ActionID 1 held in the local actionId.
        /// </summary>
        private void recievedData(Socket client, PaymentMethod paymentMethod)
        {
            try
            {
                string message = GetData(client);
                Logger.Log("BraviNiaData: " + message, false);
                // Nothing was received, so there is no request to act on or answer.
                if (message.Length == 0)
                {
                    client.Close();
                    return;
                }

                var response = "OK";

                long actionId = 1;

                try
                {
                    var actionVal = getActionAndParams(message, client);
                    // DoShift: getActionAndParams has already raised SessionClosed and closed the
                    // socket, so no reply is written.
                    if (!actionVal.IsSuccess) return;

                    response = startActions(message, actionVal.ActionId, actionVal.RkModel, paymentMethod);
                }
                catch (Exception ex)
                {
                    Logger.Log("TcpPortListener->recievedData: ", ex, false);
                    Console.WriteLine(ex.Message);
                    response = voidResponse(actionId);
                }

                Logger.Log("Sended response: " + response, false);

                // Status line, content type, then the blank line that ends the headers, with the
                // XML body right after. No Content-Length is sent, so closing the socket marks the
                // end of the body.
                string header = "HTTP/1.1 200 OK\r\n";
                string mime = "Content-Type: application/xml\r\n";
                string body = "\r\n";
                byte[] sendingHeader = Encoding.UTF8.GetBytes(header + mime + body + response);

                client.Send(sendingHeader);

                client.Close();
            }
            catch (Exception ex)
            {
                // Reached when reading, sending or closing fails; closing is tried again and its
                // own failure is only logged.
                Logger.Log("TcpPortListener->recievedData(2): ", ex, false);
                Console.WriteLine(ex.Message);
                try
                {
                    if (client != null) client.Close();
                }
                catch (Exception ex1)
                {
                    Logger.Log("TcpPortListener->recievedData-> client_close: ", ex, false);
                    Logger.Log(ex1, false);
                }
            }
        }

        /// <summary>
        /// Fields are found by plain substring search, not XML parsing. Matching is case-sensitive
        /// and takes the first occurrence anywhere in the message.
        /// </summary>
        private ActionValue getActionAndParams(string message, System.Net.Sockets.Socket client)
        {
            string tmpText = "";
            long actionId = 1;
            // DoShift anywhere in the message ends the session; exceptions from the handler or
            // from closing are swallowed.
            if (message.IndexOf("DoShift") != -1)
            {
                try
                {
                    if (SessionClosed != null)
                        SessionClosed();
                    client.Close();
                }
                catch { }
                return ActionValue.Error();
            }
            else
            {
                if (message.IndexOf("<ActionID>") != -1)
                {
                    // For example, <ActionID>42</ActionID> gives 42. A non-numeric value makes
                    // TryParse leave actionId at 0. A missing closing tag makes Substring throw;
                    // nothing here catches that, so it reaches recievedData's handler.
                    tmpText = message.Substring(message.IndexOf("<ActionID>") + "<ActionID>".Length);
                    tmpText = tmpText.Substring(0, tmpText.IndexOf("</ActionID>"));
                    long.TryParse(tmpText, out actionId);
                }

                try
                {
                    if (message.IndexOf("<Station id=\"") != -1)
                    {
                        // For example, <Station id="7" name="Bar"/> gives id 7 and name Bar. name
                        // must be the last attribute because it is read up to the
                        // quote-slash-bracket. Failures here are only logged.
                        tmpText = message.Substring(message.IndexOf("<Station id=\"") + "<Station id=\"".Length);
                        var stationId = tmpText.Substring(0, tmpText.IndexOf("\""));

                        tmpText = tmpText.Substring(tmpText.IndexOf("name=\"") + "name=\"".Length);
                        var stationName = tmpText.Substring(0, tmpText.IndexOf("\"/>"));

                        BraviniaLibrary.Main.CashInfo?.Set(stationId, stationName);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("TcpPortListener->getActionAndParams-> Station: ", ex, false);
                }


                BraviniaLibrary.Models.OrderModel rkModel = null;
                try
                {
                    // Takes the first guid attribute after <Order and loads the full order through
                    // the repository configured in BraviniaLibrary.Main, not this instance's
                    // braviniaConfig. Any failure leaves rkModel null, and startActions then skips
                    // every partial-payment check, since each one needs the order.
                    var index = message.IndexOf("<Order");
                    if (index != -1)
                    {
                        tmpText = message.Substring(index);
                        tmpText = tmpText.Substring(tmpText.IndexOf("guid=\"") + "guid=\"".Length);
                        var orderGuid = tmpText.Substring(0, tmpText.IndexOf("\""));
                        var braviniaRepository = new BraviniaLibrary.Repositories.BraviniaRepository(
                            BraviniaLibrary.Main._BraviniaConfig.XmlInterfaceUrl, BraviniaLibrary.Main._BraviniaConfig.XmlInterfaceLogin, BraviniaLibrary.Main._BraviniaConfig.XmlInterfacePassword);

                        rkModel = braviniaRepository.getOrder(orderGuid);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("TcpPortListener->getActionAndParams-> orderId: ", ex, false);
                }

                return ActionValue.Success(actionId, rkModel);
            }
        }

        /// <summary>
        /// AuthPay is tested first, then VoidPay; any other message is treated as a payment
        /// confirmation. Returns the XML body that recievedData wraps in the HTTP reply.
        /// </summary>
        private string startActions(string message, long actionId, BraviniaLibrary.Models.OrderModel rkModel, PaymentMethod method)
        {
            string response;
            if (message.IndexOf("AuthPay") != -1)
            {
                statusInfo = "";
                // For example, <MyPay myAmount="1500"/> gives "1500". The text is echoed into the
                // reply and parsed separately below.
                string amount = message.Substring(message.IndexOf("<MyPay myAmount=\"") + "<MyPay myAmount=\"".Length);
                amount = amount.Substring(0, amount.IndexOf("\"/>"));

                var payResultText = payResult.ToString();
                var additionalText = "";

                // Card without CurrencyId: an amount below the order sum is refused with OpResult
                // 0 before any event is raised.
                if (method == PaymentMethod.Card && string.IsNullOrEmpty(braviniaConfig.CurrencyId) && rkModel != null && isPartialPayment(amount, rkModel.OrderSum))
                {
                    payResultText = errorText;
                    response = authResponse(actionId, amount, result: 0, displayText: payResultText + additionalText);
                    return response;
                }

                if (method == PaymentMethod.Card && !string.IsNullOrEmpty(braviniaConfig.CurrencyId))
                {
                    // With CurrencyId set, a partial card payment is allowed only if the order's
                    // sessions already hold at least one Pay entry with that id. RkPaymentCount
                    // stores that count on the model, which the NewOrderReceived handler receives
                    // later.
                    var splits = rkModel?.Session?.Where(x => x.Pay?.Count > 0).SelectMany(x => x.Pay).Where(x => x.Id == braviniaConfig.CurrencyId).ToList();

                    if (rkModel != null)
                    {
                        rkModel.RkPaymentCount = splits?.Count ?? 0;
                        if (rkModel.RkPaymentCount == 0 && isPartialPayment(amount, rkModel.OrderSum))
                        {
                            payResultText = errorText;
                            response = authResponse(actionId, amount, result: 0, displayText: payResultText + additionalText);
                            return response;
                        }
                    }
                }

                // UzQr follows the same two rules using CurrencyUzQrId; other payment methods skip
                // these checks.
                if (method == PaymentMethod.UzQr && string.IsNullOrEmpty(braviniaConfig.CurrencyUzQrId) && rkModel != null && isPartialPayment(amount, rkModel.OrderSum))
                {
                    payResultText = errorText;
                    response = authResponse(actionId, amount, result: 0, displayText: payResultText + additionalText);
                    return response;
                }

                if (method == PaymentMethod.UzQr && !string.IsNullOrEmpty(braviniaConfig.CurrencyUzQrId))
                {
                    var splits = rkModel?.Session?.Where(x => x.Pay?.Count > 0).SelectMany(x => x.Pay).Where(x => x.Id == braviniaConfig.CurrencyUzQrId).ToList();

                    if (rkModel != null)
                    {
                        rkModel.RkPaymentCount = splits?.Count ?? 0;
                        if (rkModel.RkPaymentCount == 0 && isPartialPayment(amount, rkModel.OrderSum))
                        {
                            payResultText = errorText;
                            response = authResponse(actionId, amount, result: 0, displayText: payResultText + additionalText);
                            return response;
                        }
                    }
                }

                decimal payAmount;

                if (decimal.TryParse(amount, out payAmount))
                {
                    // A zero amount succeeds at once, with no event and no wait.
                    if (payAmount == 0)
                    {
                        payResult = PaymentStatus.Received;
                    }
                    else
                    {
                        if (NewOrderReceived != null)
                            NewOrderReceived(payAmount, rkModel, method);

                        // The wait starts from Processing; SetStatus from another thread is what
                        // ends it early.
                        payResult = PaymentStatus.Processing;

                        if (this.braviniaConfig.PaymentPortsValue != null && this.braviniaConfig.PaymentPortsValue.Count() > 0)
                        {
                            // For example, a port entry for this method with TimeOut 90 gives a
                            // 90-second wait.
                            timeOut = this.braviniaConfig.PaymentPortsValue.FirstOrDefault(f => f.Type == (int)method)?.TimeOut ?? 60;
                        }
                        DateTime beginProcess = DateTime.Now.AddSeconds(timeOut);

                        // Polls once a second, so a change is seen up to about a second late.
                        // WaitingLongResult keeps waiting until the deadline.
                        while (DateTime.Now < beginProcess)
                        {
                            if (payResult != PaymentStatus.Processing && payResult != PaymentStatus.WaitingLongResult) break;
                            Thread.Sleep(1000);
                        }

                        // A final status other than Received, including Processing still left at
                        // the deadline, is reported as Canceled if it is Canceled and as Failed
                        // otherwise.
                        if (payResult != PaymentStatus.Received && OrderStatusChanged != null)
                        {
                            if (payResult == PaymentStatus.Canceled)
                            {
                                OrderStatusChanged(PaymentStatus.Canceled);
                            }
                            else
                            {
                                OrderStatusChanged(PaymentStatus.Failed);
                            }
                        }
                    }

                    Logger.Log("Pay result = " + payResult.ToString() + statusInfo, false);
                    // DisplayT is the status name plus statusInfo in parentheses when present, for
                    // example Failed (reason). Canceled gets a fixed cashier-cancel text instead
                    // of its name.
                    additionalText = string.IsNullOrEmpty(statusInfo) ? string.Empty : " (" + statusInfo + ")";
                    payResultText = payResult.ToString();
                    if (payResult == PaymentStatus.Canceled)
                    {
                        payResultText = "Оплата отменена кассиром";
                    }
                }
                else
                {
                    // An amount that does not parse is answered as Canceled with a fixed
                    // amount-missing text, and no event is raised.
                    payResult = PaymentStatus.Canceled;

                    payResultText = "Сумма не указан";
                }

                // OpResult is 1 only for Received.
                response = authResponse(actionId, amount, result: payResult == PaymentStatus.Received ? 1 : 0, displayText: payResultText + additionalText);
            }
            else if (message.IndexOf("VoidPay") != -1)
            {
                // Setting Canceled here makes a later confirmation report 0. The reply is built
                // before the events fire, using statusInfo as it stands.
                payResult = PaymentStatus.Canceled;

                var additionalText = string.IsNullOrEmpty(statusInfo) ? string.Empty : " (" + statusInfo + ")";
                response = voidResponse(actionId, "0", displayText: "Canceled from braviNia" + additionalText);

                var amountString = message.Substring(message.IndexOf("<MyPay myAmount=\"") + "<MyPay myAmount=\"".Length);
                amountString = amountString.Substring(0, amountString.IndexOf("\"/>"));
                decimal amount;
                // An unparsable amount leaves 0, which is still passed to VoidOrderReceived.
                decimal.TryParse(amountString, out amount);

                if (VoidOrderReceived != null)
                    VoidOrderReceived(amount, rkModel, method);

                if (OrderStatusChanged != null) OrderStatusChanged(PaymentStatus.Canceled);
            }
            else
            {
                // Confirmation reports the last outcome kept in payResult: Received maps to
                // OpResult 1 and Paid, anything else to 0 and Canceled. Handler exceptions are
                // logged so the reply is still sent.
                var result = payResult == PaymentStatus.Received ? 1 : 0;
                var additionalText = string.IsNullOrEmpty(statusInfo) ? string.Empty : " (" + statusInfo + ")";
                response = confResponse(actionId, "0", result, payResult.ToString() + additionalText);
                try
                {
                    if (OrderStatusChanged != null) OrderStatusChanged(result == 1 ? PaymentStatus.Paid : PaymentStatus.Canceled);
                }
                catch (Exception ex)
                {
                    Logger.Log("RK startActions OrderStatusChanged", ex, true);
                }
            }

            return response;
        }


        /// <summary>
        /// Returns true only when the amount parses and falls below a positive order sum. "500"
        /// against 1000 is partial; "1000" against 1000 is not, and neither is any amount against 0
        /// or an unparsable amount.
        /// </summary>
        private static bool isPartialPayment(string amount, long orderSum)
        {
            return decimal.TryParse(amount, out var amountValue)
                && orderSum > 0
                && amountValue < orderSum;
        }

        ///<summary>
        ///Read data from TCP connection.
        ///</summary>
        private string GetData(Socket client, bool withLog = false)
        {
            // The first Receive blocks until data arrives or the peer closes. A 0-byte result
            // means the peer closed, and an empty string is returned.
            try
            {
                byte[] data = new byte[10000000];
                int size = client.Receive(data);
                // A message sent in several segments: the rest follows at once.
                while (size > 0 && size < data.Length && client.Poll(200000, SelectMode.SelectRead) && client.Available > 0)
                    size += client.Receive(data, size, data.Length - size, SocketFlags.None);
                // The loop above stops once no more bytes arrive within 200 ms (Poll takes
                // microseconds) or the 10,000,000-byte buffer fills. A request whose pieces arrive
                // further apart is cut off at that point.
                string message = "";
                StringBuilder sb = new StringBuilder();
                if (size > 0)
                {
                    message = System.Text.Encoding.UTF8.GetString(data, 0, size);
                    if (withLog)
                    {
                        sb.AppendLine("////////////// TCP begin ///////////////");
                        sb.AppendLine();
                        sb.AppendLine(message);
                        sb.AppendLine();
                        sb.AppendLine("////////////// TCP end ///////////////");

                        Console.WriteLine(sb.ToString());
                    }
                }
                // Trimmed, so a request of only whitespace also counts as empty. Any exception
                // likewise yields an empty string, which recievedData treats as nothing received.
                return message.Trim();
            }
            catch (Exception ex)
            {
                Logger.Log("TcpPortListener->GetData: ", ex, false);
                Console.WriteLine(ex.Message);
            }
            return "";
        }

        /// <summary>
        /// The three wrappers differ only in the root element name, and all pass an empty
        /// additionalText.
        /// </summary>
        private string authResponse(long actionId, string amount, int result = 1, string displayText = "")
        {
            return getResponseText("AuthPayResponse", actionId, amount, result, "", displayText);
        }

        private string confResponse(long actionId, string amount, int result = 1, string displayText = "")
        {
            return getResponseText("ConfPayResponse", actionId, amount, result, "", displayText);
        }

        private string voidResponse(long actionId, string amount = "0", int result = 1, string displayText = "")
        {
            return getResponseText("VoidPayResponse", actionId, amount, result, "", displayText);
        }

        /// <summary>
        /// CardCode is always empty and AuthCode and AuthInfo are always 1; displayText goes into
        /// DisplayT as given. For example, AuthPayResponse with actionId 42 and result 1 yields
        /// &lt;OpResult&gt;1&lt;/OpResult&gt; and &lt;ActionID&gt;42&lt;/ActionID&gt; inside
        /// &lt;AuthPayResponse version="1"&gt;.
        /// </summary>
        private string getResponseText(string responseType, long actionId, string amount, int result = 1, string additionalText = "", string displayText = "")
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.AppendLine("<" + responseType + " version=\"1\">");
            sb.AppendLine(string.Format("<OpResult>{0}</OpResult>", result));
            sb.AppendLine(string.Format("<ActionID>{0}</ActionID>", actionId));
            sb.AppendLine("<CardCode/>");
            sb.AppendLine("<AuthCode>1</AuthCode>");
            sb.AppendLine("<AuthInfo>1</AuthInfo>");
            if (!string.IsNullOrEmpty(additionalText))
                sb.AppendLine(additionalText);
            sb.AppendLine("<DisplayT>" + displayText + "</DisplayT>");
            sb.AppendLine("<ConfPrnT>0</ConfPrnT>");
            sb.AppendLine("</" + responseType + ">");

            return sb.ToString();
        }
    }
}
