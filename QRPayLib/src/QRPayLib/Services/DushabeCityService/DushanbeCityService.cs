/*
 * Talks to a city payment service using a DCConfig. CreateReciept builds a QR payment URL locally
 * from the amount in major units and returns it as a Multicard-style receipt result, with the
 * caller's guid as uuid. RecieptStatus and CancelPayment send signed GET requests to the check
 * endpoint, parse the JSON reply into RecieptResultResponse and treat code 200 as success. Each
 * signature is the lowercase MD5 hex of dot-joined values ending in the account and the secret.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRPay;
using QRPay.Helpers;
using QRPayLib.Services.MulticardService;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;

namespace QRPayLib.Services.DushabeCityService
{
    public class DushanbeCityService
    {
        static DateTime tokenExpireDate = DateTime.Now;
        string token;
        public DCConfig config;
        string sandboxUrl = "";
        public DushanbeCityService(DCConfig config)
        {
            this.config = config;
        }
         
        public RecieptResult CreateReciept(decimal amount, OrderDetail model)
        {
            // Amounts arrive in minor units, so 12345 becomes "123.45"; a comma decimal separator
            // from the current culture is swapped for a dot.
            var parseAmount = (amount / 100).ToString().Replace(",", ".");
            var url = $"{config.QrUrl}?a={config.Account}&s={parseAmount}&c=Оплата_услуги&f1={config.Article}&f2=&f3=";

            // No request is made here: paid is 0, and the phone and payment id stay empty until a
            // status check.
            var resModel = new QRPayLib.Services.MulticardService.RecieptResult();
            resModel.paid = 0;
            resModel.checkout_url = url;
            resModel.phone = "";
            resModel.qr_payment_id = "";
            resModel.qr_payment_provider = null;
            resModel.uuid = model.guid;

            Logger.Log("DCService->CreateReciept: " + url);
            return resModel;
        }
         
        public BaseResponse<RecieptResultResponse> RecieptStatus(string uuid, decimal amount)
        {
            var parseAmount = (amount / 100).ToString().Replace(",", ".");
            // The signature covers the same amount string sent as summa, for example
            // "123.45.<account>.<secret>", so the two must be built from one value.
            var signStr = parseAmount + "." + config.Account + "." + config.Secret;
            var sign = CreateMD5(signStr);

            using var client = GetClient();
            // inputdate is the local time formatted as yyMMddHHmmss.
            var url = $"tormenex/index.php?pan={config.Account}" +
                $"&session_id={uuid}" +
                $"&summa={parseAmount}" +
                $"&inputdate={DateTime.Now.ToString("yyMMddHHmmss")}" +
                $"&sign={sign}";

            Logger.Log($"{client.BaseAddress}{url}");
            // The request blocks on .Result, bounded by the client's two-minute timeout.
            using var result = client.GetAsync(url).Result;

            // Only 200 and 201 are read as a reply; any other status raises an exception built
            // from the response body.
            if (result.StatusCode == HttpStatusCode.OK || result.StatusCode == HttpStatusCode.Created)
            {
                var dataStr = result.Content.ReadAsStringAsync().Result;
                Logger.Log($"Status {uuid}:{parseAmount}-> " + dataStr);

                var resultModel = JsonConvert.DeserializeObject<RecieptResultResponse>(dataStr);
                Logger.Log($"Status result: " + resultModel.isPayed);

                // success and description come from the body's code and comment, not from the HTTP
                // status.
                return new BaseResponse<RecieptResultResponse>
                {
                    data = resultModel,
                    description = resultModel.comment,
                    success = resultModel.isPayed,
                    error = null
                };
            }
            else
            {
                Logger.Log("MulticardApiService->RecieptStatus: " + result);
                throw GetException(result, true);
            }
        }

        public BaseResponse<RecieptResultResponse> CancelPayment(string uuid)
        {
            var datetime = DateTime.Now.ToString("yyMMddHHmmss");
            // The cancel signature uses the request time in place of the amount, and the same
            // datetime string is sent as inputdate so the two match.
            var signStr = datetime + "." + config.Account + "." + config.Secret;
            var sign = CreateMD5(signStr);

            using var client = GetClient();
            var url = $"tormenex/index.php?inputdate={datetime}" +
                $"&pan={config.Account}" +
                $"&reverseid={uuid}" +
                $"&sign={sign}";

            using var result = client.GetAsync(url).Result;

            if (result.StatusCode == HttpStatusCode.OK || result.StatusCode == HttpStatusCode.Created)
            {
                var dataStr = result.Content.ReadAsStringAsync().Result;
                Logger.Log("Cancel " + uuid + "-> " + dataStr);

                var res = JsonConvert.DeserializeObject<RecieptResultResponse>(dataStr);

                return new BaseResponse<RecieptResultResponse>
                {
                    data = res,
                    description = res.comment,
                    success = res.code == 200,
                    error = null
                };
            }
            else
            {
                Logger.Log("MulticardApiService->CancelPayment: " + result);
                throw GetException(result, true);
            }
        }
      
        /// <summary>
        /// A new client is created on every call; the caller disposes it.
        /// </summary>
        private HttpClient GetClient()
        {
            return new HttpClient
            {
                Timeout = TimeSpan.FromMinutes(2),
                DefaultRequestHeaders = { Accept = { new MediaTypeWithQualityHeaderValue("application/json") } },
                BaseAddress = new Uri(config.CheckUrl),
            };
        }

        /// <summary>
        /// Reads the body synchronously and throws the built exception directly.
        /// </summary>
        private Exception GetException(HttpResponseMessage result, bool forCard)
        {
            var dataStr = result.Content.ReadAsStringAsync().Result;
            throw GetException(dataStr, result.StatusCode);
        }
        /// <summary>
        /// Uses the JSON description field as the message when it is present and not blank; a body
        /// that is not JSON, or lacks that field, gives "StatusCode -&gt; body", for example
        /// "BadRequest -&gt; ...".
        /// </summary>
        private Exception GetException(string dataStr, HttpStatusCode statusCode)
        {
            try
            {
                var json = JObject.Parse(dataStr);
                var message = json["description"]?.ToString();
                if (!string.IsNullOrWhiteSpace(message))
                {
                    return new Exception(message);
                }
            }
            catch { }
            return new Exception(statusCode.ToString() + " -> " + dataStr);
        }

        private string CreateMD5(string input)
        {
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                // ASCII encoding turns any non-ASCII character into '?' before hashing, so the
                // signature of such a value is the hash of the '?' form.
                byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    // Each byte becomes two lowercase hex digits, giving a 32-character string.
                    sb.Append(hashBytes[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }

    /// <summary>
    /// One reply shape serves both the status call and the cancel call.
    /// </summary>
    public class RecieptResultResponse
    {
        public int code { get; set; }
        public string message { get; set; }
        public string phone { get; set; }
        public string date { get; set; }
        public string qr { get; set; }
        public string comment { get; set; }
        public string status { get; set; }
        public string reverseid { get; set; }
        public string sign { get; set; }

        /// <summary>
        /// Both a confirmed payment and a successful cancel are reported as code 200.
        /// </summary>
        public bool isPayed { get { return code == 200; } }
    }
}
