using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace QRPay.Tests
{
    /// <summary>
    /// A copy of the built QRPayAll (net10.0) in a folder of its own, started as its users start it,
    /// with its shipped appsettings.json changed by the test.
    /// </summary>
    public sealed class ServiceProcess : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "qrpay-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;

        static readonly DirectoryInfo build = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));

        /// <summary>
        /// The output folder of a project of this checkout, built in the tests' configuration.
        /// </summary>
        public static string Output(string part, string framework) =>
            Path.Combine(build.Parent.Parent.Parent.Parent.Parent.FullName, part, "bin", build.Parent.Name, framework);

        public ServiceProcess(Action<JObject> configure) : this("009_QRPayAll", "net10.0", "QRPayAll.dll", s => { s["UpdateInfo"]["Url"] = ""; configure(s); })
        {
        }

        /// <summary>
        /// Any program of the checkout: a net48 one runs under Mono, on the X display given.
        /// </summary>
        public ServiceProcess(string part, string framework, string program, Action<JObject> configure, string display = null)
        {
            var source = Output(part, framework);
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories).Where(f => !f.Contains("Logs") && !f.EndsWith(".db")))
            {
                var target = Path.Combine(Folder, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(source, "..", "..", "..", "appsettings.json")));
            configure(settings);
            File.WriteAllText(Path.Combine(Folder, "appsettings.json"), settings.ToString());
            var start = new ProcessStartInfo(framework == "net48" ? "mono" : "dotnet", program) { WorkingDirectory = Folder, RedirectStandardOutput = true, RedirectStandardError = true };
            if (display != null)
                start.Environment["DISPLAY"] = display;
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public bool HasExited => process.HasExited;

        /// <summary>
        /// The program's output too: Logger writes there when the log file is busy.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();

        public string Printed
        {
            get { lock (output) return output.ToString(); }
        }

        public string Log => Directory.Exists(Path.Combine(Folder, "Logs"))
            ? string.Join("\n", Directory.GetFiles(Path.Combine(Folder, "Logs"), "*.txt", SearchOption.AllDirectories).OrderBy(f => f).Select(f => File.ReadAllText(f)))
            : "";

        private bool Shows(string text) => Log.Contains(text) || Printed.Contains(text);

        public void WaitForLog(string text, int seconds = 30)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!Shows(text))
            {
                Assert.True(DateTime.Now < until && !process.HasExited, "no \"" + text + "\" in the log:\n" + Log);
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Waits, as a till would, until the core has finished its last order: only then does its
        /// cancel port (basePort + 1) skip a cancel for no invoice with "currentOrder=null".
        /// </summary>
        public void WaitForOrderEnd(int basePort)
        {
            var probe = "probe-" + Guid.NewGuid().ToString("N");
            var until = DateTime.Now.AddSeconds(30);
            while (true)
            {
                PaymentFlowTests.cancel(basePort, probe);
                if (Shows("requested=" + probe + ", currentOrder=null"))
                    return;
                Assert.True(DateTime.Now < until && !process.HasExited, "the last order did not end:\n" + Log);
                Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
            try { process.Kill(true); process.WaitForExit(5000); } catch { }
            try { Directory.Delete(Folder, true); } catch { }
        }
    }
}
