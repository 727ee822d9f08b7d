/*
 * JSON shapes for the payment service: the auth request and reply, and the success-or-error
 * envelope each order call returns. Property names match the wire names, so renaming one loses the
 * mapped field. expiry stays as text for GetToken to parse.
 */
using Newtonsoft.Json;

namespace QRPay_App.Services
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

    public class BaseResponse<T>
    {
        public T data { get; set; }
        public bool success { get; set; }
        public Error error { get; set; }
        public string description { get; set; }
    }

    public class Error
    {
        public string Code { get; set; }
        public int HttpStatus { get; set; }
        public string ErrorMessage { get; set; }
        public string details { get; set; }
    }
}
