// Stand-in for the Windows service manager, compiled into QrPayLoader's build off Windows, where
// Mono's ServiceController is not implemented. A service is the program whose start command the
// appSettings key of the service's name gives in QrPayLoader.exe.config (e.g. QrPayService =
// "dotnet QRPayAll.dll"), run from QrPayLoader's folder; it is Running while a process has that
// program's file loaded.
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        private readonly string[] command;
        private readonly string folder = AppDomain.CurrentDomain.BaseDirectory;

        public ServiceController(string name)
        {
            command = (ConfigurationManager.AppSettings[name] ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private string program => command.Select(c => Path.Combine(folder, c)).FirstOrDefault(File.Exists);

        private Process[] processes
        {
            get
            {
                var file = program;
                return file == null ? new Process[0] : Directory.GetDirectories("/proc").Select(d => Path.GetFileName(d))
                    .Where(id => id.All(char.IsDigit) && loads(id, file)).Select(id => { try { return Process.GetProcessById(int.Parse(id)); } catch { return null; } })
                    .Where(p => p != null).ToArray();
            }
        }

        private static bool loads(string id, string file)
        {
            try { return File.ReadAllText("/proc/" + id + "/maps").Contains(file); }
            catch { return false; }
        }

        public ServiceControllerStatus Status => processes.Length > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;

        public void Stop()
        {
            foreach (var process in processes)
                process.Kill();
        }

        public void Start()
        {
            if (command.Length == 0)
                throw new InvalidOperationException("No start command for the service");
            Process.Start(new ProcessStartInfo(command[0], string.Join(" ", command.Skip(1))) { WorkingDirectory = folder, UseShellExecute = false });
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
                Thread.Sleep(250);
        }
    }
}
