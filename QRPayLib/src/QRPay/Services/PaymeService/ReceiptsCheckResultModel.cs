/*
 * Reply to receipts.check carrying either a state or an error; the error reuses the create-result
 * ErrorModel and its ToString.
 */
namespace QRPay.Services.PaymeService
{
    public class ReceiptsCheckResultModel
    {
        public string jsonrpc { get; set; }
        public string id { get; set; }

        [Newtonsoft.Json.JsonProperty("result")]
        public ResultModel Result { get; set; }

        [Newtonsoft.Json.JsonProperty("error")]
        public ReceiptsCreateResultModel.ErrorModel Error { get; set; }

        public class ResultModel
        {
            [Newtonsoft.Json.JsonProperty("state")]
            public CheckState State { get; set; }
        }
    }
}
