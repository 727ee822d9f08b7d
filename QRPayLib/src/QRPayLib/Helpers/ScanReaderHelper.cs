/*
 * Declares a class with no members.
 */
namespace QRPayLib.Helpers
{
    public class ScanReaderHelper
    {
    }
}
