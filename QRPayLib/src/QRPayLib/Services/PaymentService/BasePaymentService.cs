/*
 * Turns a till order into a payment invoice and tracks it. CreateOrGetReceipt reuses a stored
 * invoice when its remote status shows it is still open or already paid. Otherwise CreateReceipt
 * maps the order, logs it, sends it and records the payment. Every remote call goes through a new
 * MulticardApiService built from the one config, and every local record goes through a new
 * PaymentRepository. Failures to send or activate come back as CreateRecieptResult errors, while a
 * status-check failure is rethrown to the caller.
 */
using System;
using QRPay;
using QRPay.Helpers;
using Newtonsoft.Json;
using QRPayLib.Data;
using QRPayLib.Repositories;
using QRPayLib.Services.MulticardService;
using QRPay_Base.Enums;
using QRPay_Base.Models;

namespace QRPayLib.Services.PaymentService
{
    public class BasePaymentService
    {
        MultyCardConfig config;

        /// <summary>
        /// SecurityProtocol is static, so each new service sets it for the whole application; the
        /// second assignment replaces the first and enables TLS 1.0, 1.1 and 1.2.
        /// </summary>
        public BasePaymentService(MultyCardConfig config)
        {
            this.config = config;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
        }
        /// <summary>
        /// On success the request log is tied to the new invoice id and a payment row is stored. On
        /// failure the log keeps no invoice id and no payment is stored. The amount is cast to int,
        /// so 1500.75 is stored as 1500.
        /// </summary>
        public CreateRecieptResult CreateReceipt(decimal amount, OrderInfo rkModel)
        {
            var model = new OrderDetail();
            model.Fill(rkModel);
            var log = new PaymentRepository().CreateLog(JsonConvert.SerializeObject(model));
            var result = sendReceipt(model);
            if (result.IsSuccess)
            {
                new PaymentRepository().SetLogInvoiceId(log.Id, result.InvoiceId);

                new PaymentRepository().Create((int)amount, result.InvoiceId, rkModel.guid, PaymentMethod.ExpresspayQrPerson);
            }
            return result;
        }
        /// <summary>
        /// Shared by the status, send and activate methods. The first failure whose message holds
        /// the host text raises it to 2 and retries once. Nothing in the class resets it, so an
        /// instance gets at most one such retry in its life.
        /// </summary>
        private int repeatCount = 1;
        /// <summary>
        /// An earlier invoice is looked up only when the till's payment count does not exceed the
        /// stored count. With RkPaymentCount 1 and one stored payment, the last payment of the same
        /// amount is fetched. With RkPaymentCount 2 and one stored, a new invoice is created at
        /// once.
        /// </summary>
        public CreateRecieptResult CreateOrGetReceipt(decimal amount, OrderInfo rkModel)
        {
            var repository = new PaymentRepository();
            var paymentCount = repository.GetPaymentCount(rkModel.guid, PaymentMethod.ExpresspayQrPerson);
            Payment payment = rkModel.RkPaymentCount <= paymentCount
                ? repository.GetLastPayment(rkModel.guid, PaymentMethod.ExpresspayQrPerson, (int)amount)
                : null;
            if (payment != null && !string.IsNullOrEmpty(payment.InvoiceId))
            {
                // Проверяем статус существующего инвойса в Multicard
                try
                {
                    var multicardApi = new MulticardApiService(config);
                    var existing = multicardApi.RecieptStatus(payment.InvoiceId)?.data;
                    if (existing != null && existing.isPayed)
                    {
                        Logger.Log($"CreateOrGetReceipt: invoice {payment.InvoiceId} for order {rkModel.guid} is already paid");
                        return new CreateRecieptResult(existing.uuid, existing.checkout_url, existing.phone, 0)
                        {
                            IsPayed = true
                        };
                    }
                    // A null canceled counts as open, so that invoice is reused. A canceled
                    // invoice, a missing status or a failed check all fall through to a new
                    // invoice.
                    if (existing != null && existing.canceled.GetValueOrDefault() != 1)
                    {
                        Logger.Log($"CreateOrGetReceipt: reusing open invoice {payment.InvoiceId} for order {rkModel.guid}");
                        return new CreateRecieptResult(existing.uuid, existing.checkout_url, existing.phone, 0);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log($"CreateOrGetReceipt: status check failed for {payment.InvoiceId}, creating new invoice", e);
                }
            }
            return CreateReceipt(amount, rkModel);
        }
        public (bool IsPayed, bool IsCanceled) RecieptIsPayed(string invoiceId)
        {
            try
            {
                var multicardApi = new MulticardApiService(config);
                var result = multicardApi.RecieptStatus(invoiceId);
                Logger.Log($"Status reciept({invoiceId}): {JsonConvert.SerializeObject(result)}");
                // A missing response or missing data gives (false, false), and only canceled equal
                // to 1 marks the invoice canceled.
                return (result?.data?.isPayed ?? false, result?.data?.canceled == 1);
            }
            catch (Exception e)
            {
                if (repeatCount == 1 && e.Message.Contains("mesh.multicard.uz:443"))
                {
                    repeatCount++;
                    Logger.Log("Repeat called " + e.Message);
                    return RecieptIsPayed(invoiceId);
                }
                throw e;
            }
        }
        private CreateRecieptResult sendReceipt(OrderDetail model)
        {
            try
            {
                var multicardApi = new MulticardApiService(config);
                var result = multicardApi.CreateReceipt(model);
                if (result.success)
                {
                    return new CreateRecieptResult(result.data.uuid, result.data.checkout_url, result.data.phone, result.data.canceled ?? 0);
                }
                else
                {
                    Logger.Log("MulticardApiService->sendReceipt: " + result.error?.details, true);
                    return CreateRecieptResult.ErrorResult(result.error?.details);
                }
            }
            catch (Exception e)
            {
                if (repeatCount == 1 && e.Message.Contains("mesh.multicard.uz:443"))
                {
                    repeatCount++;
                    Logger.Log("Repeat called " + e.Message);
                    return sendReceipt(model);
                }
                // When the exception wraps another, the inner message, taken one level deep only,
                // becomes the error text.
                var msg = e.Message;
                if (e.InnerException != null)
                    msg = e.InnerException.Message;

                Logger.Log("BasePaymentService-> sendReceipt: ", e, true);
                return CreateRecieptResult.ErrorResult(msg);
            }
        }

        public CreateRecieptResult ActivateReceipt(string invoiceId)
        {
            try
            {
                var multicardApi = new MulticardApiService(config);
                var result = multicardApi.ActivateOrder(invoiceId);
                // A success returns an empty result: IsSuccess is true, with no invoice id or URL.
                if (result.success)
                {
                    return new CreateRecieptResult();
                }
                else
                {
                    Logger.Log("MulticardApiService->ActivateReceipt: " + result.error?.details, true);
                    return CreateRecieptResult.ErrorResult(result.error?.details);
                }
            }
            catch (Exception e)
            {
                if (repeatCount == 1 && e.Message.Contains("mesh.multicard.uz:443"))
                {
                    repeatCount++;
                    Logger.Log("Repeat called " + e.Message);
                    return ActivateReceipt(invoiceId);
                }
                var msg = e.Message;
                if (e.InnerException != null)
                    msg = e.InnerException.Message;

                Logger.Log("BasePaymentService-> sendReceipt: ", e, true);
                return CreateRecieptResult.ErrorResult(msg);
            }
        }
    }
}
