/*
 * Calls the Payme receipts JSON-RPC API for create, check and cancel. Each method builds a fresh
 * HttpClient with the configured base address, a JSON Accept header and an X-Auth header of
 * merchant id and key. It then posts the serialized request model to the relative path "api" and
 * blocks on the reply. A 2xx reply can still carry a JSON-RPC error object, which each method
 * turns into an exception. ReceiptsCancel falls back to ReceiptsCheck for one specific error code.
 */
using Newtonsoft.Json;
using QRPay.Helpers;
using QRPayLib.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace QRPay.Services.PaymeService
{

    public class PaymeSubscribeAPIService : IPaymeSubscribeAPIService
    {
        /// <summary>
        /// Provides Baseurl, MerchantId and PaymeKey for every request.
        /// </summary>
        private readonly QRPayLib.Services.PaymeService.Models.PaymeSettings _settings;
        public PaymeSubscribeAPIService(QRPayLib.Services.PaymeService.Models.PaymeSettings setting)
        {
            _settings = setting;
        }



        /// <summary>
        /// Returns the created receipt's Id; the request id is sent as the caller set it.
        /// </summary>
        public string ReceiptsCreate(ReceiptsCreateModel model)
        {

            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(_settings.Baseurl);
                httpClient.DefaultRequestHeaders.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(
                    new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                // Sent as "MerchantId:PaymeKey" on every call.
                httpClient.DefaultRequestHeaders.Add("X-Auth", _settings.MerchantId + ":" + _settings.PaymeKey);
                var jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(model);
                var request = new HttpRequestMessage(HttpMethod.Post, "api");
                request.Content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                var response = httpClient.SendAsync(request).Result;
                if (response.IsSuccessStatusCode)
                {
                    var responseString = response.Content.ReadAsStringAsync().Result;
                    var res = JsonConvert.DeserializeObject<ReceiptsCreateResultModel>(responseString);
                    // The exception text is the error's ToString plus the order id, e.g. "code=5
                    // receipts.create: OrderId=X".
                    if (res.Error != null)
                        throw new Exception(res.Error.ToString() + " receipts.create: OrderId=" + model.Params.Account.OrderId);
                    else
                        return res.Result.Receipt.Id;
                }
                else
                {
                    // The raw body of a non-2xx reply is both logged and used as the exception
                    // message.
                    var responseString = response.Content.ReadAsStringAsync().Result;
                    Logger.Log("PaymeSubscribeAPIService-> ReceiptsCreate: " + responseString);
                    throw new Exception(responseString);
                }
            }

        }

        public CheckState ReceiptsCheck(QRPayLib.Services.PaymeService.Models.PaymeReceipt recipt)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(_settings.Baseurl);
                    httpClient.DefaultRequestHeaders.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(
                        new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("X-Auth", _settings.MerchantId + ":" + _settings.PaymeKey);
                    var model = new ReceiptsCheckModel();
                    // The current local tick count serves as the JSON-RPC id; the reply id is not
                    // compared with it.
                    model.id = DateTime.Now.Ticks.ToString();
                    model.Params.Id = recipt.PaymeId;
                    model.Params.Phone = recipt.Phone;
                    var jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(model);
                    var request = new HttpRequestMessage(HttpMethod.Post, "api");
                    request.Content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                    var response = httpClient.SendAsync(request).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var responseString = response.Content.ReadAsStringAsync().Result;
                        var res = JsonConvert.DeserializeObject<ReceiptsCheckResultModel>(responseString);
                        if (res.Error != null)
                            throw new Exception(res.Error.ToString() + " receipts.check: Id=" + recipt.PaymeId);
                        // Returns the receipt state as mapped to CheckState.
                        return res.Result.State;
                    }
                    // Non-2xx replies throw with the raw body and land in the catch below.
                    throw new Exception(response.Content.ReadAsStringAsync().Result);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("PaymeSubscribeAPIService-> ReceiptsCheck: ", ex);
                // Logs, then rethrows, so callers such as ReceiptsCancel still receive the
                // failure.
                throw ex;
            }
        }



        public CheckState ReceiptsCancel(QRPayLib.Services.PaymeService.Models.PaymeReceipt recipt)
        {


            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(_settings.Baseurl);
                httpClient.DefaultRequestHeaders.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(
                    new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Add("X-Auth", _settings.MerchantId + ":" + _settings.PaymeKey);
                var model = new ReceiptsCancelModel();
                model.id = DateTime.Now.Ticks.ToString();
                model.Params.Id = recipt.PaymeId;
                var jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(model);
                var request = new HttpRequestMessage(HttpMethod.Post, "api");
                request.Content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                var response = httpClient.SendAsync(request).Result;
                if (response.IsSuccessStatusCode)
                {
                    var responseString = response.Content.ReadAsStringAsync().Result;
                    // The reply is parsed with the create-result shape because it carries the
                    // receipt object with its state.
                    var res = JsonConvert.DeserializeObject<ReceiptsCreateResultModel>(responseString);
                    if (res.Error != null)
                    {
                        // Only for this code is the receipt's current state fetched; a state at or
                        // above Cancelled in enum order is returned as success, and any exception
                        // from ReceiptsCheck propagates unchanged.
                        if (res.Error.Code == -31800)
                        {
                            var state = ReceiptsCheck(recipt);
                            if (state >= CheckState.Cancelled)
                                return state;
                        }

                        // Any other error, or a checked state below Cancelled, throws only the
                        // message text, without the code.
                        throw new Exception(res.Error.Message);

                    }
                    else
                        return res.Result.Receipt.State;
                }
                // Non-2xx replies are logged and thrown with their raw body.
                var errorString = response.Content.ReadAsStringAsync().Result;
                Logger.Log("PaymeSubscribeAPIService-> ReceiptsCancel: " + errorString);
                throw new Exception(errorString);
            }
        }

        private class TempDelivery
        {
            public Guid? DriverId { get; set; }
            public decimal PriceOfDelivery { get; set; }
            public int OrderNumber { get; set; }
            public string PaymentPhone { get; set; }
            public string CardToken { get; set; }
            public int PaymentTypeId { get; set; }
        }

        /// <summary>
        /// Order payload with items; money here is decimal, unlike the int and long amounts in the
        /// receipt models.
        /// </summary>
        public class CreateModel
        {
            public string Address { get; set; }
            public decimal PriceOfDelivery { get; set; }
            public OrderModel Order { get; set; }
            public class OrderModel
            {
                public Guid OrderId { get; set; }
                public long Number { get; set; }
                public decimal SumOfItems { get; set; }
                public List<OrderItemModel> OrderItems { get; set; }
                public class OrderItemModel
                {
                    public Guid Id { get; set; }
                    public Guid ProductId { get; set; }
                    public string ProductName { get; set; }
                    public decimal Price { get; set; }
                    public int Quantity { get; set; }
                }
            }
        }
    }
}
