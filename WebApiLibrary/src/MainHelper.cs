/*
 * Holds the state shared by the controller and Main: the Main instance, a table of payment results
 * keyed by order id plus amount, and one timestamp of the latest status change. Writes follow an
 * ordering rule so that a result is not replaced by an earlier stage. Reads turn an entry still in
 * process into connectionTimeOut once TimeOutSecond has passed since that timestamp. An empty id
 * means the table's last enumerated entry.
 */
using QRPay_Base.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using WebApiLibrary.Interfaces;

namespace WebApiLibrary
{
    public static class MainHelper
    {
        static Main mainApp { get; set; }
        public static Main Instance
        {
            get
            {
                return mainApp;
            }
            set
            {
                mainApp = value;
            }
        }
        /// <summary>
        /// A single timestamp for the whole class, reset by every status write, so timeouts are
        /// measured from the latest change to any entry.
        /// </summary>
        private static DateTime statusChanged { get; set; } = DateTime.Now;
        static PaymentStatus paymentStatus { get; set; } = PaymentStatus.success;

        /// <summary>
        /// A separate flag from the table. If it has been in process longer than TimeOutSecond when
        /// read, it switches to connectionTimeOut; for example, set at t=0 with 30 seconds and read
        /// at t=31.
        /// </summary>
        public static PaymentStatus CurrentStatus
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if (paymentStatus == PaymentStatus.process)
                {
                    if (statusChanged.AddSeconds(mainApp.config.TimeOutSecond) < DateTime.Now)
                    {
                        paymentStatus = PaymentStatus.connectionTimeOut;
                        statusChanged = DateTime.Now;
                    }
                }
                return paymentStatus;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                paymentStatus = value;
                statusChanged = DateTime.Now;
            }
        }
        
        /// <summary>
        /// Requests and the core's status callbacks come on many threads: the methods below take
        /// turns on the class's lock.
        /// </summary>
        static Dictionary<string, InvoiceResultInfo> paymentInfos = new Dictionary<string, InvoiceResultInfo>();

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static InvoiceResultInfo GetStatus(string id)
        {
            // An unknown id yields an error result, which is not stored.
            var value = new InvoiceResultInfo(id, PaymentStatus.error);

            if (string.IsNullOrEmpty(id))
                value = paymentInfos.LastOrDefault().Value;
            else
            {
                if (paymentInfos.TryGetValue(id, out var stored))
                    value = stored;
            }

            if (value == null)
                return new InvoiceResultInfo(id, PaymentStatus.error);

            if (value.status == PaymentStatus.process)
            {
                if (statusChanged.AddSeconds(mainApp.config.TimeOutSecond) < DateTime.Now)
                {
                    value.status = PaymentStatus.connectionTimeOut;

                    // The entry is the same object as in the table; this nested synchronized call
                    // re-enters the lock already held by this thread.
                    SetStatus(id, value);

                    mainApp.SendOrderStatus(PaymentStatus.connectionTimeOut);
                }
            }

            return value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void SetStatus(string id, InvoiceResultInfo status, bool sendMainApp = false)
        {
            // On an empty table the last pair has a null key, so the indexer throws.
            if (string.IsNullOrEmpty(id))
            {
                var item = paymentInfos.LastOrDefault();
                paymentInfos[item.Key] = status;
            }
            else
            {
                // Statuses are compared by enum order. An entry at connectionTimeOut or later is
                // always replaced; otherwise only a later status replaces it. An equal or earlier
                // status is ignored, unless it repeats process or pairs success/approved, in which
                // case it throws.
                if (paymentInfos.TryGetValue(id, out var stored))
                {
                    if (stored.status >= PaymentStatus.connectionTimeOut)
                    {
                        paymentInfos[id] = status;
                    }
                    else if (stored.status < status.status)
                    {
                        paymentInfos[id] = status;
                    }
                    else
                    {
                        if (status.status == PaymentStatus.process && stored.status == PaymentStatus.process)
                            throw new Exception("Этот заказ ожидает оплаты");

                        if ((stored.status == PaymentStatus.success ||
                            stored.status == PaymentStatus.approved) && (
                            status.status == PaymentStatus.success ||
                            status.status == PaymentStatus.approved))
                            throw new Exception("Этот заказ оплачен");
                    }
                }
                else
                {
                    paymentInfos.Add(id, status);
                }
            }

            if (sendMainApp)
                mainApp.SendOrderStatus(status.status);

            // Resets the shared timestamp even when the write was ignored.
            statusChanged = DateTime.Now;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void SetLastStatus(PaymentStatus status)
        {
            // Bypasses the ordering rule and overwrites the last entry's status in place; an empty
            // table makes item.Value null, and the access throws.
            var item = paymentInfos.LastOrDefault();
            item.Value.status = status;
            paymentInfos[item.Key] = item.Value;
            mainApp.SendOrderStatus(status);
            statusChanged = DateTime.Now;
        }

    }
}
