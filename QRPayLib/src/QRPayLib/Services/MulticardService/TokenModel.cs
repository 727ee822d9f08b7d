/*
 * Defines the JSON shapes of the order API: the token request and reply, the BaseResponse wrapper
 * with its error block, and the order status RecieptResult.
 */
namespace QRPayLib.Services.MulticardService
{
    public class TokenModel
    {
        public string token { get; set; }
        public string role { get; set; }
        public string expiry { get; set; }
    }

    public class TokenRequest
    {
        public TokenRequest(string application_id, string secret)
        {
            this.application_id = application_id;
            this.secret = secret;
        }
        public string application_id { get; set; }
        public string secret { get; set; }
    }

    /// <summary>
    /// Newtonsoft fills only what the body contains, so success stays false and error stays null
    /// when the body omits them.
    /// </summary>
    public class BaseResponse<T>
    {
        public T data { get; set; }
        public bool success { get; set; }
        public Error error { get; set; }
        public string description { get; set; }
    }

    public class Error
    {
        public string code { get; set; }
        public int HttpStatus { get; set; }
        public string ErrorMessage { get; set; }
        public string details { get; set; }
    }
    public class RecieptResult
    {
        public string uuid { get; set; }
        public string checkout_url { get; set; }
        public int paid { get; set; }
        public int? canceled { get; set; }
        public string phone { get; set; }
        public string qr_payment_id { get; set; }
        public int? qr_payment_provider { get; set; }
        /// <summary>
        /// Only a paid value of 1 counts as paid; 0 or any other value reads as unpaid.
        /// </summary>
        public bool isPayed => paid == 1;
    }
}
