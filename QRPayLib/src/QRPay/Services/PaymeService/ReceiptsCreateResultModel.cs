/*
 * Reply shape shared by receipts.create and receipts.cancel. Either Result.Receipt or Error is
 * filled in, and callers check Error first. ErrorModel is also reused by ReceiptsCheckResultModel.
 */
namespace QRPay.Services.PaymeService
{
    public class ReceiptsCreateResultModel
    {
        public string jsonrpc { get; set; }
        public string id { get; set; }

        [Newtonsoft.Json.JsonProperty("result")]
        public ResultModel Result { get; set; }

        [Newtonsoft.Json.JsonProperty("error")]
        public ErrorModel Error { get; set; }

        public class ResultModel
        {
            [Newtonsoft.Json.JsonProperty("receipt")]
            public ReceiptModel Receipt { get; set; }

            public class ReceiptModel
            {
                /// <summary>
                /// Maps the "_id" key to Id, the value ReceiptsCreate returns.
                /// </summary>
                [Newtonsoft.Json.JsonProperty("_id")]
                public string Id { get; set; }

                [Newtonsoft.Json.JsonProperty("create_time")]
                public long CreateTime { get; set; }

                [Newtonsoft.Json.JsonProperty("pay_time")]
                public long PayTime { get; set; }

                [Newtonsoft.Json.JsonProperty("cancel_time")]
                public long CancelTime { get; set; }

                /// <summary>
                /// Deserialized into CheckState; ReceiptsCancel returns this value when no error is
                /// present.
                /// </summary>
                [Newtonsoft.Json.JsonProperty("state")]
                public CheckState State { get; set; }

                [Newtonsoft.Json.JsonProperty("type")]
                public int Type { get; set; }

                [Newtonsoft.Json.JsonProperty("external")]
                public bool External { get; set; }

                [Newtonsoft.Json.JsonProperty("operation")]
                public int Operation { get; set; }

                [Newtonsoft.Json.JsonProperty("description")]
                public string Description { get; set; }

                [Newtonsoft.Json.JsonProperty("amount")]
                public int Amount { get; set; }
            }
        }

        public class ErrorModel
        {
            /// <summary>
            /// ReceiptsCancel compares this int against its special-case code.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("code")]
            public int Code { get; set; }

            [Newtonsoft.Json.JsonProperty("message")]
            public string Message { get; set; }

            [Newtonsoft.Json.JsonProperty("origin")]
            public string Origin { get; set; }

            /// <summary>
            /// Code 7 with a blank Message gives "code=7"; with Message "x" it gives "code=7,
            /// message=x".
            /// </summary>
            public override string ToString()
            {
                if (string.IsNullOrWhiteSpace(Message))
                    return $"code={Code}";
                return $"code={Code}, message={Message}";
            }
        }
    }
}
