/*
 * Carries the outcome of an invoice call: the invoice id, QR URL, phone and two flags, or an Error
 * text.
 */
namespace QRPayLib.Services.PaymentService
{
    public class CreateRecieptResult
    {
        public CreateRecieptResult() { }
        /// <summary>
        /// canceled sets IsCanceled only when it equals 1; IsPayed is set by callers.
        /// </summary>
        public CreateRecieptResult(string invoiceId, string url,string phone,int canceled)
        {
            InvoiceId = invoiceId;
            QrUrl = url;
            Phone = phone;
            IsCanceled = canceled == 1;
        }
        public static CreateRecieptResult ErrorResult(string error)
        {
            return new CreateRecieptResult()
            {
                Error = error
            };
        }
        public string InvoiceId { get; set; }
        public string QrUrl { get; set; }
        public string Error { get; set; }
        public string Phone { get; set; }
        public bool IsCanceled { get; set; }
        public bool IsPayed { get; set; }
        /// <summary>
        /// Success depends only on Error: null or empty means success, and any text means failure.
        /// </summary>
        public bool IsSuccess { get { return string.IsNullOrEmpty(Error); } }
    }
}
