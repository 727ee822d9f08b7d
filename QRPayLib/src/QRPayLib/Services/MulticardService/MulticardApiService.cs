/*
 * Calls a remote store-order API synchronously to create an order, activate it, read its status
 * and attach a fiscal receipt URL, all under the store path built from config.StoreId. Each call
 * gets a new HttpClient from GetClient. GetClient reads the bearer token from the Main.memoryToken
 * cache under the key UzQrApiService, and calls GetToken to fetch and cache a token when none is
 * there. The cache is reached through a type, so every instance shares that one token. Any failure
 * other than the handled 401 raises an exception whose message GetException builds from the
 * response body.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRPay.Helpers;

namespace QRPayLib.Services.MulticardService
{
    public class MulticardApiService
    {
        public MultyCardConfig config;
        /// <summary>
        /// Set from the cache by GetClient before every request and by GetToken after a fetch; its
        /// value goes into the Authorization header.
        /// </summary>
        string token;
        public MulticardApiService(MultyCardConfig config)
        {
            this.config = config;
        }

        /// <summary>
        /// Posts the OrderDetail as JSON and blocks until the reply arrives. A 2xx body is returned
        /// as parsed, and its own success flag is not checked here, so callers must read success
        /// and error themselves.
        /// </summary>
        public BaseResponse<RecieptResult> CreateReceipt(OrderDetail model, bool isRetry = false)
        {
            using var client = GetClient();
            using var result = client
                .PostAsync($"/tips/store/{config.StoreId}/order/create", getContent(model)).GetAwaiter().GetResult();

            if (result.IsSuccessStatusCode)
            {
                string resultContentString = result.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                Logger.Log("QRPayLib.MulticardApiService->CreateReceipt: success: " + resultContentString);

                return JsonConvert.DeserializeObject<BaseResponse<RecieptResult>>(resultContentString);
            }
            else if (result.StatusCode == HttpStatusCode.Unauthorized && !isRetry)
            {
                // On 401 the cached token is dropped, a new one fetched, and the call repeated
                // once; a second 401 is thrown below.
                token = null;
                Main.memoryToken.TryRemove("UzQrApiService", out token);
                Logger.Log("CreateReceipt Unauthorized. Refreshing token...");
                GetToken();
                return CreateReceipt(model, true);
            }
            Logger.Log("MulticardApiService->CreateReciept: " + result?.ToString());
            throw GetException(result, true);
        }
        /// <summary>
        /// Posts an empty JSON object to the activate path of the given invoice, and parses a 2xx
        /// body with an InfoModel as data. A 401 is handled as in CreateReceipt.
        /// </summary>
        public BaseResponse<MulticardApiService.InfoModel> ActivateOrder(string invoiceId, bool isRetry = false)
        {
            using var client = GetClient();
            using var result = client
                .PostAsync($"tips/store/{config.StoreId}/order/{invoiceId}/activate", getContent(new { }))
                .Result;

            if (result.IsSuccessStatusCode)
            {
                string resultContentString = result.Content.ReadAsStringAsync().Result;
                Logger.Log("QRPayLib.MulticardApiService->ActivateOrder: success: " + resultContentString);

                return JsonConvert.DeserializeObject<BaseResponse<InfoModel>>(resultContentString);
            }
            else if (result.StatusCode == HttpStatusCode.Unauthorized && !isRetry)
            {
                token = null;
                Main.memoryToken.TryRemove("UzQrApiService", out token);
                Logger.Log("CreateReceipt Unauthorized. Refreshing token...");
                GetToken();
                return ActivateOrder(invoiceId, true);
            }
            Logger.Log("MulticardApiService->CreateReciept: " + result?.ToString());
            throw GetException(result, true);
        }
        /// <summary>
        /// Reads an order by uuid with GET and parses a 2xx body without logging it. A 401 is
        /// handled as in CreateReceipt.
        /// </summary>
        public BaseResponse<RecieptResult> RecieptStatus(string uuid, bool isRetry = false)
        {
            using var client = GetClient();
            using var result = client.GetAsync($"/tips/store/{config.StoreId}/order/get/{uuid}").GetAwaiter().GetResult();

            if (result.IsSuccessStatusCode)
            {
                var resultContentString = result.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                return JsonConvert.DeserializeObject<BaseResponse<RecieptResult>>(resultContentString);
            }
            else if (result.StatusCode == HttpStatusCode.Unauthorized && !isRetry)
            {
                token = null;
                Main.memoryToken.TryRemove("UzQrApiService", out token);
                Logger.Log("CreateReceipt Unauthorized. Refreshing token...");
                GetToken();
                return RecieptStatus(uuid, true);
            }
            Logger.Log("MulticardApiService->RecieptStatus: " + result?.ToString());
            throw GetException(result, true);
        }


        /// <summary>
        /// Sends {"url": soliqFiscal} with PUT to the order's fiscal path. On 2xx the body is not
        /// read, and the result has only data set to true.
        /// </summary>
        public BaseResponse<bool> SetFiscalReciept(string uuid, string soliqFiscal, bool isRetry = false)
        {
            var model = new { url = soliqFiscal };
            using var client = GetClient();
            Logger.Log("MulticardApiService->sendInfo: Put=>" + client.BaseAddress.ToString() + $"/tips/store/{config.StoreId}/order/{uuid}" + "=> " + JsonConvert.SerializeObject(model));

            using var result = client.PutAsync($"/tips/store/{config.StoreId}/order/fiscal/{uuid}", getContent(model)).GetAwaiter().GetResult();

            if (result.IsSuccessStatusCode)
            {
                return new BaseResponse<bool>() { data = true };
            }
            else if (result.StatusCode == HttpStatusCode.Unauthorized && !isRetry)
            {
                token = null;
                Main.memoryToken.TryRemove("UzQrApiService", out token);
                Logger.Log("CreateReceipt Unauthorized. Refreshing token...");
                GetToken();
                return SetFiscalReciept(uuid, soliqFiscal, true);
            }
            Logger.Log("MulticardApiService->SetFiscalReciept: " + result?.ToString());
            throw GetException(result, true);
        }

        /// <summary>
        /// The auth request sets no headers of its own. A failure throws the status code as the
        /// message.
        /// </summary>
        void GetToken()
        {
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(apiUrl);
                // TokenRequest is serialized as application_id and secret, both taken from the
                // config.
                var body = new TokenRequest(config.ApplicationId, config.Secret);

                var result = client.PostAsync("auth", getContent(body)).Result;

                if (result.IsSuccessStatusCode)
                {
                    var model = JsonConvert.DeserializeObject<TokenModel>(result.Content.ReadAsStringAsync().Result);
                    token = model.token;
                    // TryAdd does not overwrite: if the key already holds a token, the cache keeps
                    // that one while this instance's field holds the new one.
                    Main.memoryToken.TryAdd("UzQrApiService", this.token);
                }
                else
                {
                    Logger.Log("MulticardApiService->GetToken: " + result?.ToString());

                    throw new Exception(result.StatusCode.ToString());
                }
            }
        }

        /// <summary>
        /// The host of every call, the token's included: ForTest goes to the dev- host.
        /// </summary>
        string apiUrl => config.ForTest ? config.Url.Replace("https://", "https://dev-") : config.Url;

        /// <summary>
        /// Builds a client per call with a one-minute timeout, a JSON Accept header and apiUrl as
        /// base. The token lookup runs every time. A missing token costs an auth round trip first,
        /// and a failed auth throws out of GetClient before any order request is sent.
        /// </summary>
        HttpClient GetClient()
        {
            var client = new HttpClient()
            {
                Timeout = TimeSpan.FromMinutes(1),
                DefaultRequestHeaders =
                        {
                            Accept = { new MediaTypeWithQualityHeaderValue("application/json") }
                        },
            };

            client.BaseAddress = new Uri(apiUrl);

            // When the key is absent, TryGetValue leaves token null, and GetToken then fills it.
            var hasToken = Main.memoryToken.TryGetValue("UzQrApiService", out token);
            
            if (!hasToken)
            {
                Logger.Log("Token expired or missing. Getting new token...");
                GetToken();
            }

            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            return client;
        }


        /// <summary>
        /// Serializes any model, anonymous types included, as UTF-8 JSON with the application/json
        /// content type.
        /// </summary>
        HttpContent getContent<T>(T model) =>
            new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
        /// <summary>
        /// Reads the error body and raises the exception built by the overload below, so callers
        /// receive that message.
        /// </summary>
        Exception GetException(HttpResponseMessage result, bool forCard)
        {
            var msg = result.Content.ReadAsStringAsync().Result;
            throw GetException(msg, result.StatusCode);
        }
        /// <summary>
        /// Picks the message in this order: a non-blank top-level description, then a non-blank
        /// error.details, then the status name joined to the raw body. A body that is not a JSON
        /// object fails to parse, and that error is swallowed before the fallback is used. For
        /// example, a 502 reply with body oops gives BadGateway -&gt; oops.
        /// </summary>
        Exception GetException(string dataStr, System.Net.HttpStatusCode statusCode)
        {
            try
            {
                JObject result = JObject.Parse(dataStr);
                var desc = result["description"]?.ToString();
                if (!string.IsNullOrWhiteSpace(desc))
                {
                    return new Exception(desc);
                }
                else
                {
                    var details = result["error"]?["details"]?.ToString();
                    if (!string.IsNullOrWhiteSpace(details))
                    {
                        return new Exception(details);
                    }
                }
            }
            catch (Exception)
            {
            }
            return new Exception($"{statusCode.ToString()} -> {dataStr}");
        }
        /// <summary>
        /// The data of the ActivateOrder reply, which carries only a message text.
        /// </summary>
        public class InfoModel
        {
            public string message { get; set; }
        }
    }
}
