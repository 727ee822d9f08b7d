/*
 * Checks the XML converter against a full order reply and two reference lists, then runs the
 * service against stub processes and a command-line till. startWithBravinia turns the first plugin
 * off, turns the second on and derives every port from one base. order places a three-dish order
 * on the order stub, and till runs one till command and hands back its whole output. The
 * end-to-end tests follow the till's sequence: place the order, send AuthPay, pay the invoice the
 * service raised, then confirm, void or close the shift.
 */
using BraviniaLibrary.Converter;
using BraviniaLibrary.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static QRPay.Tests.PaymentFlowTests;

namespace QRPay.Tests
{
    public class BraviniaTests
    {
        [Fact]
        public void Converter_reads_an_order_reply_and_a_reference_reply()
        {
            // A full GetOrder reply: money attributes are kept as given (orderSum 2300,
            // discountSum -100), and quantity 2000 comes back as 2000, not scaled down to 2.
            var order = RkXmlConverter.ConvertOrderModel(@"<RK7QueryResult Status=""Ok""><CommandResult CMD=""GetOrder"">
<Order guid=""{G-1}"" seqNumber=""7"" orderSum=""2300"" discountSum=""-100"" paid=""0"" finished=""1"" openTime=""2026-12-01T10:20:30"" printBill=""true"">
  <Waiter id=""11"" code=""11"" name=""Cashier""/><Table id=""3"" code=""3"" name=""T3""/>
  <Guests count=""2""><Guest guestLabel=""1""/><Guest guestLabel=""2""/></Guests>
  <Session uni=""1"" isDraft=""1"" remindTime=""2026-12-01T10:25:00"">
    <Dish id=""1001"" code=""1"" name=""Tea"" price=""500"" quantity=""2000""><Modi id=""5"" count=""1"" name=""Sugar""/></Dish>
    <Discount id=""9"" name=""Card"" amount=""-100""/>
  </Session>
  <Session uni=""2"">
    <Combo id=""1003"" name=""Lunch"" price=""2000"" quantity=""1000""><Component id=""1002"" name=""Bread"" count=""1000""><ComboModi id=""6"" name=""Salt""/></Component></Combo>
    <Pay id=""5"" name=""QR"" amount=""2300""/>
  </Session>
</Order></CommandResult></RK7QueryResult>");
            Assert.Equal(("{G-1}", "7", 2300L, -100L, 1, true), (order.Guid, order.SeqNumber, order.OrderSum, order.DiscountSum, order.Finished, order.PrintBill));
            Assert.Equal(new DateTime(2026, 12, 1, 10, 20, 30), order.OpenTime);
            Assert.Equal(("11", 11, "Cashier"), (order.Waiter.Id, order.Waiter.Code, order.Waiter.Name));
            // The reply has no Station element, yet Station is read without a null check, so the
            // converter must give a Station object whose Code is null.
            Assert.Null(order.Station.Code);
            Assert.Equal(2, order.Guests.Count);
            Assert.Equal(new[] { "1", "2" }, order.Guests.Guest.Select(g => g.GuestLabel));
            Assert.Equal(2, order.Session.Count);
            // isDraft="1" on the first session must read as true through GetIsDraft; the second
            // session has no isDraft attribute.
            Assert.True(order.Session[0].GetIsDraft());
            var dish = order.Session[0].Dish.Single();
            Assert.Equal((1001L, 500L, 2000L, "Sugar"), (dish.Id, dish.Price, dish.Quantity, dish.Modi.Single().Name));
            Assert.Equal(-100, order.Session[0].Discount.Single().Amount);
            Assert.Equal("Salt", order.Session[1].Combo.Single().Component.Single().ComboModi.Single().Name);
            Assert.Equal(1000, order.Session[1].Combo.Single().Component.Single().Count);
            Assert.Equal(("5", 2300L), (order.Session[1].Pay.Single().Id, order.Session[1].Pay.Single().Amount));
            // A reply whose Status is not Ok yields null rather than an empty order, so callers
            // have to test for null.
            Assert.Null(RkXmlConverter.ConvertOrderModel(@"<RK7QueryResult Status=""Query Error"" ErrorText=""not found""/>"));

            // The second item holds a nested Childs item with Ident 99, yet only the two top-level
            // items come back.
            var types = RkXmlConverter.ConvertToList<MenuPropDataType>(@"<RK7QueryResult><CommandResult><RK7Reference><Items>
<Item Ident=""1"" ItemIdent=""1"" RKTypeName=""MXIK""/><Item Ident=""2"" RKTypeName=""PC""><Childs><Item Ident=""99""/></Childs></Item></Items></RK7Reference></CommandResult></RK7QueryResult>");
            Assert.Equal(new[] { ("1", "MXIK"), ("2", "PC") }, types.Select(t => (t.Ident, t.RKTypeName)));
            // This reply's root is named R, not RK7QueryResult, and it is still read; Status
            // rsActive maps to IsActive and NAME to Name.
            var currencies = RkXmlConverter.ConvertToList<Currency>(@"<R><Items><Item Ident=""5"" NAME=""QR"" Status=""rsActive"" MainParentIdent=""101""/></Items></R>");
            Assert.True(currencies.Single().IsAccess && currencies.Single().IsActive && currencies.Single().Name == "QR");
        }

        /// <summary>
        /// For basePort 18000 the XML interface is 18008, the payment ports are 18006 (type 1) and
        /// 18007 (type 130), each with timeOut, and the virtual POS is 18009. PaymentPorts is a
        /// JSON string held inside a setting, so its braces are doubled in the interpolated string.
        /// </summary>
        static ServiceProcess startWithBravinia(int basePort, int timeOut, bool virtualPos = false) => start(basePort, s =>
        {
            s["Plugins"][0]["IsAccess"] = false;
            var setting = s["Plugins"][1]["Setting"];
            s["Plugins"][1]["IsAccess"] = true;
            setting["XmlInterfaceUrl"] = "localhost:" + (basePort + 8);
            setting["PaymentPorts"] = $"[{{\"Port\":{basePort + 6},\"Type\":1,\"TimeOut\":{timeOut}}},{{\"Port\":{basePort + 7},\"Type\":130,\"TimeOut\":{timeOut}}}]";
            s["VirtualPos"]["IsAccess"] = virtualPos;
            s["VirtualPos"]["Url"] = $"http://127.0.0.1:{basePort + 9}/rpc";
        });

        static void order(int basePort, string guid)
        {
            // Dish 1001 appears twice (2000 and 1000), so the service has to merge the lines; a
            // failed post fails the test at once.
            var http = new HttpClient { BaseAddress = new Uri("https://127.0.0.1:" + (basePort + 8) + "/") };
            var body = "{\"guid\":\"" + guid + "\",\"dishes\":[{\"id\":1001,\"quantity\":2000},{\"id\":1002,\"quantity\":1000},{\"id\":1001,\"quantity\":1000}]}";
            Assert.True(http.PostAsync("stub/orders", new StringContent(body, Encoding.UTF8, "application/json")).Result.IsSuccessStatusCode);
        }

        static Task<string> till(int port, string action, string guid = "", string amount = "")
        {
            var stubs = System.IO.Path.Combine(ServiceProcess.Output("stubs", "net10.0"), "Stubs.dll");
            // Each call starts a separate dotnet process running the till command against the
            // given port; guid and amount stay empty for commands like DoShift.
            var process = Process.Start(new ProcessStartInfo("dotnet", $"{stubs} till 127.0.0.1:{port} {action} {guid} {amount}") { RedirectStandardOutput = true });
            // The task ends only when the till process closes its output, so awaiting it waits for
            // the whole reply.
            return process.StandardOutput.ReadToEndAsync();
        }

        [Fact]
        public async Task AuthPay_from_the_till_raises_the_order_and_answers_the_status()
        {
            using var stand = stubs(18000, "rkeeper=18008", "fiscal=18009");
            using var service = startWithBravinia(18000, 60, virtualPos: true);
            // The till must not connect before the payment port listens.
            service.WaitForLog("Port listener started: 18006");
            order(18000, "{RK-1}");

            // Not awaited here: the till waits until the invoice is paid, so the answer is awaited
            // only after play.
            var answer = till(18006, "AuthPay", "{RK-1}", "1800");
            var created = invoice(18000, "{RK-1}");
            // 1800 is the merged order: Tea 2000 + 1000 gives count 3 at 500, which is 1500, plus
            // Bread 1 at 300, making 1800.
            Assert.Equal(1800, (int)created["amount"]);
            Assert.Equal(JToken.Parse(@"[{""code"":""1"",""name"":""Tea"",""price"":500,""count"":3.0,""mxik"":""10101001001000000"",""tax"":""12"",""packageCode"":""1500"",""units"":1},
                {""code"":""2"",""name"":""Bread"",""price"":300,""count"":1.0,""mxik"":""10202002002000000"",""tax"":""0"",""packageCode"":""0001"",""units"":1}]"), created["items"], JToken.EqualityComparer);
            play(18002, "stub/pay/" + created["uuid"]);
            Assert.Contains("<OpResult>1</OpResult>", await answer);
            Assert.Contains("<AuthPayResponse", await answer);
            // After the payment the fiscal stub reports an open Z report.
            Assert.True((bool)JObject.Parse(await StubProcess.Http(18009).GetStringAsync("stub/z"))["open"]);

            // ConfPay and VoidPay are sent only after the service has ended the order.
            service.WaitForOrderEnd(18000);
            Assert.Contains("<ConfPayResponse", await till(18006, "ConfPay", "{RK-1}", "1800"));
            var voided = await till(18006, "VoidPay", "{RK-1}", "1800");
            Assert.Contains("<VoidPayResponse", voided);
            Assert.Contains("Canceled from braviNia", voided);

            // DoShift returns before the Z report closes, so the loop polls the fiscal stub up to
            // 50 times at 200 ms (10 s) before the final check.
            await till(18006, "DoShift");
            for (int i = 0; i < 50 && (bool)JObject.Parse(await StubProcess.Http(18009).GetStringAsync("stub/z"))["open"]; i++)
                await Task.Delay(200);
            Assert.False((bool)JObject.Parse(await StubProcess.Http(18009).GetStringAsync("stub/z"))["open"]);
        }

        [Fact]
        public void Close_stops_the_listener_for_good()
        {
            var listener = new QRPay.Helpers.BraviniaAuthListener(new BraviniaLibrary.Models.AppModels.BraviniaConfig { PortListener = 18206, PaymentPorts = "[]" });
            listener.Start();
            // A first connection shows the listener accepts before it is closed.
            new TcpClient("127.0.0.1", 18206).Close();
            listener.Close();
            // Gives the closed socket time to be released before checking that a new connection is
            // refused.
            Thread.Sleep(2500);
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 18206));
        }

        [Fact]
        public async Task A_partial_payment_is_refused_and_an_unpaid_one_times_out()
        {
            using var stand = stubs(18100, "rkeeper=18108");
            // A timeout of 3 lets the unpaid case below end within seconds.
            using var service = startWithBravinia(18100, 3);
            service.WaitForLog("Port listener started: 18106");
            order(18100, "{RK-2}");

            // 1000 is less than the 1800 order, so the till is refused with OpResult 0 instead of
            // starting a partial payment.
            var partial = await till(18106, "AuthPay", "{RK-2}", "1000");
            Assert.Contains("<OpResult>0</OpResult>", partial);
            Assert.Contains("Смешанная оплата отключена", partial);
            // The same AuthPay written in two chunks 50 ms apart must be answered like a whole
            // message, so the listener has to join reads until the request is complete.
            // ReadToEndAsync returns once the listener closes the connection.
            using (var split = new TcpClient("127.0.0.1", 18106))
            {
                var parts = new[] { "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<AuthPay version=\"1\">\n<ActionID>7</ActionID>\n<Order guid=\"{RK-2}\"/>\n", "<MyPay myAmount=\"1000\"/>\n</AuthPay>" };
                foreach (var part in parts)
                {
                    split.GetStream().Write(Encoding.UTF8.GetBytes(part));
                    await Task.Delay(50);
                }
                Assert.Contains("Смешанная оплата отключена", await new StreamReader(split.GetStream()).ReadToEndAsync());
            }
            // Neither refused request may have changed the order amount.
            Assert.DoesNotContain("New amount", service.Log);

            // The full amount is accepted but never paid, so after the 3 second timeout the till
            // gets OpResult 0 and the log shows status 251, which EnumRulesTests places among the
            // failure statuses 250 to 255.
            var unpaid = await till(18106, "AuthPay", "{RK-2}", "1800");
            Assert.Contains("<OpResult>0</OpResult>", unpaid);
            service.WaitForLog("\"status\":251");
        }
    }
}
