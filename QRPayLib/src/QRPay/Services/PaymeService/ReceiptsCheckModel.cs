/*
 * JSON-RPC body for receipts.check; ReceiptsCheck fills in the receipt id and phone inside params.
 */
namespace QRPay.Services.PaymeService
{
    public class ReceiptsCheckModel
    {
        public string id { get; set; }

        public string method { get; set; } = "receipts.check";

        [Newtonsoft.Json.JsonProperty("params")]
        public ParamModel Params { get; set; } = new ParamModel();

        public class ParamModel
        {
            [Newtonsoft.Json.JsonProperty("id")]
            public string Id { get; set; }
            [Newtonsoft.Json.JsonProperty("phone")]
            public string Phone { get; set; }
        }
    }
}
