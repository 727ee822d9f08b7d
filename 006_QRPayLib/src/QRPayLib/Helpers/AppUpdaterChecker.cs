using QRPayLib.Services.MulticardService;

namespace QRPayLib.Helpers
{
    public class AppUpdaterChecker
    {
        private readonly UpdateInfo updateInfo;

        public AppUpdaterChecker(UpdateInfo updateInfo)
        {
            this.updateInfo = updateInfo;
        }

        public void Start()
        {
        }
    }
}
