/*
 * Reply to receipts.send, with a success flag or an error. Its ErrorModel is separate from the
 * create-result one: Code is a string here, and a data field replaces origin.
 */
namespace QRPay.Services.PaymeService
{
    public class ReceiptsSendResultModel
    {
        public string jsonrpc { get; set; }
        public string id { get; set; }

        [Newtonsoft.Json.JsonProperty("result")]
        public ResultModel Result { get; set; }

        [Newtonsoft.Json.JsonProperty("error")]
        public ErrorModel Error { get; set; }

        public class ResultModel
        {
            [Newtonsoft.Json.JsonProperty("success")]
            public bool Success { get; set; }
        }

        public class ErrorModel
        {
            [Newtonsoft.Json.JsonProperty("code")]
            public string Code { get; set; }

            [Newtonsoft.Json.JsonProperty("message")]
            public string Message { get; set; }

            [Newtonsoft.Json.JsonProperty("data")]
            public string Data { get; set; }

            /// <summary>
            /// Always prints all three fields, even when they are null, e.g. "Message=, code=,
            /// data=".
            /// </summary>
            public override string ToString()
            {
                return $"Message={Message}, code={Code}, data={Data}";
            }
        }
    }
}
