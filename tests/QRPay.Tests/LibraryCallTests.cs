/*
 * Calls the client libraries directly against stub processes, with no service running: the fiscal
 * drive client, the Payme receipt client and two Multicard clients. Each test drives one stub
 * through a fixed sequence of calls, since the stubs keep state between calls. Each test checks
 * the returned results and also the error codes or exception messages of refused calls.
 */
using CaldaFen;
using QRPay.Services.PaymeService;
using QRPayLib.Services.PaymeService.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace QRPay.Tests
{
    public class LibraryCallTests
    {
        [Fact]
        public void FiscalDriveAPI_makes_each_call_and_returns_the_drives_errors()
        {
            using var stand = new StubProcess("fiscal=19302");
            // The call order below matters, because the stub drive keeps its Z report state and
            // receipt numbers between calls.
            var drive = new FiscalDriveAPI("http://127.0.0.1:19302/rpc", "F100");
            var receipt = new Receipt { Time = DateTime.Now, ReceivedCard = 500, Items = new List<Item> { new Item { Name = "Tea", Amount = 1000, Price = 500, SPIC = "101" } }, ExtraInfo = new ExtraInfo(), Location = new Location() };

            // Before any Z report is open, a sale fails with 36909 and there is no last receipt
            // (36900); the first OpenZReport succeeds and a second is refused with 36912.
            Assert.Equal(36909, drive.SendSaleReceipt(receipt).Result.Error.Code);
            Assert.Equal(36900, drive.GetLastRegisteredReceipt().Result.Error.Code);
            Assert.Equal("stub-1.0", drive.OpenZReport().Result.Result.AppletVersion);
            Assert.Equal(36912, drive.OpenZReport().Result.Error.Code);

            // Receipt numbers count up across kinds: this sale is 1, the advance and credit
            // receipts take 2 and 3, so the refund gets 4.
            var sale = drive.SendSaleReceipt(receipt).Result.Result;
            Assert.Equal(("VPF100", "1"), (sale.TerminalID, sale.ReceiptSeq));
            Assert.StartsWith("http://127.0.0.1:19302/check?t=VPF100&r=1", sale.QRCodeURL);
            Assert.Equal("VPF100", drive.SendAdvanceReceipt(receipt).Result.Result.TerminalID);
            Assert.Equal(sale.DateTime, drive.SendCreditReceipt(receipt).Result.Result.DateTime);
            var refund = new RefundReceipt { Time = DateTime.Now, Items = receipt.Items, RefundInfo = new RefundInfo { TerminalID = "VPF100", ReceiptSeq = "1", FiscalSign = sale.FiscalSign, DateTime = sale.DateTime } };
            Assert.Equal("4", drive.SendRefundReceipt(refund).Result.Result.ReceiptSeq);
            // A refund pointing at receipt 99, which was never issued, is refused.
            refund.RefundInfo.ReceiptSeq = "99";
            Assert.Equal(36901, drive.SendRefundReceipt(refund).Result.Error.Code);
            Assert.Equal("VPF100", drive.GetLastRegisteredReceipt().Result.Result.TerminalID);
            // A receipt dated a day back is refused with 36888.
            receipt.Time = DateTime.Now.AddDays(-1);
            Assert.Equal(36888, drive.SendSaleReceipt(receipt).Result.Error.Code);

            // The first close reports no errors; a second close then gives the same 36909 as the
            // sale made before any Z report was open.
            Assert.Equal(0u, drive.CloseZReport().Result.Result.ErrorsCount);
            Assert.Equal(36909, drive.CloseZReport().Result.Error.Code);
        }

        [Fact]
        public void Payme_receipts_are_created_checked_and_cancelled()
        {
            using var stand = new StubProcess("payme=19307");
            var payme = new PaymeSubscribeAPIService(new PaymeSettings { Baseurl = "http://127.0.0.1:19307/", MerchantId = "merchant", PaymeKey = "payme-key" });
            // The same create model is sent twice and must yield two distinct receipts.
            var create = new ReceiptsCreateModel { id = "1" };
            create.Params.Amount = 150000;
            create.Params.Account.OrderId = "order-7";

            var first = new PaymeReceipt(payme.ReceiptsCreate(create));
            var second = new PaymeReceipt(payme.ReceiptsCreate(create));
            Assert.NotEqual(first.PaymeId, second.PaymeId);
            Assert.Equal(CheckState.Created, payme.ReceiptsCheck(first));
            Assert.True(StubProcess.Http(19307).PostAsync("stub/pay/" + first.PaymeId, null).Result.IsSuccessStatusCode);
            Assert.Equal(CheckState.Paid, payme.ReceiptsCheck(first));

            // Cancelling a receipt that is already cancelled still reports Cancelled instead of
            // failing.
            Assert.Equal(CheckState.Cancelled, payme.ReceiptsCancel(second));
            Assert.Equal(CheckState.Cancelled, payme.ReceiptsCancel(second));
            Assert.Contains("not found", Assert.Throws<Exception>(() => payme.ReceiptsCancel(new PaymeReceipt("no-such-receipt"))).Message);

            // A client with the wrong key is refused, and the error code appears in the exception
            // message.
            var stranger = new PaymeSubscribeAPIService(new PaymeSettings { Baseurl = "http://127.0.0.1:19307/", MerchantId = "merchant", PaymeKey = "wrong" });
            Assert.Contains("code=-32504", Assert.Throws<Exception>(() => stranger.ReceiptsCreate(create)).Message);
        }

        [Fact]
        public void QRPayApp_MulticardApiService_cancels_pays_and_renews_its_token()
        {
            using var stand = new StubProcess("multicard=19301");
            var stub = StubProcess.Http(19301);
            var config = new QRPay_App.Services.MultyCardConfig { Url = "http://127.0.0.1:19301/", ApplicationId = "app", Secret = "secret", StoreId = 4 };
            // The library client creates two invoices on the stub: one to be cancelled and one to
            // be paid through the app's client.
            var lib = new QRPayLib.Services.MulticardService.MulticardApiService(new QRPayLib.Services.MulticardService.MultyCardConfig { Url = config.Url, ApplicationId = "app", Secret = "secret" });
            var order = new QRPayLib.Services.MulticardService.OrderDetail { guid = "lib-1", orderSum = 1500, items = new(), discounts = new() };
            var toCancel = lib.CreateReceipt(order).data.uuid;
            var toPay = lib.CreateReceipt(order).data.uuid;
            using (var context = new QRPayLib.Data.QRContext())
                Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.Migrate(context.Database);
            var uzQr = new QRPayLib.Services.UzQrService.UzQrApiService(lib.config).CreateReceipt(1500,
                new QRPay_Base.Models.OrderInfo { guid = "lib-2", orderSum = 1500, items = new() }).uuid;

            var service = new QRPay_App.Services.MulticardApiService(config);
            Assert.True(service.CancelRequest(toCancel).success);
            // Tokens expire after the first call, so the next call needs a new token; getting
            // Wrong OTP rather than a token error shows that the call went through.
            Assert.True(stub.PostAsync("stub/expire-tokens", null).Result.IsSuccessStatusCode);
            Assert.Equal("Wrong OTP", Assert.Throws<Exception>(() => service.AggregatorPayment(toPay, "")).Message);
            Assert.True(service.AggregatorPayment(toPay, "123456").success);
            // Paying the invoice cancelled above fails with the invoice-cancelled message.
            Assert.Equal("Invoice " + toCancel + " is canceled", Assert.Throws<Exception>(() => service.AggregatorPayment(toCancel, "123456")).Message);
            Assert.True(service.CancelUzQrInvoice(uzQr));
            Assert.Contains("not found", Assert.Throws<Exception>(() => service.CancelUzQrInvoice("no-such-invoice")).Message);

            // The stub's invoice list confirms each call's effect: the cancelled invoice is not
            // paid, the paid one is, and the UzQr invoice is cancelled.
            var invoices = Newtonsoft.Json.Linq.JArray.Parse(stub.GetStringAsync("stub/invoices").Result);
            Assert.Equal((1, 0), ((int)invoices.Single(i => (string)i["uuid"] == toCancel)["canceled"], (int)invoices.Single(i => (string)i["uuid"] == toCancel)["paid"]));
            Assert.Equal(1, (int)invoices.Single(i => (string)i["uuid"] == toPay)["paid"]);
            Assert.Equal(1, (int)invoices.Single(i => (string)i["uuid"] == uzQr)["canceled"]);
        }

        [Fact]
        public void A_token_that_the_api_keeps_refusing_is_renewed_once_and_the_call_fails()
        {
            using var stand = new StubProcess("multicard=19311");
            var app = new QRPay_App.Services.MulticardApiService(new QRPay_App.Services.MultyCardConfig { Url = "http://127.0.0.1:19311/", ApplicationId = "app", Secret = "secret" });
            var lib = new QRPayLib.Services.MulticardService.MulticardApiService(new QRPayLib.Services.MulticardService.MultyCardConfig { Url = "http://127.0.0.1:19311/", ApplicationId = "app", Secret = "secret" });
            // From here on the stub refuses every token.
            Assert.True(StubProcess.Http(19311).PostAsync("stub/refuse-tokens?value=true", null).Result.IsSuccessStatusCode);

            // Each call runs in a task bounded at 20 s, so a client that kept retrying fails the
            // test instead of hanging it. Wait returns false on timeout and rethrows a failed
            // assertion from inside the task.
            Assert.True(Task.Run(() => Assert.StartsWith("Unauthorized", Assert.Throws<Exception>(() => app.CancelRequest("any")).Message)).Wait(20000));
            Assert.True(Task.Run(() => Assert.StartsWith("Unauthorized", Assert.Throws<Exception>(() => lib.RecieptStatus("any")).Message)).Wait(20000));
        }
    }
}
