using QRPayLib.Services.PaymeService.Models;

namespace QRPay.Services.PaymeService
{
    public interface IPaymeSubscribeAPIService
    {
        string ReceiptsCreate(ReceiptsCreateModel model);
        CheckState ReceiptsCheck(PaymeReceipt recipt);
        CheckState ReceiptsCancel(PaymeReceipt recipt);
    }

    /// <summary>
    /// A receipt's state as Payme's receipts API numbers it; None when no answer was read.
    /// </summary>
    public enum CheckState
    {
        None = -1,
        Created = 0,
        Paid = 4,
        Cancelled = 50
    }
}
