/*
 * Covers how a paid order reaches fiscal storage: a virtual fiscal drive that receives sale
 * receipts, an external fiscal database in two table layouts, and a sender that posts confirmed
 * payments. payOrder is the shared path: the till opens an order, the invoice is paid on the stub,
 * and the till's answer must carry the Payed status. fiscalInfo reads what the service stored for
 * an invoice in its own QRPay.db, so tests can watch the receipt URL arrive there.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using QRPay.Helpers;
using QRPay_Base.Enums;
using QRPayLib.Data;
using QRPayLib.Models;
using QRPayLib.Repositories;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static QRPay.Tests.PaymentFlowTests;

namespace QRPay.Tests
{
    public class FiscalTests
    {
        /// <summary>
        /// Blocks on the fiscal stub's list of the receipts it has received so far.
        /// </summary>
        static JArray receipts(int port) => JArray.Parse(StubProcess.Http(port).GetStringAsync("stub/receipts").Result);

        static async Task<JObject> payOrder(Till till, int basePort, string guid, PaymentMethod method)
        {
            // NewOrder's answer is awaited only after play, since the answer carries the status
            // after payment.
            var answer = till.NewOrder(guid, 1500, method);
            var created = invoice(basePort, guid);
            play(basePort + 2, "stub/pay/" + created["uuid"]);
            Assert.Equal((int)PaymentStatus.Payed, (int)JObject.Parse(await answer)["status"]);
            return created;
        }

        static string fiscalInfo(ServiceProcess service, string invoiceId)
        {
            // Opens the service's database file directly and reads the stored fiscal text by
            // invoice id. No matching row gives null, and a NULL column comes back as DBNull,
            // which the as cast also turns into null.
            using var db = new SqliteConnection("Data Source=" + Path.Combine(service.Folder, "QRPay.db"));
            db.Open();
            var command = db.CreateCommand();
            command.CommandText = "SELECT FixalInfo FROM Payments WHERE InvoiceId = $id";
            command.Parameters.AddWithValue("$id", invoiceId);
            return command.ExecuteScalar() as string;
        }

        [Fact]
        public async Task A_paid_order_gets_its_sale_receipt_and_the_receipt_url_goes_to_multicard()
        {
            using var stand = stubs(17000, "fiscal=17006");
            using var service = start(17000, s => { s["VirtualPos"]["IsAccess"] = true; s["VirtualPos"]["Url"] = "http://127.0.0.1:17006/rpc"; });
            var till = new Till(17005);

            var created = await payOrder(till, 17000, "fiscal-1", PaymentMethod.Rahmat);
            var sale = (JObject)receipts(17006).Single();
            Assert.Equal("Api.SendSaleReceipt", (string)sale["Method"]);
            Assert.Equal(1500, (int)sale["Receipt"]["ReceivedCard"]);
            // Only these six fields of the first item are compared; the item's other fields are
            // ignored.
            Assert.Equal(JToken.Parse("{\"Name\":\"Tea\",\"Amount\":1000,\"Price\":1500,\"SPIC\":\"10101001001000000\",\"PackageCode\":\"1500\",\"VAT\":161}"),
                new JObject(((JObject)sale["Receipt"]["Items"][0]).Properties().Where(p => new[] { "Name", "Amount", "Price", "SPIC", "PackageCode", "VAT" }.Contains(p.Name))), JToken.EqualityComparer);
            // The receipt's QR URL must reach both the invoice on the payment stub, as fiscal_url,
            // and the service's own database.
            Assert.Equal((string)sale["QRCodeURL"], (string)invoice(17000, "fiscal-1")["fiscal_url"]);
            Assert.Contains((string)sale["QRCodeURL"], fiscalInfo(service, (string)created["uuid"]));

            service.WaitForOrderEnd(17000);
            // After the Z report is closed on the stub, the next sale still gets a receipt, so the
            // count rises to 2, and the send line is logged twice for that order.
            play(17006, "stub/close-z");
            await payOrder(till, 17000, "fiscal-2", PaymentMethod.Rahmat);
            Assert.Equal(2, receipts(17006).Count);
            Assert.Equal(2, Regex.Matches(service.Log, "SendSaleReceipt->receipt-> " + invoice(17000, "fiscal-2")["uuid"]).Count);

            service.WaitForOrderEnd(17000);
            // With the stub's clock an hour ahead the drive answers 36888; the send is still
            // logged twice, but no receipt is stored, so the count stays at 2.
            play(17006, "stub/time?value=" + DateTime.Now.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ss"));
            await payOrder(till, 17000, "fiscal-3", PaymentMethod.Rahmat);
            service.WaitForLog("\"code\":36888");
            Assert.Equal(2, Regex.Matches(service.Log, "SendSaleReceipt->receipt-> " + invoice(17000, "fiscal-3")["uuid"]).Count);
            Assert.Equal(2, receipts(17006).Count);
        }

        [Theory]
        [InlineData(0, PaymentMethod.Rahmat)]
        [InlineData(1, PaymentMethod.UzQr)]
        public async Task A_paid_order_is_written_once_to_the_fiscal_database_and_its_url_is_sent_back(int version, PaymentMethod method)
        {
            // Version 0 uses ports from 17100 and version 1 from 17200, each with a fresh temp
            // database laid out for that version.
            int basePort = 17100 + version * 100;
            var fiscalDb = Path.Combine(Path.GetTempPath(), "fiscal-" + Guid.NewGuid().ToString("N") + ".db");
            using (var db = new SqliteConnection("Data Source=" + fiscalDb))
            {
                db.Open();
                var command = db.CreateCommand();
                command.CommandText = version == 0
                    ? "CREATE TABLE transactions (id TEXT, order_guid TEXT, invoice_id TEXT, phone TEXT, qr_payment_id TEXT, qr_payment_provider TEXT, qrcode_url TEXT)"
                    : "CREATE TABLE FiscalizedOrders (OrderId TEXT, Phone TEXT, QRPaymentID TEXT, QRPaymentProvider TEXT, IsRefund TEXT, Sum TEXT, IsSended TEXT, QRCodeURL TEXT)";
                command.ExecuteNonQuery();
            }
            using var stand = stubs(basePort);
            using var service = start(basePort, s => { s["Fiscal"]["IsAccess"] = true; s["Fiscal"]["Version"] = version; s["Fiscal"]["ConnectionString"] = "Data Source=" + fiscalDb; });
            var till = new Till(basePort + 5);

            var created = await payOrder(till, basePort, "fdb-1", method);
            // Exactly one row must exist: the first Read succeeds and the second returns false, so
            // a second insert would fail the test.
            service.WaitForLog("Order insertDb");
            using var fiscal = new SqliteConnection("Data Source=" + fiscalDb);
            fiscal.Open();
            var read = fiscal.CreateCommand();
            read.CommandText = version == 0 ? "SELECT order_guid, phone, qr_payment_id FROM transactions" : "SELECT OrderId, Phone, QRPaymentID FROM FiscalizedOrders";
            using (var row = read.ExecuteReader())
            {
                Assert.True(row.Read());
                Assert.Equal(("fdb-1", "998901234567"), (row.GetString(0), row.GetString(1)));
                // The payment id written is the invoice uuid for UzQr and the stub's qr_payment_id
                // otherwise.
                Assert.Equal((string)(method == PaymentMethod.UzQr ? created["uuid"] : invoice(basePort, "fdb-1")["qr_payment_id"]), row.GetString(2));
                Assert.False(row.Read());
            }

            var url = "http://127.0.0.1/receipt/" + created["uuid"];
            var write = fiscal.CreateCommand();
            write.CommandText = version == 0 ? "UPDATE transactions SET qrcode_url = $url" : "UPDATE FiscalizedOrders SET QRCodeURL = $url";
            write.Parameters.AddWithValue("$url", url);
            // Tokens are refused before the URL is written, so the first attempt to send it back
            // fails, and FixalInfo is still empty a second later.
            play(basePort + 2, "stub/refuse-tokens?value=true");
            write.ExecuteNonQuery();
            service.WaitForLog("SetFiscalReciept: ");
            await Task.Delay(1000);
            Assert.True(string.IsNullOrEmpty(fiscalInfo(service, (string)created["uuid"])));
            play(basePort + 2, "stub/refuse-tokens?value=false");
            // Once tokens are accepted again the URL must arrive; the loop polls up to 200 times
            // at 200 ms (40 s).
            for (int i = 0; i < 200 && fiscalInfo(service, (string)created["uuid"]) != url; i++)
                await Task.Delay(200);
            Assert.Equal(url, fiscalInfo(service, (string)created["uuid"]));
            Assert.Equal(url, (string)invoice(basePort, "fdb-1")["fiscal_url"]);
        }

        [Fact]
        public void Confirmed_payments_are_sent_signed_and_old_rows_removed()
        {
            // Uses the default QRContext database directly; after migrating, all payments are
            // cleared so only these rows count. Both old rows are eight days old and confirmed,
            // one of them already sent.
            using (var context = new QRContext())
            {
                context.Database.Migrate();
                context.Payments.RemoveRange(context.Payments);
                context.Payments.Add(new Payment { InvoiceId = "old", OrderId = "old", CreateDate = DateTime.Now.AddDays(-8), Status = QRPayLib.Enums.PayStatus.Confirmed });
                context.Payments.Add(new Payment { InvoiceId = "old-sent", OrderId = "old", CreateDate = DateTime.Now.AddDays(-8), Status = QRPayLib.Enums.PayStatus.Confirmed, IsSended = true });
                context.SaveChanges();
            }
            // One confirmed payment and one Payed payment; only the confirmed one may be sent.
            var repository = new PaymentRepository();
            repository.Create(4200, "confirmed-1", "info-1");
            repository.SetStatus("confirmed-1", PaymentStatus.Confirmed, "");
            repository.Create(4300, "payed-1", "info-2");
            repository.SetStatus("payed-1", PaymentStatus.Payed, "");
            using var stand = new StubProcess("paymentinfo=17305");

            new PaymentInfoSender(new AppSetting { CashId = 7, StoreId = 3, PaymentInfoUrl = "http://127.0.0.1:17305/" }).SendData();

            var sent = JArray.Parse(StubProcess.Http(17305).GetStringAsync("stub/payments").Result);
            // Sorted descending so the check does not depend on send order: "old" sorts after
            // "confirmed-1", so it comes first.
            Assert.Equal(new[] { "old", "confirmed-1" }, sent.Select(p => (string)p["InvoiceId"]).OrderByDescending(i => i));
            var confirmed = sent.Single(p => (string)p["InvoiceId"] == "confirmed-1");
            // StoreId arrives as the string "3" although the setting is the number 3.
            Assert.Equal((7, "3", 4200), ((int)confirmed["CashId"], (string)confirmed["StoreId"], (int)confirmed["Amount"]));
            using var check = new QRContext();
            Assert.True(check.Payments.AsQueryable().Single(p => p.InvoiceId == "confirmed-1").IsSended);
            Assert.True(check.Payments.AsQueryable().Single(p => p.InvoiceId == "old").IsSended);
            // The old row that was already sent is deleted, while the old unsent one is sent and
            // kept with IsSended set.
            Assert.False(check.Payments.AsQueryable().Any(p => p.InvoiceId == "old-sent"));
        }
    }
}
