/*
 * Holds application display and listener settings in AppConfig, which is reached through one
 * static Instance. AggregatorInfo's snake_case properties describe one payment's id, system,
 * status, time, message and card type.
 */
namespace QRPayLib.Services.MulticardService
{
    public class AppConfig
    {
        static AppConfig _app;
        /// <summary>
        /// Instance stays null until some code assigns it, and the setter replaces the shared
        /// object without any locking.
        /// </summary>
        public static AppConfig Instance { get { return _app; } set { _app = value; } }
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
        public bool ShowTaskbar { get; set; }
        public string IpListener { get; set; }
    }
    public class AggregatorInfo
    {
        public long payment_id { get; set; }
        public string payment_system { get; set; }
        public string payment_status { get; set; }
        public string payment_time { get; set; }
        public string message { get; set; }
        public string card_type { get; set; }
    }
}
