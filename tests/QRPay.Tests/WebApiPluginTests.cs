/*
 * Integration and unit tests for the web API plugin. The first two tests start a full service
 * process with the plugin's port and timeout overridden, then drive it over HTTP through a `Till`
 * client. The other two set the static `MainHelper.Instance` to a bare `Main` and check how stored
 * order statuses replace each other and expire. Each of those two uses a fresh Guid id, so entries
 * left in the shared helper state don't collide.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRPay_Base.Enums;
using System;
using System.Threading.Tasks;
using WebApiLibrary;
using WebApiLibrary.Interfaces;
using WebApiLibrary.Models;
using Xunit;

namespace QRPay.Tests
{
    public class WebApiPluginTests
    {
        /// <summary>
        /// The core listener gets port+10, so a test using 15200 reaches the core on 15210.
        /// </summary>
        static ServiceProcess startWithWebApi(int port, int timeOutSecond) => new ServiceProcess(s =>
        {
            s["QrAppConfig"]["PortListener"] = port + 10;
            s["Plugins"][0]["Setting"]["Port"] = port;
            s["Plugins"][0]["Setting"]["TimeOutSecond"] = timeOutSecond;
        });

        [Fact]
        public async Task An_order_posted_to_the_plugin_gets_the_status_the_core_sends_back()
        {
            using var service = startWithWebApi(15200, 20);
            service.WaitForLog("Allplugins started");
            // A wrong Auth value must be refused with a reply that mentions Auth.
            var till = new Till(15200) { Auth = "wrong" };
            Assert.Contains("Auth", await till.NewOrder("order-1", 1500, PaymentMethod.DC));

            till.Auth = "till-secret";
            // The task is left pending: the reply arrives only after the core reports a status for
            // the order.
            var answer = till.NewOrder("order-1", 1500, PaymentMethod.DC);
            service.WaitForLog("DCService->CreateReciept");
            // Cancelling on the core's port (15200+10) makes the core send back Error, which
            // completes the pending answer.
            PaymentFlowTests.cancel(15210, "order-1");
            Assert.Equal((int)PaymentStatus.Error, (int)JObject.Parse(await answer)["status"]);
            Assert.Equal((int)PaymentStatus.Error, (int)(await till.Status("order-1", 1500))["status"]);
        }

        [Fact]
        public async Task An_order_in_process_refuses_a_second_one_and_times_out()
        {
            using var service = startWithWebApi(15300, 3);
            service.WaitForLog("Allplugins started");
            var till = new Till(15300);
            var first = till.NewOrder("order-2", 1500, PaymentMethod.None);
            // The pause lets the first order register as in process before the second is sent.
            await Task.Delay(1000);
            Assert.Contains("активный заказ", await till.NewOrder("order-3", 1500, PaymentMethod.None));
            // With TimeOutSecond 3, the unanswered first order ends as connectionTimeOut.
            Assert.Equal((int)PaymentStatus.connectionTimeOut, (int)JObject.Parse(await first)["status"]);
            Assert.Equal((int)PaymentStatus.connectionTimeOut, (int)(await till.Status("order-2", 1500))["status"]);
        }

        [Fact]
        public void MainHelper_orders_statuses_by_value_and_refuses_repeats()
        {
            var plugin = new Main { config = new WebConfig { TimeOutSecond = 60 } };
            MainHelper.Instance = plugin;
            var id = Guid.NewGuid().ToString();

            MainHelper.SetStatus(id, new InvoiceResultInfo(id, PaymentStatus.process));
            // Setting the same status twice throws.
            Assert.Throws<Exception>(() => MainHelper.SetStatus(id, new InvoiceResultInfo(id, PaymentStatus.process)));
            MainHelper.SetStatus(id, new InvoiceResultInfo(id, PaymentStatus.success));
            // A later process does not overwrite success.
            MainHelper.SetStatus(id, new InvoiceResultInfo(id, PaymentStatus.process));
            Assert.Equal(PaymentStatus.success, MainHelper.GetStatus(id).status);
            Assert.Throws<Exception>(() => MainHelper.SetStatus(id, new InvoiceResultInfo(id, PaymentStatus.approved)));

            MainHelper.SetStatus(id, new InvoiceResultInfo(id, PaymentStatus.error));
            // After error, process is accepted again.
            MainHelper.SetStatus(id, new InvoiceResultInfo(id, PaymentStatus.process));
            Assert.Equal(PaymentStatus.process, MainHelper.GetStatus(id).status);
            // An id never set reads back as error.
            Assert.Equal(PaymentStatus.error, MainHelper.GetStatus("unknown").status);
        }

        [Fact]
        public void MainHelper_times_an_order_in_process_out_and_tells_the_core()
        {
            // A timeout of zero makes a process status expire almost at once; the sleep below
            // gives the expiry time to run.
            var plugin = new Main { config = new WebConfig { TimeOutSecond = 0 } };
            var told = new TaskCompletionSource<PaymentStatus>();
            // TrySetResult keeps only the first reported status and ignores later events.
            plugin.OrderStatusChanged += (order, status, app) => told.TrySetResult(status);
            MainHelper.Instance = plugin;
            var id = Guid.NewGuid().ToString();

            MainHelper.SetStatus(id, new InvoiceResultInfo(id, PaymentStatus.process));
            System.Threading.Thread.Sleep(20);
            Assert.Equal(PaymentStatus.connectionTimeOut, MainHelper.GetStatus(id).status);
            Assert.True(told.Task.Wait(5000));
            Assert.Equal(PaymentStatus.connectionTimeOut, told.Task.Result);
        }
    }
}
