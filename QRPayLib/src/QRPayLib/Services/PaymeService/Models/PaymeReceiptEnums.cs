/*
 * Declares two enums that define no named values.
 */
namespace QRPayLib.Services.PaymeService.Models
{
    public enum PaymeReceiptState
    {
    }

    public enum PaymeReceiptType
    {
    }
}
