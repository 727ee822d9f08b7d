/*
 * Calls the card payment service's store order endpoints with a bearer token: cancel an order,
 * cancel a QR-online invoice, and pay an invoice with an OTP. Each call builds a fresh client
 * through GetClient, which fetches a token when none is held or the shared expiry has passed. A
 * 401 answer refreshes the token and repeats the call once. Any other failure becomes an exception
 * carrying the service's error text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRPay.Helpers;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace QRPay_App.Services
{
    public class MulticardApiService
    {
        /// <summary>
        /// Static, so all instances share one expiry while each instance holds its own token field.
        /// </summary>
        static DateTime tokenExpireDate = DateTime.Now;
        private string token;
        public MultyCardConfig config;

        public MulticardApiService(MultyCardConfig config)
        {
            this.config = config;
        }

        /// <summary>
        /// Returns the service's envelope with its message on success; uuid and StoreId go straight
        /// into the path.
        /// </summary>
        public BaseResponse<InfoModel> CancelRequest(string uuid, bool isRetry = false)
        {
            using var client = GetClient();
            var model = new { };
            using var res = client.PostAsync($"/tips/store/{config.StoreId}/order/cancel/{uuid}", getContent(model)).GetAwaiter().GetResult();
            Logger.Log($"CancelRequest: /tips/store/{config.StoreId}/order/cancel/{uuid}");
            if (res.IsSuccessStatusCode)
            {
                var data = res.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                return JsonConvert.DeserializeObject<BaseResponse<InfoModel>>(data);
            }
            // A 401 renews the token and repeats the call once; a second 401 is thrown below.
            if (res.StatusCode == HttpStatusCode.Unauthorized && !isRetry)
            {
                GetToken();
                return CancelRequest(uuid, true);
            }
            Logger.Log("MulticardApiService->CancelPayment: " + res);
            throw GetException(res, true);
        }


        /// <summary>
        /// Succeeds on any 2xx status without reading the body; failures other than a first 401
        /// throw.
        /// </summary>
        public bool CancelUzQrInvoice(string uuid, bool isRetry = false)
        {
            using var client = GetClient();
            var model = new { };
            using var res = client.PostAsync($"/tips/store/{config.StoreId}/order/qronline/{uuid}/cancel", getContent(model)).GetAwaiter().GetResult();
            Logger.Log($"CancelUzQrInvoice: /tips/store/{config.StoreId}/order/qronline/{uuid}/cancel");
            if (res.IsSuccessStatusCode)
            {
                Logger.Log($"CancelUzQrInvoice -> " + uuid + " -> OK");
                return true;
            }
            if (res.StatusCode == HttpStatusCode.Unauthorized && !isRetry)
            {
                GetToken();
                return CancelUzQrInvoice(uuid, true);
            }
            Logger.Log("MulticardApiService->CancelUzQrInvoice: " + res);
            throw GetException(res, true);
        }

        /// <summary>
        /// Posts {"otp": otp} to pay the invoice and returns the envelope with its untyped data.
        /// </summary>
        public BaseResponse<object> AggregatorPayment(string invoiceId, string otp, bool isRetry = false)
        {
            using HttpClient client = GetClient();
            var model = new
            {
                otp = otp
            };
            var reqUrl = $"/tips/store/{config.StoreId}/order/pay/{invoiceId}";
            Logger.Log("QRPay_App.Services.AggregatorPayment.SendRequest => " + config.Url + reqUrl);
            using var result = client.PostAsync(reqUrl, getContent(model)).GetAwaiter().GetResult();
            if (result.IsSuccessStatusCode)
            {
                var content = result.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                Logger.Log("MulticardApiService->AggregatorPayment: success: " + content);
                return JsonConvert.DeserializeObject<BaseResponse<object>>(content);
            }
            if (result.StatusCode == HttpStatusCode.Unauthorized && !isRetry)
            {
                GetToken();
                return AggregatorPayment(invoiceId, otp, true);
            }
            Logger.Log("MulticardApiService->AggregatorPayment: " + result);
            throw GetException(result, true);
        }

        /// <summary>
        /// Posts application_id and secret as JSON to auth relative to apiUrl, then stores the
        /// returned token and expiry. Any status other than 200 throws with the status name. For a
        /// base path of /api/, auth resolves to /api/auth, while the leading slash of the order
        /// calls puts them at /tips/... from the host root.
        /// </summary>
        void GetToken()
        {
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(apiUrl);
                var authcont = new TokenRequest(config.ApplicationId, config.Secret);
                var response = client.PostAsync($"auth", getContent(authcont)).Result;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var data = response.Content.ReadAsStringAsync().Result;
                    var acc = JsonConvert.DeserializeObject<TokenModel>(data);
                    token = acc.token;
                    // The expiry is read as yyyy-MM-dd HH:mm:ss and compared with the local clock.
                    // Text in another form leaves tokenExpireDate at DateTime.MinValue, so every
                    // following GetClient fetches a token again.
                    DateTime.TryParseExact(acc.expiry, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out tokenExpireDate);
                }
                else
                {
                    Logger.Log("MulticardApiService->GetToken: " + response);
                    throw new Exception(response.StatusCode.ToString());
                }
            }
        }
        /// <summary>
        /// The host of every call, the token's included: ForTest goes to the dev- host.
        /// </summary>
        string apiUrl => config.ForTest ? config.Url.Replace("https://", "https://dev-") : config.Url;
        /// <summary>
        /// Each call gets a new client with a one-minute timeout and a JSON Accept header. The
        /// token check happens here, so a failing token request throws before any order call is
        /// sent.
        /// </summary>
        HttpClient GetClient()
        {
            HttpClient client = new HttpClient()
            {
                Timeout = TimeSpan.FromMinutes(1),
                DefaultRequestHeaders =
                {
                    Accept = { new MediaTypeWithQualityHeaderValue("application/json") }
                },
            };
            client.BaseAddress = new Uri(apiUrl);
            if (string.IsNullOrEmpty(token) || DateTime.Now > tokenExpireDate)
            {
                GetToken();
            }
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            return client;
        }

        #region privatemethods
        HttpContent getContent<T>(T model)
        {
            return new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
        }
        /// <summary>
        /// Reads the body synchronously and throws the built exception itself, so the throw at each
        /// call site is not what raises it.
        /// </summary>
        Exception GetException(HttpResponseMessage result, bool forCard)
        {
            var str = result.Content.ReadAsStringAsync().Result;
            throw GetException(str, result.StatusCode);
        }
        /// <summary>
        /// Picks the message in order: top-level description, then error.details, then the status
        /// name and raw body. For example, status 400 with body {"error":{"details":"bad otp"}}
        /// gives bad otp. A non-JSON body oops gives BadRequest -&gt; oops, since the parse failure
        /// is swallowed.
        /// </summary>
        Exception GetException(string dataStr, HttpStatusCode statusCode)
        {
            try
            {
                JObject jsonData = JObject.Parse(dataStr);
                var description = jsonData["description"]?.ToString();
                if (!string.IsNullOrWhiteSpace(description))
                {
                    return new Exception(description);
                }
                var details = jsonData["error"]?["details"]?.ToString();
                if (!string.IsNullOrWhiteSpace(details))
                {
                    return new Exception(details);
                }
            }
            catch
            { }
            return new Exception(statusCode.ToString() + " -> " + dataStr);
        }
        #endregion

        #region Json
        /// <summary>
        /// Data part of a cancel response; only its message text is mapped.
        /// </summary>
        public class InfoModel
        {
            public string message { get; set; }
        }
        #endregion
    }
}
