/*
 * Starts the core with only the listener port changed and checks that startup creates QRPay.db in
 * the copied folder. It then sends a cancel for an unknown invoice to 15011 (PortListener + 1),
 * expecting the reply "OK" and a skipped-cancel line in the log.
 */
using Newtonsoft.Json.Linq;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace QRPay.Tests
{
    public class ServiceStartTests
    {
        [Fact]
        public void Start_makes_the_database_and_answers_on_the_cancel_port()
        {
            using var service = new ServiceProcess(s => s["QrAppConfig"]["PortListener"] = 15010);
            service.WaitForLog("Allplugins started");
            Assert.True(File.Exists(Path.Combine(service.Folder, "QRPay.db")));

            // The listener must be logged as started before connecting, or the connection could be
            // refused.
            service.WaitForLog("CancelListener started on port 15011");
            using var client = new TcpClient("127.0.0.1", 15011);
            var stream = client.GetStream();
            var request = Encoding.UTF8.GetBytes("{\"invoiceId\":\"unknown\"}");
            stream.Write(request, 0, request.Length);
            var buffer = new byte[16];
            Assert.Equal("OK", Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
            service.WaitForLog("CancelCurrentOrder skipped: requested=unknown");
        }
    }
}
