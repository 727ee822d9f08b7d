using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace QRPay.Tests
{
    /// <summary>
    /// The stand-ins of stubs/, started as the README starts them, e.g. "multicard=15101".
    /// </summary>
    public sealed class StubProcess : IDisposable
    {
        private readonly Process process;

        public StubProcess(params string[] stands)
        {
            var ready = new TaskCompletionSource<bool>();
            var stubs = Path.Combine(ServiceProcess.Output("stubs", "net10.0"), "Stubs.dll");
            process = Process.Start(new ProcessStartInfo("dotnet", stubs + " " + string.Join(" ", stands)) { RedirectStandardOutput = true, RedirectStandardError = true });
            // Only standard output is watched for readiness; error output is read but discarded so
            // the redirected pipe is drained.
            process.OutputDataReceived += (s, e) => { if (e.Data?.StartsWith("stand-ins listening") == true) ready.TrySetResult(true); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Assert.True(ready.Task.Wait(30000), "the stand-ins did not start");
        }

        /// <summary>
        /// Each call returns a new client with a two-minute timeout, long enough for calls like
        /// NewOrder that stay pending until an order ends.
        /// </summary>
        public static HttpClient Http(int port) => new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/"), Timeout = TimeSpan.FromMinutes(2) };

        public void Dispose()
        {
            try { process.Kill(true); process.WaitForExit(5000); } catch { }
        }
    }
}
