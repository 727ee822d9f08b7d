/*
 * Reads and writes payment records and request logs, opening a new QRContext on each call. Each
 * method therefore saves on its own, and the entities it returns are not tracked by a live
 * context. Create stores a new payment, SetStatus updates one by invoice id, and the query methods
 * find payments by order id, method and amount.
 */
using QRPay_Base.Enums;
using QRPayLib.Data;
using QRPayLib.Enums;
using QRPayLib.Services.UzQrService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QRPayLib.Repositories
{
    public class PaymentRepository
    {
        public void Create(int amount, string invoiceId, string apiOrderId, QRPay_Base.Enums.PaymentMethod paymentMethod = PaymentMethod.Multicard)
        {
            using QRContext context = new QRContext();
            var newPayment = Payment.ForNew(amount, invoiceId, apiOrderId, paymentMethod);

            context.Payments.Add(newPayment);
            context.SaveChanges();
        }

        public void SetStatus(string invoiceId, QRPay_Base.Enums.PaymentStatus status, string fixalData)
        {
            using QRContext context = new QRContext();
            // Only the first payment with this invoice id is updated; an unknown invoice id
            // changes nothing.
            var payment = context.Payments.FirstOrDefault(f => f.InvoiceId == invoiceId);
            if (payment != null)
            {
                payment.ChangeDate = DateTime.Now;
                // The status is converted through its byte value, so PaymentStatus and PayStatus
                // must use the same numbers for each state.
                payment.Status = (Enums.PayStatus)(byte)status;

                // Empty fiscal data keeps whatever FixalInfo was stored before.
                if (!string.IsNullOrEmpty(fixalData))
                {
                    payment.FixalInfo = fixalData;
                }

                context.SaveChanges();
            }
        }

        public PaymentLog CreateLog(string jsonData)
        {
            var newPaymentLog = new PaymentLog("Create", jsonData);
            // The collection initializer adds the new log to PaymentLogs, so the following
            // SaveChanges inserts it.
            using var context = new QRContext
            {
                PaymentLogs =
                {
                    newPaymentLog
                }
            };
            context.SaveChanges();

            return newPaymentLog;
        }

        public void SetLogInvoiceId(int id, string invoiceId)
        {
            using QRContext context = new QRContext();
            var paymentLog = context.PaymentLogs.FirstOrDefault(f => f.Id == id);
            if(paymentLog != null)
            {
                // The invoice id is kept in the log's Response field.
                paymentLog.Response = invoiceId;
                context.SaveChanges();
            }
        }

        public List<Data.Payment> GetWithoutFiscal()
        {
            // Проверка в базе на confirmed payments (offline и online оплаты null подтверждение)
            // без fiscaal data
            using QRContext context = new QRContext();
            // Uses the same filter as SendFiscalData in FiscalRepository: confirmed or paid, with
            // no fiscal info.
            return context.Payments
                .Where(w => (w.Status == Enums.PayStatus.Confirmed || w.Status == Enums.PayStatus.Payed) && string.IsNullOrEmpty(w.FixalInfo))
                .ToList();
        }

        public Payment GetPayment(string rkOrderId, int amount)
        {
            using QRContext context = new QRContext();
            // Returns null when no payment matches both the order id and the amount.
            return context.Payments.FirstOrDefault(w => w.OrderId == rkOrderId && w.Amount == amount);
        }
        public Payment GetLastPayment(string rkOrderId, QRPay_Base.Enums.PaymentMethod type, int amount)
        {
            using QRContext context = new QRContext();
            // Methods are compared as ints. When several payments match, the newest by CreateDate
            // is returned.
            return context.Payments.Where(w => w.OrderId == rkOrderId && (int)w.Type == (int)type && w.Amount == amount)
                .OrderByDescending(w => w.CreateDate)
                .FirstOrDefault();
        }
        public int GetPaymentCount(string rkOrderId, QRPay_Base.Enums.PaymentMethod type)
        {
            using QRContext context = new QRContext();
            return context.Payments.Where(w => w.OrderId == rkOrderId && (int)w.Type == (int)type).Count();
        }      
    }
}
