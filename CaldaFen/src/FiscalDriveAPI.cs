/*
 * Client that sends each fiscal operation as a JSON-RPC 2.0 POST to one configured URL. Every
 * public method builds a parameter model holding the stored factory ID plus its own data, then
 * passes it to Send with a method name. Send wraps the model in a request envelope with a random
 * id, serializes it, posts it, and copies the response's result and error into a ResultModel. Both
 * fields are readonly, so no state changes after construction and the calls do not depend on each
 * other inside this class.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace CaldaFen
{
    public class FiscalDriveAPI
    {
        private readonly string url;
        private readonly string factoryID;

        /// <summary>
        /// Both values are stored as given and reused for every call; url must be an absolute URI,
        /// because PostAsync runs on a new client that has no base address.
        /// </summary>
        public FiscalDriveAPI(string url, string factoryID)
        {
            this.url = url;
            this.factoryID = factoryID;
        }

        /// <summary>
        /// The time comes from the local clock (DateTime.Now), not UTC, and the converter writes it
        /// without any offset.
        /// </summary>
        public async Task<ResultModel<OpenZReportResultModel>> OpenZReport()
        {
            var param = new OpenZReportParamModel
            {
                FactoryID = factoryID,
                Time = DateTime.Now
            };

            return await Send<OpenZReportParamModel, OpenZReportResultModel>("Api.OpenZReport", param);
        }

        public async Task<ResultModel<CloseZReportResultModel>> CloseZReport()
        {
            var param = new CloseZReportParamModel
            {
                FactoryID = factoryID,
                Time = DateTime.Now
            };

            return await Send<CloseZReportParamModel, CloseZReportResultModel>("Api.CloseZReport", param);
        }

        /// <summary>
        /// Sale and refund calls expect the fiscal result with sequence number, fiscal sign and QR
        /// URL, while advance and credit calls get only the base receipt data.
        /// </summary>
        public async Task<ResultModel<FiscalReceiptDataResultModel>> SendSaleReceipt(Receipt receipt)
        {
            var param = new SendReceiptParamModel
            {
                FactoryID = factoryID,
                Receipt = receipt
            };

            return await Send<SendReceiptParamModel, FiscalReceiptDataResultModel>("Api.SendSaleReceipt", param);
        }

        public async Task<ResultModel<ReceiptDataResultModel>> SendAdvanceReceipt(Receipt receipt)
        {
            var param = new SendReceiptParamModel
            {
                FactoryID = factoryID,
                Receipt = receipt
            };

            return await Send<SendReceiptParamModel, ReceiptDataResultModel>("Api.SendAdvanceReceipt", param);
        }

        public async Task<ResultModel<ReceiptDataResultModel>> SendCreditReceipt(Receipt receipt)
        {
            var param = new SendReceiptParamModel
            {
                FactoryID = factoryID,
                Receipt = receipt
            };

            return await Send<SendReceiptParamModel, ReceiptDataResultModel>("Api.SendCreditReceipt", param);
        }

        public async Task<ResultModel<FiscalReceiptDataResultModel>> SendRefundReceipt(RefundReceipt receipt)
        {
            var param = new SendRefundReceiptParamModel
            {
                FactoryID = factoryID,
                Receipt = receipt
            };

            return await Send<SendRefundReceiptParamModel, FiscalReceiptDataResultModel>("Api.SendRefundReceipt", param);
        }

        public async Task<ResultModel<ReceiptDataResultModel>> GetLastRegisteredReceipt()
        {
            var param = new GetLastRegisteredReceiptParamModel
            {
                FactoryID = factoryID
            };

            return await Send<GetLastRegisteredReceiptParamModel, ReceiptDataResultModel>("Api.GetLastRegisteredReceipt", param);
        }


        /// <summary>
        /// T is the parameter model and R the expected result type; network failures and bodies
        /// that are not JSON surface as exceptions from PostAsync or DeserializeObject.
        /// </summary>
        private async Task<ResultModel<R>> Send<T, R>(string method, T param)
        {
            var requestModel = new JsonRpcRequestModel<T>
            {
                Method = method,
                Id = JsonRpcRequestIdHelper.Get(),
                Params = param
            };
            // Serialized with default Json.NET settings, so properties without a JsonProperty
            // attribute keep their C# names.
            var httpContent = new StringContent(JsonConvert.SerializeObject(requestModel), 
                System.Text.Encoding.UTF8, "application/json");

            using (var httpClient = new HttpClient())
            {
                var response = await httpClient.PostAsync(url, httpContent);
                var str = await response.Content.ReadAsStringAsync();
                var model = JsonConvert.DeserializeObject<JsonRpcResponseModel<R>>(str);

                // If the body deserializes to null, for example the JSON literal null, Result
                // falls back to default(R), which is null for these model classes, and Error is
                // null too.
                return new ResultModel<R>() { Result = model != null ? model.Result : default(R), Error = model?.Error };
            }
        }
    }
}
