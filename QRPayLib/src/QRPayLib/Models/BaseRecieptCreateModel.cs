/*
 * Declares an empty receipt-create model class with no members yet.
 */
using QRPayLib.Services.MulticardService;

namespace QRPayLib.Models
{
    public class BaseRecieptCreateModel
    {
    }
}
