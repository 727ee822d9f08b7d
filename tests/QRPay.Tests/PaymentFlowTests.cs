/*
 * Drives whole payment orders end to end. A stub process serves the outside endpoints, a
 * ServiceProcess runs the core with its settings pointed at those stubs, and a Till posts orders
 * to the plugin's HTTP API. Each test takes its own base port so that runs do not collide. It
 * follows an order by reading the stub's invoice list, triggering pay, cancel or mode changes on
 * the stubs, and sending cancels to the core's TCP port. It then checks the Payments row in the
 * service's copied QRPay.db. WaitForLog and WaitForOrderEnd gate the steps, so that each new order
 * is sent only after the previous one has ended.
 */
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using QRPay_Base.Enums;
using QRPayLib.Services.MulticardService;
using QRPayLib.Services.PostTerminalService;
using QRPayLib.Services.UzQrService;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace QRPay.Tests
{
    /// <summary>
    /// Orders from the WebApi plugin through QRPayAll's core against the stand-ins: ports from
    /// basePort on are the display (cancel port + 1), Multicard (+2), DC (+3), terminal (+4), till (+5).
    /// </summary>
    public class PaymentFlowTests
    {
        /// <summary>
        /// Rewrites the copied settings so every outbound URL and the first plugin's port point at
        /// loopback ports derived from basePort. For example, 16000 gives the listener 16000, the
        /// invoice stub 16002, the port-3 endpoints 16003 with the pay URL under /pay/, the
        /// terminal 16004 with a Timeout of 4, and the plugin 16005. more runs last, so it can
        /// override any of these, as the Both test does with the timeout.
        /// </summary>
        internal static ServiceProcess start(int basePort, Action<JObject> more = null) => new ServiceProcess(s =>
        {
            s["QrAppConfig"]["PortListener"] = basePort;
            s["MultyCard"]["Url"] = $"http://127.0.0.1:{basePort + 2}/";
            s["DCConfig"]["QrUrl"] = $"http://127.0.0.1:{basePort + 3}/pay/";
            s["DCConfig"]["CheckUrl"] = $"http://127.0.0.1:{basePort + 3}/";
            s["PostTerminal"]["Url"] = $"http://127.0.0.1:{basePort + 4}/";
            s["PostTerminal"]["Timeout"] = 4;
            s["Plugins"][0]["Setting"]["Port"] = basePort + 5;
            more?.Invoke(s);
        });

        /// <summary>
        /// Starts one stub process that serves the three outbound endpoints on basePort + 2, + 3
        /// and + 4; extra name=port arguments add further services.
        /// </summary>
        internal static StubProcess stubs(int basePort, params string[] more) => new StubProcess(new[] { "multicard=" + (basePort + 2), "dc=" + (basePort + 3), "terminal=" + (basePort + 4) }.Concat(more).ToArray());

        /// <summary>
        /// Polls the invoice stub's list, up to 100 tries 200 ms apart (about 20 seconds), until at
        /// least index + 1 invoices carry this order guid. It returns the one at index in the order
        /// the stub lists them, so index 1 is the second invoice made for the same order, and it
        /// throws if none ever appears.
        /// </summary>
        internal static JObject invoice(int basePort, string guid, int index = 0)
        {
            for (int i = 0; i < 100; i++)
            {
                var found = JArray.Parse(StubProcess.Http(basePort + 2).GetStringAsync("stub/invoices").Result).Where(v => (string)v["guid"] == guid).ToList();
                if (found.Count > index)
                    return (JObject)found[index];
                Thread.Sleep(200);
            }
            throw new Exception("no invoice for " + guid);
        }

        /// <summary>
        /// Counts, without waiting, the invoices the stub holds for the guid; used to prove that a
        /// repeated order made no new invoice.
        /// </summary>
        static int invoiceCount(int basePort, string guid) =>
            JArray.Parse(StubProcess.Http(basePort + 2).GetStringAsync("stub/invoices").Result).Count(v => (string)v["guid"] == guid);

        /// <summary>
        /// Posts an empty body to a stub control path (pay, cancel or mode) and fails the test
        /// unless the stub answers with a success status.
        /// </summary>
        internal static void play(int port, string path) => Assert.True(StubProcess.Http(port).PostAsync(path, null).Result.IsSuccessStatusCode);

        /// <summary>
        /// Sends the JSON the core's cancel listener on basePort + 1 reads, then blocks reading up
        /// to two bytes. The call therefore returns only after the core has replied, which
        /// ServiceStartTests shows to be "OK".
        /// </summary>
        internal static void cancel(int basePort, string invoiceId)
        {
            using var client = new TcpClient("127.0.0.1", basePort + 1);
            var request = Encoding.UTF8.GetBytes("{\"invoiceId\":\"" + invoiceId + "\"}");
            client.GetStream().Write(request, 0, request.Length);
            client.GetStream().Read(new byte[2], 0, 2);
        }

        /// <summary>
        /// Reads Status and Type of the payment row for an invoice straight from the service's
        /// SQLite file. Both are compared with enum values cast to int, so the check depends on the
        /// numbers stored, and it fails if the row is missing.
        /// </summary>
        internal static (int status, int type) payment(ServiceProcess service, string invoiceId)
        {
            using var db = new SqliteConnection("Data Source=" + Path.Combine(service.Folder, "QRPay.db"));
            db.Open();
            var command = db.CreateCommand();
            command.CommandText = "SELECT Status, Type FROM Payments WHERE InvoiceId = $id";
            command.Parameters.AddWithValue("$id", invoiceId);
            using var reader = command.ExecuteReader();
            Assert.True(reader.Read(), "no payment row for " + invoiceId);
            return (reader.GetInt32(0), reader.GetInt32(1));
        }

        [Fact]
        public async Task Rahmat_order_is_paid_at_multicard()
        {
            using var stand = stubs(16000);
            using var service = start(16000);
            var till = new Till(16005);

            // NewOrder stays pending until the order ends, so the task is started without await
            // and awaited only after the invoice has been paid.
            var answer = till.NewOrder("rahmat-1", 1500, PaymentMethod.Rahmat);
            var created = invoice(16000, "rahmat-1");
            // Waits until the core has logged a reply with status 10 before asking OrderStatus,
            // which must then read InProcess.
            service.WaitForLog("\"status\":10");
            Assert.Equal((int)PaymentStatus.InProcess, (int)(await till.Status("rahmat-1", 1500))["status"]);
            play(16002, "stub/pay/" + created["uuid"]);

            var paid = JObject.Parse(await answer);
            Assert.Equal((int)PaymentStatus.Payed, (int)paid["status"]);
            Assert.Equal((string)created["uuid"], (string)paid["uuid"]);
            Assert.Equal((string)created["checkout_url"], (string)paid["qrLink"]);
            // Although the order was placed as Rahmat, the stored row, keyed by the invoice uuid,
            // records PaymentMethod.Multicard as its type.
            Assert.Equal(((int)PaymentStatus.Payed, (int)PaymentMethod.Multicard), payment(service, (string)created["uuid"]));
        }

        [Fact]
        public async Task Rahmat_reuses_an_open_invoice_and_makes_a_new_one_for_a_cancelled_one()
        {
            using var stand = stubs(16100);
            using var service = start(16100);
            var till = new Till(16105);

            var answer = till.NewOrder("rahmat-2", 2000, PaymentMethod.Rahmat);
            var first = (string)invoice(16100, "rahmat-2")["uuid"];
            service.WaitForLog("\"status\":10");
            // A cancel naming some other invoice must be logged as skipped and must leave the
            // pending order waiting.
            cancel(16100, "another-invoice");
            service.WaitForLog("CancelCurrentOrder skipped: requested=another-invoice");
            // Cancelling the invoice the core is waiting on ends the pending order with Error.
            cancel(16100, first);
            Assert.Equal((int)PaymentStatus.Error, (int)JObject.Parse(await answer)["status"]);

            // The next order for the same guid is sent only after the core has finished the
            // previous one.
            service.WaitForOrderEnd(16100);
            answer = till.NewOrder("rahmat-2", 2000, PaymentMethod.Rahmat);
            // The invoice cancelled over TCP is still open at the stub, so the core reuses it
            // instead of creating another, and the count stays at 1.
            service.WaitForLog("reusing open invoice " + first);
            Assert.Equal(1, invoiceCount(16100, "rahmat-2"));
            // Cancelling the invoice at the stub closes it, so the core answers Error and the next
            // order has to create a second invoice, found at index 1.
            play(16102, "stub/cancel/" + first);
            Assert.Equal((int)PaymentStatus.Error, (int)JObject.Parse(await answer)["status"]);

            service.WaitForOrderEnd(16100);
            answer = till.NewOrder("rahmat-2", 2000, PaymentMethod.Rahmat);
            var second = (string)invoice(16100, "rahmat-2", 1)["uuid"];
            play(16102, "stub/pay/" + second);
            Assert.Equal(second, (string)JObject.Parse(await answer)["uuid"]);

            service.WaitForOrderEnd(16100);
            // A fourth order for the already paid guid is answered without a new invoice: the log
            // names the paid invoice and the count stays at 2.
            await till.NewOrder("rahmat-2", 2000, PaymentMethod.Rahmat);
            service.WaitForLog("invoice " + second + " for order rahmat-2 is already paid");
            Assert.Equal(2, invoiceCount(16100, "rahmat-2"));
        }

        [Fact]
        public async Task UzQr_order_is_paid_and_a_missing_invoice_reads_as_cancelled()
        {
            using var stand = stubs(16200);
            using var service = start(16200);
            var till = new Till(16205);

            var answer = till.NewOrder("uzqr-1", 3000, PaymentMethod.UzQr);
            var created = invoice(16200, "uzqr-1");
            // The stub records the kind of invoice requested, and this method must ask for
            // "qronline".
            Assert.Equal("qronline", (string)created["kind"]);
            play(16202, "stub/pay/" + created["uuid"]);
            Assert.Equal((int)PaymentStatus.Payed, (int)JObject.Parse(await answer)["status"]);
            Assert.Equal(((int)PaymentStatus.Payed, (int)PaymentMethod.UzQr), payment(service, (string)created["uuid"]));

            // The service is called directly against the same stub port: an invoice the stub does
            // not know must come back as a "canceled" receipt status instead of failing.
            var config = new MultyCardConfig { Url = "http://127.0.0.1:16202/", ApplicationId = "app", Secret = "secret" };
            Assert.Equal("canceled", new UzQrApiService(config).ReceiptStatus("no-such-invoice").data.status);
        }

        [Fact]
        public async Task DushanbeCity_order_is_polled_with_the_signed_request_until_paid()
        {
            using var stand = stubs(16300);
            using var service = start(16300);
            var till = new Till(16305);

            var answer = till.NewOrder("dc-1", 1550, PaymentMethod.DC);
            // The logged request URL carries the amount 1550 as 15.5. The core then polls the
            // order's status, and the test waits for a poll logged with code 300 before the stub
            // marks the order paid.
            service.WaitForLog("DCService->CreateReciept: http://127.0.0.1:16303/pay/?a=42&s=15.5&");
            service.WaitForLog("Status dc-1:15.5-> {\"code\":300");
            // This stub is paid by the order guid, not by an invoice uuid.
            play(16303, "stub/pay/dc-1");
            var paid = JObject.Parse(await answer);
            Assert.Equal((int)PaymentStatus.Payed, (int)paid["status"]);
            // The QR link handed back to the till is the request URL built for the order.
            Assert.StartsWith("http://127.0.0.1:16303/pay/?a=42&s=15.5", (string)paid["qrLink"]);
        }

        [Fact]
        public async Task Card_terminal_approves_declines_is_missing_or_times_out()
        {
            using var stand = stubs(16400);
            using var service = start(16400);
            var till = new Till(16405);

            // In its starting mode the terminal stub approves, so the first card order is Payed.
            Assert.Equal((int)PaymentStatus.Payed, (int)JObject.Parse(await till.NewOrder("card-1", 1000, PaymentMethod.PostTerminal))["status"]);

            service.WaitForOrderEnd(16400);
            // The stub's mode decides how it answers the next sale; a decline comes back as Error
            // with the terminal's description, "Declined 1000", in data.
            play(16404, "stub/mode?value=decline");
            var declined = JObject.Parse(await till.NewOrder("card-2", 1000, PaymentMethod.PostTerminal));
            Assert.Equal((int)PaymentStatus.Error, (int)declined["status"]);
            Assert.Equal("Declined 1000", (string)declined["data"]);

            service.WaitForOrderEnd(16400);
            // With the terminal off, the core answers Error and puts its fixed message in data.
            play(16404, "stub/mode?value=off");
            var missing = JObject.Parse(await till.NewOrder("card-3", 1000, PaymentMethod.PostTerminal));
            Assert.Equal((int)PaymentStatus.Error, (int)missing["status"]);
            Assert.Contains("Post-terminal aktiv holatda emas", (string)missing["data"]);

            service.WaitForOrderEnd(16400);
            // A hanging terminal outlasts the Timeout of 4 set in start, and the order ends as
            // Rejected, not Error.
            play(16404, "stub/mode?value=hang");
            Assert.Equal((int)PaymentStatus.Rejected, (int)JObject.Parse(await till.NewOrder("card-4", 1000, PaymentMethod.PostTerminal))["status"]);

            play(16404, "stub/mode?value=approve");
            // The current culture gets a comma as decimal separator. The expected "Approved 15.5"
            // therefore shows that CreateReciept sends the amount with a dot whatever the culture.
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = comma;
            Assert.Equal("Approved 15.5", new PostTerminalApiService("http://127.0.0.1:16404/", 5).CreateReciept(15.5m, "").DESCRIPTION);
        }

        [Fact]
        public void The_invoice_asks_for_what_the_till_has_left_unpaid()
        {
            // The order totals 100000 with 40000 paid and unpaidSum 60000; Fill must keep the
            // unpaid 60000 as the amount to invoice, not the order total.
            var detail = new OrderDetail();
            detail.Fill(new QRPay_Base.Models.OrderInfo { orderSum = 100000, paid = 40000, unpaidSum = 60000, items = new(), discounts = new(), employee = new(), table = new(), cashdesk = new() });
            Assert.Equal(60000, detail.unpaidSum);
        }

        [Fact]
        public async Task Both_reports_the_qr_payment_and_tells_the_waiting_terminal()
        {
            using var stand = stubs(16500);
            // The longer Timeout keeps the hanging terminal waiting while the QR invoice gets
            // paid.
            using var service = start(16500, s => s["PostTerminal"]["Timeout"] = 30);
            var till = new Till(16505);
            play(16504, "stub/mode?value=hang");

            // With the terminal stub hanging, the Both order is completed through the QR invoice
            // alone.
            var answer = till.NewOrder("both-1", 2500, PaymentMethod.Both);
            var created = invoice(16500, "both-1");
            play(16502, "stub/pay/" + created["uuid"]);
            Assert.Equal((int)PaymentStatus.Payed, (int)JObject.Parse(await answer)["status"]);

            // The terminal may be told after the till has its answer, so the stub's told log is
            // polled for up to about 10 seconds for "success" followed by the checkout URL.
            for (int i = 0; i < 50 && !(await StubProcess.Http(16504).GetStringAsync("stub/told")).Contains("success " + created["checkout_url"]); i++)
                await Task.Delay(200);
            Assert.Contains("success " + created["checkout_url"], await StubProcess.Http(16504).GetStringAsync("stub/told"));

            service.WaitForOrderEnd(16500);
            // With the terminal off, the core logs that it cannot reach it and still completes the
            // order through the QR invoice.
            play(16504, "stub/mode?value=off");
            answer = till.NewOrder("both-2", 2500, PaymentMethod.Both);
            service.WaitForLog("Post-terminal not access");
            play(16502, "stub/pay/" + invoice(16500, "both-2")["uuid"]);
            Assert.Equal((int)PaymentStatus.Payed, (int)JObject.Parse(await answer)["status"]);
        }
    }
}
