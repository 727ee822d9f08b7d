/*
 * Holds display and listener settings for the QR screens, read from JSON or passed in by
 * MainApp.Start, with one process-wide instance.
 */
namespace QRPay_App.Models
{
    public class AppConfig
    {
        static AppConfig _app;
        /// <summary>
        /// Null until a Start overload assigns it; readers such as the window thread in MainApp
        /// expect it to be set.
        /// </summary>
        public static AppConfig Instance 
        {
            get { return _app; }
            set { _app = value; }
        }
        public string ExeName { get; set; }
        public string AppLogo { get; set; }
        public string AppColor { get; set; }
        public string BarcodeColor { get; set; }
        public string BarcodeBackColor { get; set; }
        public int BarcodeSize { get; set; }
        public int ScanSize { get; set; }
        public bool ShowSecondDisplay { get; set; }
        public int ActiveTimeSecund { get; set; }
        public int PortListener { get; set; }
        public string IpListener { get; set; }
        public bool ShowTaskbar { get; set; }
        public int ScreenNumber { get; set; }
        public bool IsHideQrCodeForm { get; set; }
        public bool IsHideInfoForm { get; set; }
        public int SecondScreenStyle { get; set; }
        public int AppLogoPosition { get; set; }
    }
}
