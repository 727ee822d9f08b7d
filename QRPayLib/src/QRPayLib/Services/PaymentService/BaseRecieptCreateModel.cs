/*
 * Declares an empty model class with no members or behaviour.
 */
namespace QRPayLib.Services.PaymentService
{
    public class BaseRecieptCreateModel
    {
    }
}
