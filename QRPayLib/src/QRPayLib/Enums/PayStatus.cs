namespace QRPayLib.Enums
{
    /// <summary>
    /// A payment row's status: the values are those of QRPay_Base.Enums.PaymentStatus, which is
    /// cast into it through byte.
    /// </summary>
    public enum PayStatus : byte
    {
        New = 1,
        Payed = 200,
        Confirmed = 210
    }
}
