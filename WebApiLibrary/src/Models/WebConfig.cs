/*
 * Settings parsed from the JSON given to Main.Start: listening address, event app type, timeout
 * and client secret.
 */
namespace WebApiLibrary.Models
{
    public class WebConfig
    {
        public string Ip { get; set; }
        public int Port { get; set; }
        public int AppType { get; set; }
        public int TimeOutSecond { get; set; }
        public string SecretForClient { get; set; }
    }
}
