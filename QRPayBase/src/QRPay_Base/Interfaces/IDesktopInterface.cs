/*
 * Starts a desktop front end from the main object and two JSON setting strings.
 */
namespace QRPay_Base.Interfaces
{
    public interface IDesktopInterface
    {
        void Start(IMain main, string jsonSetting, string multicardJsonSetting);
    }
}
