namespace QRPay_Base.Enums
{
    /// <summary>
    /// Stored as a byte, so values must stay within 0 to 255.
    /// The parts name the same method differently, so those names are aliases of one value.
    /// </summary>
    public enum PaymentMethod : byte
    {
        None = 0,
        Multicard = 1,
        Rahmat = Multicard,
        ExpresspayQrPerson = Multicard,
        Card = Multicard,
        PosTermianl,
        PostTerminal = PosTermianl,
        MultiPos,
        Both = MultiPos,
        DushanbeCity = 100,
        DC = DushanbeCity,
        UzQrRahmat = 130,
        UzQr = UzQrRahmat
    }
}
