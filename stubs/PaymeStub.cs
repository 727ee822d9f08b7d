// Stand-in for the Payme receipts API: JSON-RPC on POST /api (receipts.create, receipts.check,
// receipts.cancel), X-Auth "merchant:key" checked, receipts in memory. POST /stub/pay/{id} pays one.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace Stubs
{
    public static class PaymeStub
    {
        public const string Merchant = "merchant", Key = "payme-key";
        const int created = 0, paid = 4, cancelled = 50;

        class Receipt
        {
            public string id;
            public long amount, create_time, pay_time, cancel_time;
            public int state;
            public string order;

            public JsonObject View() => new() { ["_id"] = id, ["create_time"] = create_time, ["pay_time"] = pay_time, ["cancel_time"] = cancel_time,
                ["state"] = state, ["type"] = 1, ["external"] = false, ["operation"] = -1, ["description"] = "Order " + order, ["amount"] = amount };
        }

        static readonly ConcurrentDictionary<string, Receipt> receipts = new();
        static long now => DateTimeOffset.Now.ToUnixTimeMilliseconds();

        static JsonObject error(int code, string message) => new() { ["code"] = code, ["message"] = message, ["origin"] = "receipts" };

        static JsonNode call(string method, JsonObject param, out JsonObject fault)
        {
            fault = null;
            var id = (string)param?["id"];
            Receipt receipt = null;
            if (method != "receipts.create" && (id == null || !receipts.TryGetValue(id, out receipt)))
            {
                fault = error(-31602, "Receipt " + id + " not found");
                return null;
            }
            switch (method)
            {
                case "receipts.create":
                    var amount = (long?)param?["amount"] ?? 0;
                    if (amount <= 0) { fault = error(-31630, "Wrong amount"); return null; }
                    receipt = new Receipt { id = Guid.NewGuid().ToString("N").Substring(0, 24), amount = amount, create_time = now, state = created, order = (string)param["account"]?["OrderId"] };
                    receipts[receipt.id] = receipt;
                    return new JsonObject { ["receipt"] = receipt.View() };
                case "receipts.check":
                    return new JsonObject { ["state"] = receipt.state };
                case "receipts.cancel":
                    lock (receipt)
                    {
                        if (receipt.state == cancelled) { fault = error(-31800, "Receipt " + id + " can not be cancelled in state " + receipt.state); return null; }
                        receipt.state = cancelled;
                        receipt.cancel_time = now;
                    }
                    return new JsonObject { ["receipt"] = receipt.View() };
                default:
                    // Only create, check and cancel are answered here. Other methods of the Payme
                    // receipts API, such as receipts.pay and receipts.get, get this error when
                    // their id names a stored receipt, and otherwise get the not-found error
                    // above.
                    fault = error(-32601, "Method not found: " + method);
                    return null;
            }
        }

        public static void Map(RouteGroupBuilder routes)
        {
            routes.MapPost("/api", (HttpContext http, JsonObject request) =>
            {
                JsonObject fault = null;
                var result = http.Request.Headers["X-Auth"].ToString() == Merchant + ":" + Key
                    ? call((string)request["method"], request["params"] as JsonObject, out fault)
                    : null;
                if (result == null && fault == null)
                    fault = error(-32504, "Insufficient privilege to perform this method");
                // The reply always carries both result and error, with one of them null, whereas
                // JSON-RPC 2.0 sends only the member that applies.
                return Results.Json(new JsonObject { ["jsonrpc"] = "2.0", ["id"] = request["id"]?.DeepClone(), ["result"] = result, ["error"] = fault });
            });
            routes.MapPost("/stub/pay/{id}", (string id) =>
            {
                if (!receipts.TryGetValue(id, out var receipt)) return Results.NotFound();
                lock (receipt) { receipt.state = paid; receipt.pay_time = now; }
                return Results.Ok();
            });
        }
    }
}
