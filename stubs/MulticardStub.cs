// Stand-in for the Multicard API: auth, order create/get/activate/fiscal/cancel/pay and the
// qronline (UzQr) invoices. Invoices live in memory; /stub/pay and /stub/cancel play the customer.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace Stubs
{
    public static class MulticardStub
    {
        public const string ApplicationId = "app", Secret = "secret";

        class Invoice
        {
            public string uuid, guid, kind, phone = "", qr_payment_id = "", fiscal;
            public long amount;
            public int paid, canceled, qr_payment_provider;
            public string checkout_url;
            public JsonNode items;
            public long seq;

            public JsonObject Order() => new() { ["uuid"] = uuid, ["checkout_url"] = checkout_url, ["paid"] = paid, ["canceled"] = canceled, ["phone"] = phone,
                ["qr_payment_id"] = qr_payment_id, ["qr_payment_provider"] = qr_payment_provider, ["amount"] = amount, ["fiscal_url"] = fiscal };
            public JsonObject QrOnline() => new() { ["uuid"] = uuid, ["checkout_url"] = checkout_url, ["phone"] = phone,
                ["status"] = paid == 1 ? "success" : canceled == 1 ? "canceled" : "progress", ["fiscal_url"] = fiscal };
        }

        static readonly ConcurrentDictionary<string, Invoice> invoices = new();
        static readonly ConcurrentDictionary<string, bool> tokens = new();
        static long made;
        static bool refuseTokens;

        static IResult ok(JsonNode data) => Results.Json(new JsonObject { ["success"] = true, ["data"] = data });
        static IResult error(int status, string code, string details) =>
            Results.Json(new JsonObject { ["success"] = false, ["error"] = new JsonObject { ["code"] = code, ["details"] = details } }, statusCode: status);

        static bool authorized(HttpContext http)
        {
            var auth = http.Request.Headers.Authorization.ToString();
            // A token stays valid here until /stub/expire-tokens clears the set or
            // /stub/refuse-tokens turns refusal on. The expiry that /auth reports a day ahead is
            // never checked, whereas the real service stops taking a token once it has expired.
            return !refuseTokens && auth.StartsWith("Bearer ") && tokens.ContainsKey(auth.Substring(7));
        }

        static IResult withInvoice(HttpContext http, string uuid, string kind, Func<Invoice, IResult> action)
        {
            if (!authorized(http))
                return Results.Unauthorized();
            if (!invoices.TryGetValue(uuid ?? "", out var invoice) || invoice.kind != kind)
                return error(404, "ERROR_NOT_FOUND", "Invoice " + uuid + " not found");
            lock (invoice)
                return action(invoice);
        }

        static IResult create(HttpContext http, int port, string kind, long amount, string guid, JsonNode items, Func<Invoice, JsonObject> view)
        {
            if (!authorized(http))
                return Results.Unauthorized();
            var uuid = Guid.NewGuid().ToString();
            var invoice = new Invoice { uuid = uuid, kind = kind, amount = amount, guid = guid, items = items?.DeepClone(), seq = Interlocked.Increment(ref made), checkout_url = $"http://127.0.0.1:{port}/checkout/{uuid}" };
            invoices[uuid] = invoice;
            return ok(view(invoice));
        }

        public static void Map(RouteGroupBuilder routes, int port)
        {
            routes.MapPost("/auth", (JsonObject body) =>
            {
                if ((string)body["application_id"] != ApplicationId || (string)body["secret"] != Secret)
                    return Results.Unauthorized();
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = true;
                return Results.Json(new JsonObject { ["token"] = token, ["role"] = "store", ["expiry"] = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss") });
            });

            routes.MapPost("/tips/store/{store}/order/create", (HttpContext http, JsonObject body) =>
                create(http, port, "order", (long)body["orderSum"], (string)body["guid"], body["items"], i => i.Order()));
            routes.MapGet("/tips/store/{store}/order/get/{uuid}", (HttpContext http, string uuid) => withInvoice(http, uuid, "order", i => ok(i.Order())));
            routes.MapPost("/tips/store/{store}/order/{uuid}/activate", (HttpContext http, string uuid) =>
                withInvoice(http, uuid, "order", i => { i.canceled = 0; return ok(new JsonObject { ["message"] = "activated " + uuid }); }));
            routes.MapPut("/tips/store/{store}/order/fiscal/{uuid}", (HttpContext http, string uuid, JsonObject body) =>
                withInvoice(http, uuid, "order", i => { i.fiscal = (string)body["url"]; return ok(true); }));
            routes.MapPost("/tips/store/{store}/order/cancel/{uuid}", (HttpContext http, string uuid) =>
                withInvoice(http, uuid, "order", i =>
                {
                    if (i.paid == 1)
                        return error(400, "ERROR_PAID", "Invoice " + uuid + " is paid");
                    i.canceled = 1;
                    return ok(new JsonObject { ["message"] = "canceled " + uuid });
                }));
            routes.MapPost("/tips/store/{store}/order/pay/{uuid}", (HttpContext http, string uuid, JsonObject body) =>
                withInvoice(http, uuid, "order", i =>
                {
                    var otp = (string)body["otp"] ?? "";
                    // Any non-empty, all-digit OTP is accepted here, whereas a real payment only
                    // goes through with the code that was sent to the cardholder.
                    if (otp.Length == 0 || !otp.All(char.IsDigit))
                        return error(400, "ERROR_OTP", "Wrong OTP");
                    if (i.canceled == 1)
                        return error(400, "ERROR_CANCELED", "Invoice " + uuid + " is canceled");
                    i.paid = 1;
                    return ok(i.Order());
                }));

            routes.MapPost("/tips/store/{store}/order/qronline", (HttpContext http, JsonObject body) =>
                create(http, port, "qronline", (long)(decimal)body["amount"], (string)body["guid"], body["ofd"], i => i.QrOnline()));
            routes.MapGet("/tips/store/{store}/order/qronline/{uuid}", (HttpContext http, string uuid) => withInvoice(http, uuid, "qronline", i => ok(i.QrOnline())));
            routes.MapMethods("/tips/store/{store}/order/qronline/{uuid}/fiscal", new[] { "PATCH" }, (HttpContext http, string uuid, JsonObject body) =>
                withInvoice(http, uuid, "qronline", i =>
                {
                    if (i.fiscal != null)
                        return error(400, "ERROR_FISCAL", "Фискальный чек уже имеется");
                    i.fiscal = (string)body["url"];
                    return ok(true);
                }));
            routes.MapPost("/tips/store/{store}/order/qronline/{uuid}/cancel", (HttpContext http, string uuid) =>
                withInvoice(http, uuid, "qronline", i => { i.canceled = 1; return ok(i.QrOnline()); }));

            // The run plays the customer and the till's provider here.
            routes.MapPost("/stub/pay/{uuid}", (string uuid, string phone) =>
            {
                if (!invoices.TryGetValue(uuid, out var i)) return Results.NotFound();
                lock (i) { i.paid = 1; i.phone = phone ?? "+998 90 123-45-67"; i.qr_payment_id = "P" + Math.Abs(uuid.GetHashCode()); i.qr_payment_provider = 3; }
                return Results.Ok();
            });
            routes.MapPost("/stub/cancel/{uuid}", (string uuid) =>
            {
                if (!invoices.TryGetValue(uuid, out var i)) return Results.NotFound();
                lock (i) i.canceled = 1;
                return Results.Ok();
            });
            routes.MapPost("/stub/expire-tokens", () => { tokens.Clear(); return Results.Ok(); });
            routes.MapPost("/stub/refuse-tokens", (bool value) => { refuseTokens = value; return Results.Ok(); });
            routes.MapGet("/stub/invoices", () => Results.Json(new JsonArray(invoices.Values.OrderBy(i => i.seq).Select(i =>
            {
                var o = i.Order(); o["kind"] = i.kind; o["guid"] = i.guid; o["items"] = i.items?.DeepClone(); return (JsonNode)o;
            }).ToArray())));
        }
    }
}
