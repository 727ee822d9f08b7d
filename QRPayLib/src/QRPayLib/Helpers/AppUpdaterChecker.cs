/*
 * A thread-pool Timer runs check at once and then every hour. Start does nothing without a Url,
 * and a second Start replaces the running timer. check sends Login:Password as Basic auth and
 * compares the server's version with the entry assembly's. It downloads only a newer version not
 * already fetched in this run. The updater is started only right after such a download, and any
 * failure is logged and waits for the next hour.
 */
using QRPay.Helpers;
using QRPayLib.Services.MulticardService;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;

namespace QRPayLib.Helpers
{
    /// <summary>
    /// Asks the update server (UpdateInfo.Url + "version") at start and then hourly; a version newer
    /// than this program's is downloaded (Url + "download") into Upload/ as the next numbered zip,
    /// and the updater program (UpdateInfo.Updater) is started to install it.
    /// </summary>
    public class AppUpdaterChecker
    {
        private readonly UpdateInfo updateInfo;
        private Timer timer;
        /// <summary>
        /// Kept only in memory, so after a restart the same version is downloaded again into the
        /// next numbered zip.
        /// </summary>
        private Version downloaded;

        public AppUpdaterChecker(UpdateInfo updateInfo)
        {
            this.updateInfo = updateInfo;
        }

        public void Start()
        {
            if (string.IsNullOrEmpty(updateInfo?.Url))
                return;
            timer?.Dispose();
            timer = new Timer(_ => check(), null, TimeSpan.Zero, TimeSpan.FromHours(1));
        }

        private void check()
        {
            try
            {
                using (var client = new HttpClient { BaseAddress = new Uri(updateInfo.Url), Timeout = TimeSpan.FromMinutes(10) })
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(Encoding.UTF8.GetBytes(updateInfo.Login + ":" + updateInfo.Password)));
                    // Result blocks the timer thread. Unparsable version text throws and ends up
                    // in the catch.
                    var version = Version.Parse(client.GetStringAsync("version").Result.Trim());
                    // Without an entry assembly the current version counts as 0.0, so any server
                    // version is taken as newer.
                    var current = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
                    // Returning here also skips starting the updater, so it runs only after a
                    // fresh download.
                    if (version <= current || version == downloaded)
                        return;

                    var upload = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Upload"));
                    // The next number is one past the highest numeric zip name: 1.zip, 3.zip and
                    // x.zip give 4.zip (x counts as 0); an empty folder gives 1.zip.
                    var number = upload.GetFiles("*.zip").Select(f => int.TryParse(Path.GetFileNameWithoutExtension(f.Name), out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
                    var zip = Path.Combine(upload.FullName, number + ".zip");
                    // The whole archive is held in memory before being written.
                    File.WriteAllBytes(zip, client.GetByteArrayAsync("download").Result);
                    downloaded = version;
                    Logger.Log("AppUpdaterChecker: version " + version + " downloaded to " + zip);
                }

                // A .NET Framework updater runs under Mono where Windows is not the platform.
                var updater = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, updateInfo.Updater ?? "");
                var start = Environment.OSVersion.Platform == PlatformID.Win32NT ? new ProcessStartInfo(updater) : new ProcessStartInfo("mono", "\"" + updater + "\"");
                start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // Without the shell the file is run directly by its path, which lets the mono
                // arguments be passed.
                start.UseShellExecute = false;
                Process.Start(start);
                Logger.Log("AppUpdaterChecker: updater started " + updater);
            }
            catch (Exception ex)
            {
                Logger.Log("AppUpdaterChecker", ex);
            }
        }
    }
}
