/*
 * Drives a payment terminal through HTTP GET requests with query parameters. It can run a
 * reachability check, request payment of an amount with an optional QR text, and report a final
 * success or cancel status for a QR. Each call builds its own HttpClient with the configured base
 * URL and a timeout in seconds. All calls share one CancellationTokenSource, which CancelRequest
 * trips. Only replies of 200 or 201 count as success.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Newtonsoft.Json;
using QRPay.Helpers;

namespace QRPayLib.Services.PostTerminalService
{
    public class PostTerminalApiService
    {
        string url;
        /// <summary>
        /// The 60 is always replaced by the only constructor, and GetClient reads the value as
        /// seconds.
        /// </summary>
        int timeOut = 60;
        CancellationTokenSource cts = new CancellationTokenSource();
        public PostTerminalApiService(string url, int timeOut)
        {
            this.url = url;
            this.timeOut = timeOut;
        }
        /// <summary>
        /// Uses a five-second timeout in place of the configured one. Any other status, or any
        /// exception including a timeout or a cancellation, is logged and returns false.
        /// </summary>
        public bool IsPosAccess()
        {
            try
            {
                using var client = GetClient();
                client.Timeout = TimeSpan.FromSeconds(5);
                using var result = client.GetAsync($"/?check=true", cts.Token).Result;
                var resultContentString = result.Content.ReadAsStringAsync().Result;

                if (result.StatusCode == HttpStatusCode.OK || result.StatusCode == HttpStatusCode.Created)
                {
                    return true;
                }
                Logger.Log("PostTerminalApiService->IsPosAccess: " + resultContentString);
                return false;
            }
            catch (Exception ex)
            {
                Logger.Log("PostTerminalApiService->IsPosAccess: ", ex);
                return false;
            }
        }
        /// <summary>
        /// A non-empty qr is escaped, so a b&amp;c is sent as a%20b%26c. Any other status throws
        /// with the reply body as the message, and a transport failure surfaces from .Result as an
        /// AggregateException.
        /// </summary>
        public PaymentInfo CreateReciept(decimal amount, string qr)
        {
            using var client = GetClient();
            // The amount is written with a point whatever the current culture, e.g. 1500.75.
            var path = "/?amount=" + amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(qr))
            {
                path += "&qr=" + Uri.EscapeDataString(qr);
            }
            using var result = client.GetAsync(path, cts.Token).Result;
            var resultContentString = result.Content.ReadAsStringAsync().Result;

            if (result.StatusCode == HttpStatusCode.OK || result.StatusCode == HttpStatusCode.Created)
            {
                Logger.Log("PostTerminalApiService->CreateReciept: success: " + resultContentString);
                return JsonConvert.DeserializeObject<PaymentInfo>(resultContentString);
            }
            Logger.Log("PostTerminalApiService->CreateReciept: " + resultContentString);
            throw new Exception(resultContentString);
        }
        public PaymentInfo SendStatus(string qrUrl, bool isPayed)
        {
            using var client = GetClient();
            var status = isPayed ? "success" : "cancel";
            // A null qrUrl is sent as an empty qr value.
            var path = $"/?status=" + status + "&qr=" + Uri.EscapeDataString(qrUrl ?? "");

            using var result = client.GetAsync(path, cts.Token).Result;
            var resultContentString = result.Content.ReadAsStringAsync().Result;

            if (result.StatusCode == HttpStatusCode.OK || result.StatusCode == HttpStatusCode.Created)
            {
                Logger.Log("PostTerminalApiService->CreateReciept: success: " + resultContentString);
                return JsonConvert.DeserializeObject<PaymentInfo>(resultContentString);
            }
            Logger.Log("PostTerminalApiService->CreateReciept: " + resultContentString);
            throw new Exception(resultContentString);
        }
        private HttpClient GetClient()
        {
            var client = new HttpClient()
            {
                Timeout = TimeSpan.FromSeconds(timeOut),
                DefaultRequestHeaders =
                        {
                            Accept = { new MediaTypeWithQualityHeaderValue("application/json") }
                        },
                BaseAddress = new Uri(url),
            };
            return client;
        }

        /// <summary>
        /// Cancels any request waiting on the shared source; the source is not replaced afterwards.
        /// </summary>
        public void CancelRequest()
        {
            try
            {
                cts.Cancel();
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }
        public class PaymentInfo
        {
            public string DESCRIPTION { get; set; }
            /// <summary>
            /// (0) индикатор успешной транзакции (0 - успешное выполнение)
            /// </summary>
            public string status { get; set; }
            public string paymentType { get; set; }
            /// <summary>
            /// Any status other than the exact string 0, null included, reads as unpaid.
            /// </summary>
            public bool isPayed => status == "0";
            public object data { get; set; }
        }
    }

    class PostTerminalConfig
    {
        public string Url { get; set; }
        public int Timeout { get; set; }
    }
}
