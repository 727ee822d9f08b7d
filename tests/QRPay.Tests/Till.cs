/*
 * Acts as a till against the WebApi plugin. The constructor polls the plugin's Swagger document
 * until it answers. Send adds the Auth header to every request and returns the raw response body
 * whatever the status code. NewOrder and Status build on Send, and NewOrder's task completes only
 * when the core has answered the order, so tests start it and await it later.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRPay_Base.Enums;
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace QRPay.Tests
{
    /// <summary>
    /// A till that uses the WebApi plugin's HTTP API, as a till does.
    /// </summary>
    public class Till
    {
        public readonly HttpClient Http;
        public string Auth = "till-secret";

        public Till(int port)
        {
            Http = StubProcess.Http(port);
            // Up to 100 tries 200 ms apart, about 20 seconds; if the plugin never answers, the
            // constructor returns anyway and later calls fail instead.
            for (int i = 0; i < 100; i++)
            {
                try { if (Http.GetAsync("swagger/QRPay/swagger.json").Result.IsSuccessStatusCode) return; } catch { }
                Thread.Sleep(200);
            }
        }

        public async Task<string> Send(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            request.Headers.Add("Auth", Auth);
            // The body is returned even for error statuses, so tests can read the plugin's error
            // text.
            return await (await Http.SendAsync(request)).Content.ReadAsStringAsync();
        }

        /// <summary>
        /// The order has a single item priced at the whole amount, with orderSum equal to Amount
        /// and paymentMethod choosing the payment path.
        /// </summary>
        public Task<string> NewOrder(string guid, long amount, PaymentMethod method) => Send(HttpMethod.Post, "api/order/NewOrder", new
        {
            Amount = amount,
            Detail = new
            {
                guid,
                orderSum = amount,
                items = new[] { new { code = "1", name = "Tea", price = amount, count = 1, mxik = "10101001001000000", tax = "12", packageCode = "1500" } },
                employee = new { Id = "1", Name = "Cashier" },
                table = new { },
                cashdesk = new { },
                paymentMethod = method
            }
        });

        public async Task<JObject> Status(string guid, long amount) => JObject.Parse(await Send(HttpMethod.Get, "api/order/OrderStatus?amount=" + amount + "&id=" + guid));
    }
}
