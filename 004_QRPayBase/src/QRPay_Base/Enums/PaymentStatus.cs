namespace QRPay_Base.Enums
{
    /// <summary>
    /// Codes from 200 up are end states; the values below 200 are stages still in progress.
    /// </summary>
    public enum PaymentStatus : byte
    {
        New = 1,
        Waiting,
        WaitingError,
        Payed = 200,
        Confirmed = 210,
        TimeOut = 250,
        Canceled = 255
    }
}
