/*
 * Request body for the JSON-RPC receipts.create call. Params, Account, Detail and Shipping are
 * created by default, so callers can set nested fields directly. ReceiptsCreate reads
 * Params.Account.OrderId for its error text.
 */
using QRPayLib.Models;
using System.Collections.Generic;

namespace QRPay.Services.PaymeService
{
    public class ReceiptsCreateModel: BaseRecieptCreateModel
    {
        /// <summary>
        /// The id and method properties have no JsonProperty attribute, so Newtonsoft writes them
        /// under their own names, which are already lowercase.
        /// </summary>
        public string id { get; set; }
        public string method { get; set; } = "receipts.create";
        [Newtonsoft.Json.JsonProperty("params")]
        public ParamModel Params { get; set; } = new ParamModel();

        public class ParamModel
        {
            [Newtonsoft.Json.JsonProperty("amount")]
            public long Amount { get; set; }
            [Newtonsoft.Json.JsonProperty("account")]
            public AccountModel Account { get; set; } = new AccountModel();
            [Newtonsoft.Json.JsonProperty("detail")]
            public DetailModel Detail { get; set; } = new DetailModel();

            public class AccountModel
            {
                /// <summary>
                /// The key keeps its capital letters as "OrderId", unlike the other lowercase keys.
                /// </summary>
                [Newtonsoft.Json.JsonProperty("OrderId")]
                public string OrderId { get; set; }
            }
            public class DetailModel
            {
                /// <summary>
                /// Has no default, so Newtonsoft writes null unless a caller assigns a list.
                /// </summary>
                [Newtonsoft.Json.JsonProperty("items")]
                public List<ItemModel> Items { get; set; }
                [Newtonsoft.Json.JsonProperty("shipping")]
                public ShippingModel Shipping { get; set; } = new ShippingModel();
                public class ShippingModel
                {
                    [Newtonsoft.Json.JsonProperty("title")]
                    public string Title { get; set; }
                    [Newtonsoft.Json.JsonProperty("price")]
                    public int Price { get; set; }
                }
                public class ItemModel
                {
                    [Newtonsoft.Json.JsonProperty("title")]
                    public string Title { get; set; }
                    [Newtonsoft.Json.JsonProperty("price")]
                    public int Price { get; set; }
                    [Newtonsoft.Json.JsonProperty("count")]
                    public int Count { get; set; }
                    /// <summary>
                    /// MXIK is serialized under "code".
                    /// </summary>
                    [Newtonsoft.Json.JsonProperty("code")]
                    public string MXIK { get; set; }
                    /// <summary>
                    /// The VAT percent is sent as a string, not a number.
                    /// </summary>
                    [Newtonsoft.Json.JsonProperty("vat_percent")]
                    public string Tax { get; set; }
                    [Newtonsoft.Json.JsonProperty("package_code")]
                    public string PackageCode { get; set; }
                }
            }
        }
    }
}
