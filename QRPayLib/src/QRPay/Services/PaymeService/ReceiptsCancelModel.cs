/*
 * JSON-RPC body for receipts.cancel, sending only the receipt id inside params.
 */
namespace QRPay.Services.PaymeService
{
    public class ReceiptsCancelModel
    {
        public string id { get; set; }
        public string method { get; set; } = "receipts.cancel";
        [Newtonsoft.Json.JsonProperty("params")]
        public ParamModel Params { get; set; } = new ParamModel();

        public class ParamModel
        {
            [Newtonsoft.Json.JsonProperty("id")]
            public string Id { get; set; }
        }
    }
}
