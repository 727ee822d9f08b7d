namespace QRPayLib.Services.UzQrService.Models
{
    /// <summary>
    /// An invoice's status as the qronline replies name it; compared by name.
    /// </summary>
    public enum PaymentInfoStatus
    {
        success,
        canceled,
        error
    }

    /// <summary>
    /// Error codes of the qronline replies; compared by name.
    /// </summary>
    public enum PaymentErrorCode
    {
        ERROR_NOT_FOUND
    }

    /// <summary>
    /// The body that sets an invoice's fiscal receipt: { "url": ... }.
    /// </summary>
    public class UrlModel<T>
    {
        public UrlModel(T url)
        {
            this.url = url;
        }

        public T url { get; set; }
    }
}
