namespace QRPay_Base.Enums
{
    /// <summary>
    /// Codes from 200 up are end states; the values below 200 are stages still in progress.
    /// The parts name the same state differently, so those names are aliases of one value.
    /// </summary>
    public enum PaymentStatus : byte
    {
        New = 1,
        NewOrderCreated = New,
        Waiting,
        WaitingError,
        InProcess = 10,
        Qr = InProcess,
        Sale = InProcess,
        Request = InProcess,
        Processing = InProcess,
        process = InProcess,
        ProcessPayment = 20,
        WaitingLongResult = 30,
        Payed = 200,
        Succeeded = Payed,
        Success = Payed,
        Approved = Payed,
        Received = Payed,
        Paid = Payed,
        success = Payed,
        approved = Payed,
        TerminalPayed = 201,
        ReceivedWithdrawal = TerminalPayed,
        Confirmed = 210,
        TimeOut = 250,
        connectionTimeOut = TimeOut,
        Error = 251,
        Failed = Error,
        PaymentError = Error,
        error = Error,
        Rejected = 252,
        Canceled = 255,
        Ordercanceled = Canceled
    }
}
