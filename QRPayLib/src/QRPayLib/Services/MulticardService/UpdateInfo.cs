/*
 * Carries an update source Url, login credentials and an updater name, with no logic.
 */
namespace QRPayLib.Services.MulticardService
{
    public class UpdateInfo
    {
        public string Url { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string Updater { get; set; }
    }
}
