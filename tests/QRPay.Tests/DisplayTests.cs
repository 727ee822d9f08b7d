/*
 * Runs the net48 customer display on a private Xvfb server and drives it with mouse clicks sent
 * through xdotool. The fixture starts one server for the class and hands its display name to each
 * test, which passes it on to the processes it starts. One test runs the full service with the
 * display plugin and cancels two orders in turn from the screen. The theory runs the display
 * alone, feeds it payment states in the JSON that send builds, and takes the cancel it sends on a
 * listener of its own.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace QRPay.Tests
{
    /// <summary>
    /// The customer display (QrCodeWin, net48) under Mono on an Xvfb display of its own.
    /// </summary>
    public class DisplayTests : IClassFixture<DisplayTests.Xvfb>
    {
        /// <summary>
        /// One X display for the class's tests, ended with SIGTERM so that it cleans up after itself.
        /// </summary>
        public sealed class Xvfb : IDisposable
        {
            /// <summary>
            /// -displayfd 1 makes Xvfb pick a free display and write its number to standard output,
            /// which is redirected so the constructor can read it.
            /// </summary>
            private readonly Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -noreset -screen 0 1280x800x24") { RedirectStandardOutput = true });
            public readonly string Display;

            public Xvfb()
            {
                // ReadLine blocks until Xvfb has printed the number, so the server is up before
                // any test runs; a line of 5 gives the display :5.
                Display = ":" + xvfb.StandardOutput.ReadLine();
            }

            public void Dispose()
            {
                // kill runs as its own process and is waited for, then Xvfb is given up to 5
                // seconds to exit.
                Process.Start("kill", xvfb.Id.ToString()).WaitForExit();
                xvfb.WaitForExit(5000);
            }
        }

        private readonly string display;

        public DisplayTests(Xvfb xvfb)
        {
            display = xvfb.Display;
        }

        /// <summary>
        /// Sends one payment state for invoice inv-1 at 150000 and requires the two-byte reply OK;
        /// ReadExactly throws if the display closes before both bytes arrive.
        /// </summary>
        static void send(int port, int status, string note) 
        {
            using var client = new TcpClient("127.0.0.1", port);
            var model = JsonConvert.SerializeObject(new { amount = 150000, commissionAmount = 0, url = "http://127.0.0.1/checkout/inv-1", status, note, jsonData = "", commandDate = DateTime.Now, InvoiceId = "inv-1" });
            client.GetStream().Write(Encoding.UTF8.GetBytes(model));
            var answer = new byte[2];
            client.GetStream().ReadExactly(answer);
            Assert.Equal("OK", Encoding.UTF8.GetString(answer));
        }

        [Fact]
        public async Task The_net48_service_shows_its_orders_through_the_display_plugin_whose_cancel_ends_the_order()
        {
            using var stand = PaymentFlowTests.stubs(19400, "rkeeper=19408");
            // The full net48 service, with the second plugin pointed at the order stub and the
            // third plugin switched on with ActiveTimeSecund 3.
            using var service = new ServiceProcess("009_QRPayAll", "net48", "QRPayAll.exe", s =>
            {
                s["QrAppConfig"]["PortListener"] = 19400;
                s["MultyCard"]["Url"] = "http://127.0.0.1:19402/";
                s["UpdateInfo"]["Url"] = "";
                s["Plugins"][1]["IsAccess"] = true;
                s["Plugins"][1]["Setting"]["XmlInterfaceUrl"] = "localhost:19408";
                s["Plugins"][1]["Setting"]["PaymentPorts"] = "[{\"Port\":19406,\"Type\":1,\"TimeOut\":60},{\"Port\":19407,\"Type\":130,\"TimeOut\":60}]";
                s["Plugins"][2]["IsAccess"] = true;
                s["Plugins"][2]["Setting"]["ActiveTimeSecund"] = 3;
            }, display);
            service.WaitForLog("Port listener started: 19406", 90);
            var http = new System.Net.Http.HttpClient { BaseAddress = new Uri("https://127.0.0.1:19408/") };
            var stubs = System.IO.Path.Combine(ServiceProcess.Output("stubs", "net10.0"), "Stubs.dll");

            // Places a one-dish order (Tea 2000 at 500, so 1000) and starts AuthPay for it. Once
            // the QR screen shows, it clicks at 640,500 once a second, up to 20 times, until the
            // till answers. The till must get OpResult 0, and both cancel lines must be logged
            // with the invoice uuid.
            async Task cancelledOnTheDisplay(string guid)
            {
                await http.PostAsync("stub/orders", new System.Net.Http.StringContent("{\"guid\":\"" + guid + "\",\"dishes\":[{\"id\":1001,\"quantity\":2000}]}", Encoding.UTF8, "application/json"));
                var till = Process.Start(new ProcessStartInfo("dotnet", stubs + " till 127.0.0.1:19406 AuthPay " + guid + " 1000") { RedirectStandardOutput = true });

                var created = PaymentFlowTests.invoice(19400, guid);
                service.WaitForLog("showBarcode: " + created["checkout_url"]);
                var answer = till.StandardOutput.ReadToEndAsync();
                for (int i = 0; i < 20 && !answer.IsCompleted; i++)
                {
                    Process.Start(new ProcessStartInfo("xdotool", "mousemove 640 500 click 1") { Environment = { ["DISPLAY"] = display } }).WaitForExit();
                    await Task.WhenAny(answer, Task.Delay(1000));
                }
                Assert.Contains("<OpResult>0</OpResult>", await answer);
                service.WaitForLog("InformerScreen btnCancel_Click " + created["uuid"]);
                service.WaitForLog("CancelCurrentOrder: " + created["uuid"]);
            }

            await cancelledOnTheDisplay("{PL-1}");
            // The first order's window must close and its order end before the second order is
            // placed, so the display must serve a new order after a cancel.
            service.WaitForLog("SecondScreen Window_Closing");
            service.WaitForOrderEnd(19400);
            await cancelledOnTheDisplay("{PL-2}");
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public async Task The_display_shows_a_status_and_its_cancel_reaches_the_service(int style)
        {
            // Each style gets its own ports: style 0 takes cancels on 19011 and runs the display
            // on 19010, style 1 uses 19021 and 19020.
            var cancelPort = 19011 + style * 10;
            var service = new TcpListener(IPAddress.Loopback, cancelPort);
            service.Start();
            using var app = new ServiceProcess("QrCodeWin", "net48", "QrCodeWin.exe", s =>
            {
                s["QrAppConfig"]["PortListener"] = cancelPort - 1;
                s["QrAppConfig"]["SecondScreenStyle"] = style;
                s["QrAppConfig"]["ActiveTimeSecund"] = 3;
            }, display);
            try
            {
                app.WaitForLog("StartListeningQrCodeWin starting");
                Thread.Sleep(500);
                send(cancelPort - 1, 10, "To'lov kutilmoqda");
                app.WaitForLog("showBarcode: http://127.0.0.1/checkout/inv-1");
                app.WaitForLog("informerScreen showing");

                // Accepting starts before the clicks so no cancel connection is missed; clicks
                // repeat every 500 ms, up to 20 times, until the display connects.
                var cancel = service.AcceptTcpClientAsync();
                for (int i = 0; i < 20 && !cancel.IsCompleted; i++)
                {
                    Process.Start(new ProcessStartInfo("xdotool", "mousemove 640 500 click 1") { Environment = { ["DISPLAY"] = display } }).WaitForExit();
                    await Task.WhenAny(cancel, Task.Delay(500));
                }
                Assert.True(cancel.IsCompleted, "no cancel reached the service");
                using (var client = await cancel)
                {
                    var buffer = new byte[100];
                    var read = await client.GetStream().ReadAsync(buffer);
                    // The cancel carries only the invoice id and is answered with OK.
                    Assert.Equal("{\"invoiceId\":\"inv-1\"}", Encoding.UTF8.GetString(buffer, 0, read));
                    await client.GetStream().WriteAsync(Encoding.UTF8.GetBytes("OK"));
                }

                // 251 is a failure status; the display must then close on its own, which is polled
                // 100 times at 200 ms (20 s).
                send(cancelPort - 1, 251, "Payment failed");
                app.WaitForLog("N: Payment failed");
                for (int i = 0; i < 100 && !app.HasExited; i++)
                    Thread.Sleep(200);
                Assert.True(app.HasExited, "the display did not close when idle in a final state");
            }
            finally
            {
                // The listener is not in a using, so it is stopped here to free the port whether
                // the test passes or fails.
                service.Stop();
            }
        }
    }
}
