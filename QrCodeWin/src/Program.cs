/*
 * Starts the payment QR app. When the process is not an administrator, it relaunches itself
 * elevated and exits. The elevated process reads two sections of appsettings.json into config
 * objects and passes both to MainApp.Start. When the taskbar is to be hidden, it reparents the
 * main window under the shell window. A startup exception is logged, and Main calls itself again
 * after one second. Otherwise it polls app.IsWorking every 100 ms and ends the process once that
 * turns false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRPay.Helpers;
using QRPay_App;
using QRPay_App.Models;
using QRPay_App.Services;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using static QRPay.Helpers.Logger;

namespace QrCodeWin
{
    internal class Program
    {
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        private static extern IntPtr GetShellWindow();

        static void Main(string[] args)
        {
            
            // Created outside the try so that the polling loop after the catch can read IsWorking.
            var app = new QRPay_App.MainApp();
            try
            {
                Log("QrCodeWin: Main running");
                // Must come first. A non-elevated process exits inside this call, so only the
                // elevated copy reads config and starts the app.
                RestartAsAdministrator();
                var config = GetAppConfig();
                var multicardConfig = GetMulticardConfig();
                app.Start(config, multicardConfig);

                if (!config.ShowTaskbar)
                {
                    try
                    {
                        IntPtr windowHWND = Process.GetCurrentProcess().MainWindowHandle;
                        IntPtr shellHWND = GetShellWindow();
                        // The handle comes from the process's main window after Start has run.
                        // Errors here are logged and do not abort startup.
                        SetParent(windowHWND, shellHWND);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("QrCodeWin: Main ShowTaskbar",ex);
                    }
                }
                
                Log("QrCodeWin: Main run");
            }
            catch (Exception ex)
            {
                Log("QrCodeWin: Main Run error", ex);
                Thread.Sleep(1000);

                // The retry repeats the whole startup, including the elevation check and both
                // config reads. The nested call ends the process with Environment.Exit, so this
                // frame never reaches its own loop after a retry.
                Main(args);
            }
            // Keeps the process alive while the app works; the 100 ms sleep keeps the wait cheap.
            while (app.IsWorking)
            {
                Thread.Sleep(100);
            }
            Environment.Exit(0);
        }
        private static AppConfig GetAppConfig()
        {
            // Settings are read from the folder above an "\App" subfolder, e.g. base "C:\Pay\App\"
            // becomes "C:\Pay\appsettings.json"; only that last folder is dropped.
            string appsettingPath = Path.Combine(Regex.Replace(AppDomain.CurrentDomain.BaseDirectory, @"\\App\\?$", ""),"appsettings.json");
            Logger.Log("QrCodewin appsetting: path"+ appsettingPath);
            using (StreamReader r = new StreamReader(appsettingPath))
            {
                string json = r.ReadToEnd();
                var configJson = JsonConvert.DeserializeObject<JObject>(json);
                // If the "QrAppConfig" key is absent, GetValue returns null and ToString throws.
                // Main catches that and retries.
                var appSetting = configJson.GetValue("QrAppConfig").ToString();
                AppConfig config = JsonConvert.DeserializeObject<AppConfig>(appSetting);
                Logger.Log("QrCodewin appsetting value: " + appSetting);
                return config;
            }
            
        }
        /// <summary>
        /// Follows the same path rule and read pattern as GetAppConfig, but takes the "MultyCard"
        /// section. It logs only that the section loaded, not its contents.
        /// </summary>
        private static MultyCardConfig GetMulticardConfig()
        {
            string appsettingPath = Path.Combine(Regex.Replace(AppDomain.CurrentDomain.BaseDirectory, @"\\App\\?$", ""), "appsettings.json");
            Logger.Log("MultyCardConfig appsetting: path" + appsettingPath);
            using (StreamReader r = new StreamReader(appsettingPath))
            {
                string json = r.ReadToEnd();
                var configJson = JsonConvert.DeserializeObject<JObject>(json);
                var appSetting = configJson.GetValue("MultyCard").ToString();
                MultyCardConfig config = JsonConvert.DeserializeObject<MultyCardConfig>(appSetting);
                Logger.Log("MultyCardConfig appsetting value loaded");
                return config;
            }
        }
        private static void RestartAsAdministrator()
        {
            if (!IsAdministrator())
            {
                Logger.Log("QrCodeWin: restarting for admin");
                ProcessStartInfo proc = new ProcessStartInfo();
                proc.UseShellExecute = true;
                proc.WorkingDirectory = Environment.CurrentDirectory;
                // Relaunches the same executable with UseShellExecute and the "runas" verb, so
                // Windows shows the elevation prompt.
                proc.FileName = Process.GetCurrentProcess().MainModule.FileName;
                proc.Verb = "runas";
                proc.Arguments = "restart";
                try
                {
                    Process.Start(proc);
                }
                catch (Exception ex)
                {
                    // The elevation was refused: there is no copy to hand over to, and asking
                    // again would only repeat the prompt.
                    Logger.Log("QrCodeWin: elevation refused", ex);
                }
                // Exits whether or not the elevated copy started.
                Environment.Exit(0);
            }
        }
        public static bool IsAdministrator()
        {
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            // Under UAC this is true only when the process runs with an elevated token.
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        
    }
}
