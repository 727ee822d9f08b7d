/*
 * Reports confirmed payments to a remote endpoint and prunes week-old local data. SendData first
 * calls deleteOldData, which runs in its own QRContext and logs its own failures. It then loads
 * every confirmed payment not yet flagged as sent, signs each one with a SHA-256 Info hash, and
 * posts the whole batch as one JSON array. Rows are flagged as sent only when the reply status is
 * exactly 200. Any failure is logged and swallowed, so unsent rows are simply picked up again on
 * the next call.
 */
using Microsoft.EntityFrameworkCore;
using QRPayLib.Data;
using QRPayLib.Enums;
using QRPayLib.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace QRPay.Helpers
{

    public class PaymentInfoSender
    {
        /// <summary>
        /// Mixed into each Info hash between the amount and the cash id, so changing it changes
        /// every Info value sent.
        /// </summary>
        private const string password = "PAYMENT_INFO_SECRET_PLACEHOLDER";
        /// <summary>
        /// Supplies CashId, StoreId and PaymentInfoUrl; the URL is joined to "api/payment/Payments"
        /// by plain string concatenation, so it needs its own trailing slash.
        /// </summary>
        private AppSetting _setting;       

        public PaymentInfoSender(AppSetting setting)
        {
            this._setting = setting;          
        }

        public class PaymentRequestModel
        {
            public string InvoiceId { get; set; }
            public int Amount { get; set; }
            public int CashId { get; set; }
            public DateTime PayedDate { get; set; }
            public string Info { get; set; }
            public string StoreId { get; set; }
            public string System { get; set; }
        }

        public class CashRequest
        {
            public int BrandId { get; set; }
            public string Name { get; set; }
            public string StationId { get; set; }
            public string Info { get; set; }
        }

        public void SendData()
        {
            try
            {
                deleteOldData();
                using var db = new QRContext();
                // ToList materializes tracked entities in db, so the IsSended changes made later
                // are saved by this same context.
                var payments = db.Payments.Where(w => w.IsSended == false && w.Status == PayStatus.Confirmed).ToList();

                if (payments.Count > 0)
                {

                    using var httpClient = new HttpClient();
                    List<PaymentRequestModel> requestModelList = new List<PaymentRequestModel>();
                    foreach (var payment in payments)
                    {
                        PaymentRequestModel requestModel = new PaymentRequestModel()
                        {
                            CashId = _setting.CashId,
                            InvoiceId = payment.InvoiceId,
                            PayedDate = payment.CreateDate,
                            Amount = payment.Amount,
                            StoreId = _setting.StoreId.ToString(),
                            System = payment.Type.ToString()
                        };
                        // Info is set after the initializer because it reads CashId and InvoiceId
                        // from the model; with Amount 1500, CashId 3 and InvoiceId "A1" the input
                        // is "1500", then the constant, then "3A1", with no separators.
                        requestModel.Info = ComputeSha256Hash($"{payment.Amount}{password}{requestModel.CashId}{requestModel.InvoiceId}");
                        requestModelList.Add(requestModel);
                    }

                    var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(requestModelList), Encoding.UTF8, "application/json");
                    // Blocks on the async call; a network error or timeout throws into the catch
                    // and leaves every row unsent.
                    var res = httpClient.PostAsync(_setting.PaymentInfoUrl + "api/payment/Payments", content).Result;

                    // Other success codes such as 201 or 204 leave the rows unflagged, so they are
                    // posted again on the next call.
                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        foreach (var item in payments)
                        {
                            item.IsSended = true;
                        }
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                // Swallowed after logging, so callers never see a failure from this method.
                Logger.Log("PaymentInfoSender->SendData: ", ex);
            }
        }

        private void deleteOldData()
        {
            try
            {
                // Local time; anything created more than seven days before now is eligible.
                var cutoff = DateTime.Now.AddDays(-7);
                using var db = new QRContext();
                var logs = db.Logs.Where(w => w.CreateDate < cutoff).ToList();
                db.Logs.RemoveRange(logs);
                var paymentLogs = db.PaymentLogs.Where(w => w.CreateDate < cutoff).ToList();
                db.PaymentLogs.RemoveRange(paymentLogs);
                // Confirmed payments not yet sent stay until SendData has reported them.
                var payments = db.Payments.Where(w => w.CreateDate < cutoff && (w.IsSended || w.Status != PayStatus.Confirmed)).ToList();
                db.Payments.RemoveRange(payments);
                // One SaveChanges covers the log, payment-log and payment deletions together.
                db.SaveChanges();

            }
            catch (Exception ex)
            {
                Logger.Log("deleteOldData ", ex);
            }
        }
        /// <summary>
        /// Returns 64 lowercase hex characters for any input, including an empty string.
        /// </summary>
        private string ComputeSha256Hash(string rawData)
        {
            // Create a SHA256   
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // ComputeHash - returns byte array  
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));

                // Convert byte array to a string   
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // "x2" writes two lowercase digits per byte and keeps the leading zero, so
                    // 0x0A becomes "0a".
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }

}
