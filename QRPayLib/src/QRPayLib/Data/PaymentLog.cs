using System;

namespace QRPayLib.Data
{
    /// <summary>
    /// A request sent to a provider; Response is set to the invoice id it gave.
    /// </summary>
    public class PaymentLog
    {
        private PaymentLog() { }

        public PaymentLog(string method, string request)
        {
            Method = method;
            Request = request;
            CreateDate = DateTime.Now;
        }

        public int Id { get; set; }
        public string Method { get; set; }
        public string Request { get; set; }
        public string Response { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
