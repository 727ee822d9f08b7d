/*
 * Forwards order status changes over TCP to a separate program described by AppConfig. The
 * constructor subscribes to OrderInfoChanged. Each change is packed into a QrAppModel, and the
 * executable next to this assembly is started if it is not running. The JSON is then sent on a new
 * thread once the program's port accepts connections. On a success status the process is killed
 * first, so the launch check starts a fresh instance before the message is sent.
 */
using Newtonsoft.Json;
using QRPay.Helpers;
using QRPay_Base.Enums;
using QRPay_Base.Interfaces;
using QRPay_Base.Models;
using QRPayLib.Services.MulticardService;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace QRPayLib.Services.TcpSender
{
    public class QrAppSender
    {
        private AppConfig qrAppConfig;

        public QrAppSender(IMain main, AppConfig qrAppConfig)
        {
            this.qrAppConfig = qrAppConfig;
            main.OrderInfoChanged += Main_OrderInfoChanged;
        }

        /// <summary>
        /// Runs on whichever thread raises the event and blocks it for about 1.6 seconds (100 ms
        /// plus 1500 ms) when the executable is present, before handing the send to a new thread.
        /// </summary>
        private void Main_OrderInfoChanged(decimal amount, string url, PaymentStatus status, string jsonData, string note, string invoiceId)
        {
            QrAppModel model = new QrAppModel
            {
                amount = amount,
                jsonData = jsonData,
                note = note,
                status = status,
                url = url,
                commandDate = DateTime.Now,
                InvoiceId = invoiceId
            };
            if (model.status == PaymentStatus.success)
            {
                StopProgram(qrAppConfig.ExeName);
            }
            Thread.Sleep(100);
            // Nothing is sent when the executable is missing or the check throws, because
            // CheckAppIsRunning then returns false.
            if (CheckAppIsRunning())
            {
                Thread.Sleep(1500);
                new Thread(delegate()
                {
                    send(model);
                }).Start();
            }
        }
        /// <summary>
        /// Returns true when the executable exists in the base directory, whether it was already
        /// running or has just been launched. Returns false when it is missing or any step throws.
        /// Launch first tries ProcessAsUser with the path minus ".exe", and falls back to
        /// Process.Start when that returns false or throws.
        /// </summary>
        public bool CheckAppIsRunning()
        {
            try
            {
                Logger.Log("checkAppIsRunning: " + qrAppConfig.ExeName);
                string fullPath = getFileFullPath(qrAppConfig.ExeName);
                if (File.Exists(fullPath))
                {
                    bool isRunning = programIsRunning(qrAppConfig.ExeName);
                    if (!isRunning)
                    {
                        Logger.Log("checkAppIsRunning: fullpath->" + fullPath);
                        string procName = fullPath.Replace(".exe", "");
                        try
                        {
                            if (!ProcessAsUser.Launch(procName))
                            {
                                Process.Start(fullPath);
                            }
                        }
                        catch (Exception)
                        {
                            Process.Start(fullPath);
                        }
                        return true;
                    }
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log("QrAppSender-> checkAppIsRunning: ", ex);
                Thread.Sleep(1000);
            }
            return false;
        }
        private void send(QrAppModel model)
        {
            try
            {
                Thread.Sleep(200);
                // Probes the listener up to 10 times, one second apart, giving a just-launched
                // program about 10 seconds to open its port. The message is sent after the loop
                // even if no probe connected; in that case the connect below throws and is logged.
                for (int i = 0; i < 10; i++)
                {
                    bool ready = false;
                    using (TcpClient probe = new TcpClient())
                    {
                        try
                        {
                            probe.Connect(qrAppConfig.IpListener, qrAppConfig.PortListener);
                            ready = true;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (ready)
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }
                string message = JsonConvert.SerializeObject(model);
                using (TcpClient client = new TcpClient(qrAppConfig.IpListener, qrAppConfig.PortListener))
                {
                    NetworkStream stream = client.GetStream();
                    byte[] messageBytes = Encoding.UTF8.GetBytes(message);
                    stream.Write(messageBytes, 0, messageBytes.Length);
                    byte[] received = new byte[client.ReceiveBufferSize];
                    // The reply is read once and discarded; this only waits for the other side to
                    // answer before the connection closes.
                    stream.Read(received, 0, client.ReceiveBufferSize);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("QrAppSender-> send: ", ex);
            }
        }
        private bool programIsRunning(string exeName)
        {
            string file = getFileFullPath(exeName);
            if (!File.Exists(file))
            {
                return false;
            }
            // Processes are matched by file name without extension, e.g. a configured "QrApp.exe"
            // is looked up as "qrapp".
            string procName = Path.GetFileNameWithoutExtension(file).ToLower();
            if (Process.GetProcessesByName(procName).Count() > 0)
            {
                return true;
            }
            Logger.Log("ExeName" + file);
            return false;
        }
        private static string getFileFullPath(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }
        
        /// <summary>
        /// Kills each process matching the executable's name without extension. Any exception,
        /// including one process refusing to die, is logged and ends the loop.
        /// </summary>
        public static void StopProgram(string exeName)
        {
            try
            {
                string filePath = getFileFullPath(exeName);
                Process[] processesByName = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(filePath).ToLower());
                foreach (Process process in processesByName)
                {
                    process.Kill();
                }
            }
            catch (Exception ex)
            {
                Logger.Log("stopProgram(kill): ", ex, writeConsole: false);
            }
        }
    }
}
