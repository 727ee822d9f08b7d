/*
 * Client for the UzQR online-order endpoints at config.Url, covering invoice creation, status
 * polling and attaching a fiscal receipt URL. Every call builds a fresh HttpClient through
 * GetClient. GetClient takes the bearer token from the shared Main.memoryToken cache or fetches
 * one with GetToken. A 401 drops the cached token, fetches a new one and repeats the call once,
 * flagged by isRetry. Successful creation is recorded through PaymentRepository, and
 * CreateOrGetReceipt reads those records to reuse an open or paid invoice instead of making
 * another.
 */
using Newtonsoft.Json;
using Polly;
using Polly.Retry;
using QRPay.Helpers;
using QRPayLib.Data;
using QRPayLib.Repositories;
using QRPayLib.Services.MulticardService;
using QRPayLib.Services.UzQrService.Models;
using QRPay_Base.Enums;
using QRPay_Base.Models;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace QRPayLib.Services.UzQrService
{
    public class UzQrApiService
    {
        /// <summary>
        /// Holds the last token read from or stored into the shared cache; GetClient overwrites it
        /// on every call.
        /// </summary>
        private string token;

        private readonly MultyCardConfig config;

        private readonly ResiliencePipeline<HttpResponseMessage> resiliencePipeline;

        public UzQrApiService(MultyCardConfig config)
        {
            this.config = config;
            // Retry is the outer strategy and wraps the one-minute timeout. It makes up to 3 extra
            // attempts, only for responses with status 500 or above, waiting about 2, 4, then 8
            // seconds. Exceptions are not in the predicate and pass through without retry.
            resiliencePipeline = new ResiliencePipelineBuilder<HttpResponseMessage>().AddRetry(new RetryStrategyOptions<HttpResponseMessage>
            {
                MaxRetryAttempts = 3,
                Delay = TimeSpan.FromSeconds(2.0),
                BackoffType = DelayBackoffType.Exponential,
                ShouldHandle = new PredicateBuilder<HttpResponseMessage>().HandleResult(response => (int)response.StatusCode >= 500)
            })
                .AddTimeout(TimeSpan.FromMinutes(1.0))
                .Build();
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
            // The second assignment replaces the first, leaving TLS 1.0, 1.1 and 1.2 enabled; the
            // setting is process-wide and applies to later connections.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        public UzQrResultModel CreateReceipt(decimal amount, OrderInfo rkModel, bool isRetry = false)
        {
            using HttpClient client = GetClient();
            // The invoice total comes from rkModel.orderSum; the amount parameter is only used for
            // the local payment record.
            UzQrPaymentModel model = new UzQrPaymentModel
            {
                amount = rkModel.orderSum,
                guid = rkModel.guid.Replace("{", "").Replace("}", ""),
                ofd = (from s in rkModel.items
                        select new OfdModel
                        {
                            qty = s.count,
                            mxik = s.mxik,
                            name = s.name,
                            package_code = s.packageCode,
                            price = s.price,
                            vat = s.TaxInt,
                            total = s.price * s.count
                        }).ToList()
            };
            // Item lines are sent only when they add up exactly to the order total. Lines of 2 ×
            // 5000 and 1 × 3000 total 13000, so an order sum of 12000 drops them and sends ofd as
            // null.
            if (model.ofd.Sum(x => x.total) != model.amount)
            {
                model.ofd = null;
            }
            Logger.Log("CreateReceipt request body: " + JsonConvert.SerializeObject(model), writeConsole: false);
            using HttpResponseMessage result = resiliencePipeline.Execute(() => client.PostAsync($"/tips/store/{config.StoreId}/order/qronline", GetContent(model)).GetAwaiter().GetResult());
            string body = result.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            Logger.Log("CreateReceipt response: " + body, writeConsole: false);
            if (result.IsSuccessStatusCode)
            {
                BaseResponse<UzQrResultModel> baseResponse = JsonConvert.DeserializeObject<BaseResponse<UzQrResultModel>>(body);
                if (baseResponse.success)
                {
                    // Three separate repository calls store the request log, link it to the new
                    // invoice uuid, and create the payment row. The amount is truncated to int,
                    // e.g. 12500.75 is stored as 12500.
                    PaymentLog newLog = new PaymentRepository().CreateLog(JsonConvert.SerializeObject(rkModel));
                    new PaymentRepository().SetLogInvoiceId(newLog.Id, baseResponse.data?.uuid);
                    new PaymentRepository().Create((int)amount, baseResponse.data?.uuid, rkModel.guid, PaymentMethod.UzQr);
                    return baseResponse.data;
                }
                // A 2xx body with success false becomes an exception carrying the error details,
                // or an empty message when there are none.
                throw new Exception(baseResponse.error?.details ?? "");
            }
            // Only one retry is made: the recursive call passes isRetry true, so a second 401
            // falls through to the exception below.
            if (result.StatusCode == HttpStatusCode.Unauthorized && !isRetry)
            {
                Main.memoryToken.TryRemove("UzQrApiService", out var _);
                Logger.Log("CreateReceipt Unauthorized. Refreshing token...");
                GetToken();
                return CreateReceipt(amount, rkModel, true);
            }
            Logger.Log($"CreateReceipt error. Status: {(int)result.StatusCode}, Body: {body}");
            throw new Exception($"{(int)result.StatusCode} {body}");
        }

        /// <summary>
        /// Returns the existing UzQR invoice for the order when it is paid or still open;
        /// otherwise (none, canceled or errored) creates a new invoice.
        /// </summary>
        public UzQrResultModel CreateOrGetReceipt(decimal amount, OrderInfo rkModel)
        {
            PaymentRepository paymentRepo = new PaymentRepository();
            int count = paymentRepo.GetPaymentCount(rkModel.guid, PaymentMethod.UzQr);
            // When the order reports more payments than are stored locally for UzQr, the lookup is
            // skipped and a new invoice is always created. Otherwise the last UzQr payment for
            // this guid and truncated amount is checked.
            Payment existingPayment = rkModel.RkPaymentCount > count ? null : paymentRepo.GetLastPayment(rkModel.guid, PaymentMethod.UzQr, (int)amount);
            if (existingPayment != null && !string.IsNullOrEmpty(existingPayment.InvoiceId))
            {
                try
                {
                    BaseResponse<UzQrResultModel> existing = ReceiptStatus(existingPayment.InvoiceId);
                    UzQrResultModel existingData = existing?.data;
                    if (existingData != null && existingData.status == PaymentInfoStatus.success.ToString())
                    {
                        Logger.Log("CreateOrGetReceipt: UzQr invoice " + existingPayment.InvoiceId + " for order " + rkModel.guid + " is already paid");
                        return existingData;
                    }
                    // A missing data block counts as canceled, so a status response without data
                    // leads to a new invoice.
                    bool cancelledOrErrored = existingData == null || existingData.status == PaymentInfoStatus.canceled.ToString() || existingData.status == PaymentInfoStatus.error.ToString();
                    if (!cancelledOrErrored)
                    {
                        Logger.Log("CreateOrGetReceipt: reusing open UzQr invoice " + existingPayment.InvoiceId + " for order " + rkModel.guid);
                        return existingData;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the status check falls back to creating a new invoice
                    // rather than failing the order.
                    Logger.Log("CreateOrGetReceipt: status check failed for " + existingPayment.InvoiceId + ", creating new invoice", ex, writeConsole: false);
                }
            }
            return CreateReceipt(amount, rkModel);
        }

        public BaseResponse<UzQrResultModel> ReceiptStatus(string uuid, bool isRetry = false)
        {
            using HttpClient client = GetClient();
            Logger.Log("ReceiptStatus request uuid: " + uuid);
            using HttpResponseMessage result = resiliencePipeline.Execute(() => client.GetAsync($"/tips/store/{config.StoreId}/order/qronline/{uuid}").GetAwaiter().GetResult());
            string body = result.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (result.IsSuccessStatusCode)
            {
                BaseResponse<UzQrResultModel> baseResponse = JsonConvert.DeserializeObject<BaseResponse<UzQrResultModel>>(body);
                Logger.Log("ReceiptStatus response " + uuid + " -> " + baseResponse?.data?.status);
                return baseResponse;
            }
            if (result.StatusCode == HttpStatusCode.Unauthorized && !isRetry)
            {
                Main.memoryToken.TryRemove("UzQrApiService", out var _);
                Logger.Log("ReceiptStatus Unauthorized. Refreshing token...");
                GetToken();
                return ReceiptStatus(uuid, true);
            }
            Logger.Log($"ReceiptStatus response uuid: {uuid} -> {body} -> {result.StatusCode}");
            // Non-2xx bodies are still parsed as a BaseResponse, which is null for an empty body.
            // A not-found error code is turned into a canceled status, so CreateOrGetReceipt
            // issues a new invoice.
            BaseResponse<UzQrResultModel> errorResponse = JsonConvert.DeserializeObject<BaseResponse<UzQrResultModel>>(body);
            bool isNotFound = errorResponse?.error?.code == PaymentErrorCode.ERROR_NOT_FOUND.ToString();
            if (isNotFound)
            {
                errorResponse.data = new UzQrResultModel { status = PaymentInfoStatus.canceled.ToString() };
            }
            return errorResponse;
        }

        public BaseResponse<bool> SetFiscalReceipt(string uuid, string fiscalUrl, bool isRetry = false)
        {
            UrlModel<string> model = new UrlModel<string>(fiscalUrl);
            using HttpClient client = GetClient();
            string path = $"/tips/store/{config.StoreId}/order/qronline/{uuid}/fiscal";
            Logger.Log("SetFiscalReceipt request url: " + path + ", body: " + JsonConvert.SerializeObject(model));
            // The PATCH is sent directly, without the retry pipeline, so a 5xx is not repeated.
            HttpRequestMessage requestMessage = new HttpRequestMessage(new HttpMethod("PATCH"), path)
            {
                Content = GetContent(model)
            };
            using HttpResponseMessage result = client.SendAsync(requestMessage).GetAwaiter().GetResult();
            string body = result.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            Logger.Log("SetFiscalReceipt response: " + body);
            if (result.IsSuccessStatusCode)
            {
                return new BaseResponse<bool>
                {
                    data = true
                };
            }
            if (result.StatusCode == HttpStatusCode.Unauthorized && !isRetry)
            {
                Main.memoryToken.TryRemove("UzQrApiService", out var _);
                Logger.Log("SetFiscalReceipt Unauthorized. Refreshing token...");
                GetToken();
                return SetFiscalReceipt(uuid, fiscalUrl, true);
            }
            Logger.Log($"SetFiscalReceipt error. Status: {(int)result.StatusCode}, Body: {body}");
            // A body reporting that the fiscal receipt already exists is treated as success, so
            // attaching the receipt a second time does not throw.
            if (!string.IsNullOrEmpty(body) && body.Contains("Фискальный чек уже имеется"))
            {
                return new BaseResponse<bool>
                {
                    data = true
                };
            }
            throw new Exception($"{(int)result.StatusCode} {body}");
        }

        private HttpClient GetClient()
        {
            HttpClient httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromMinutes(1.0),
                DefaultRequestHeaders = { Accept = { new MediaTypeWithQualityHeaderValue("application/json") } },
                BaseAddress = new Uri(config.Url)
            };
            // TryGetValue writes straight into the token field. On a miss, GetToken fills both the
            // field and the cache before the header is set.
            if (!Main.memoryToken.TryGetValue("UzQrApiService", out token))
            {
                Logger.Log("Token expired or missing. Getting new token...");
                GetToken();
            }
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return httpClient;
        }

        private void GetToken()
        {
            using HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            httpClient.BaseAddress = new Uri(config.Url);
            httpClient.Timeout = TimeSpan.FromMinutes(1.0);
            TokenRequest requestTokenModel = new TokenRequest(config.ApplicationId, config.Secret);
            using HttpResponseMessage result = httpClient.PostAsync("auth", GetContent(requestTokenModel)).GetAwaiter().GetResult();
            string body = result.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (result.IsSuccessStatusCode)
            {
                TokenModel tokenModel = JsonConvert.DeserializeObject<TokenModel>(body);
                token = tokenModel.token;
                // TryAdd leaves any entry already added by another caller in place, while this
                // instance keeps the token it just received.
                Main.memoryToken.TryAdd("UzQrApiService", token);
                return;
            }
            Logger.Log($"GetToken error {result.StatusCode}. Body: {body}");
            // A failure throws with only the status name, and the exception propagates out of
            // GetClient or the 401 retry path to the caller.
            throw new Exception(result.StatusCode.ToString());
        }

        private static HttpContent GetContent<T>(T model)
        {
            return new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
        }
    }
}
