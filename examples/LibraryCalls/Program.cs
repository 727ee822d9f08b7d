// The library calls as another program makes them, against the stand-ins of stubs/:
//   dotnet stubs/bin/Debug/net10.0/Stubs.dll multicard=5101 fiscal=5102 payme=5107
//   dotnet run --project examples/LibraryCalls
using CaldaFen;
using Newtonsoft.Json;
using QRPay.Services.PaymeService;
using QRPayLib.Services.PaymeService.Models;
using System;

// Prints each call's result as JSON, or its error, and goes on to the next. Task.Result wraps
// failures in an AggregateException, so the inner exception's message is printed when there is
// one.
void show(string call, Func<object> run)
{
    try { Console.WriteLine(call + " -> " + JsonConvert.SerializeObject(run())); }
    catch (Exception ex) { Console.WriteLine(call + " -> error: " + (ex.InnerException ?? ex).Message); }
}

// Opens the Z report before sending receipts and closes it after the last call.
var drive = new FiscalDriveAPI("http://127.0.0.1:5102/rpc", "VP0001");
var receipt = new Receipt { Time = DateTime.Now, ReceivedCard = 1500, Items = new() { new CaldaFen.Item { Name = "Tea", Amount = 1000, Price = 1500, SPIC = "10101001001000000" } } };
show("OpenZReport", () => drive.OpenZReport().Result);
show("SendSaleReceipt", () => drive.SendSaleReceipt(receipt).Result);
show("SendAdvanceReceipt", () => drive.SendAdvanceReceipt(receipt).Result);
show("SendCreditReceipt", () => drive.SendCreditReceipt(receipt).Result);
// The refund points by ReceiptSeq "1" at a receipt registered earlier and reuses the sale's items.
show("SendRefundReceipt", () => drive.SendRefundReceipt(new RefundReceipt { Time = DateTime.Now, Items = receipt.Items, RefundInfo = new RefundInfo { ReceiptSeq = "1" } }).Result);
show("GetLastRegisteredReceipt", () => drive.GetLastRegisteredReceipt().Result);
show("CloseZReport", () => drive.CloseZReport().Result);

// ReceiptsCreate returns a string from which PaymeReceipt is built; check and cancel then use that
// receipt.
IPaymeSubscribeAPIService payme = new PaymeSubscribeAPIService(new PaymeSettings { Baseurl = "http://127.0.0.1:5107/", MerchantId = "merchant", PaymeKey = "payme-key" });
var create = new ReceiptsCreateModel { id = "1" };
create.Params.Amount = 150000;
create.Params.Account.OrderId = "order-1";
var paymeReceipt = new PaymeReceipt(payme.ReceiptsCreate(create));
Console.WriteLine("ReceiptsCreate -> " + paymeReceipt.PaymeId);
// ToString turns the CheckState into its name, so "Paid" is printed rather than 4.
show("ReceiptsCheck", () => payme.ReceiptsCheck(paymeReceipt).ToString());
show("ReceiptsCancel", () => payme.ReceiptsCancel(paymeReceipt).ToString());

var multicard = new QRPayLib.Services.MulticardService.MulticardApiService(new QRPayLib.Services.MulticardService.MultyCardConfig { Url = "http://127.0.0.1:5101/", ApplicationId = "app", Secret = "secret" });
var order = new QRPayLib.Services.MulticardService.OrderDetail { guid = "example-1", orderSum = 1500, items = new(), discounts = new() };
var app = new QRPay_App.Services.MulticardApiService(new QRPay_App.Services.MultyCardConfig { Url = "http://127.0.0.1:5101/", ApplicationId = "app", Secret = "secret" });
// The QRPayLib client creates a receipt and its uuid is passed to the QRPay_App client. Each call
// creates its own receipt inside the lambda, so a failed CreateReceipt is also caught and printed.
show("CancelRequest", () => app.CancelRequest(multicard.CreateReceipt(order).data.uuid));
show("AggregatorPayment", () => app.AggregatorPayment(multicard.CreateReceipt(order).data.uuid, "123456"));
// An id that matches no invoice, to show the reply for an unknown invoice.
show("CancelUzQrInvoice", () => app.CancelUzQrInvoice("no-such-invoice"));
