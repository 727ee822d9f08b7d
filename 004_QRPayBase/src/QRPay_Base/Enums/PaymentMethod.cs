namespace QRPay_Base.Enums
{
    /// <summary>
    /// Stored as a byte, so values must stay within 0 to 255.
    /// </summary>
    public enum PaymentMethod : byte
    {
        Multicard = 1,
        PosTermianl,
        MultiPos,
        DushanbeCity = 100,
        UzQrRahmat = 130
    }
}
