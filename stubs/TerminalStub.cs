// Stand-in for the card terminal's HTTP interface: /?check=true, /?amount=...&qr=..., /?status=...&qr=...
// POST /stub/mode?value=approve|decline|hang|off sets how it answers the next payments.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace Stubs
{
    public static class TerminalStub
    {
        static string mode = "approve";
        static readonly ConcurrentQueue<string> told = new();

        public static void Map(RouteGroupBuilder routes)
        {
            routes.MapGet("/", async (string check, decimal? amount, string status, string qr) =>
            {
                if (mode == "off")
                    return Results.StatusCode(503);
                if (check != null)
                    return Results.Json(new JsonObject { ["status"] = "0", ["DESCRIPTION"] = "Terminal ready" });
                if (status != null)
                {
                    told.Enqueue(status + " " + qr);
                    return Results.Json(new JsonObject { ["status"] = "0", ["DESCRIPTION"] = "Status " + status });
                }
                if (amount == null || amount <= 0)
                    return Results.Json(new JsonObject { ["status"] = "2", ["DESCRIPTION"] = "Wrong amount" });
                if (mode == "hang")
                    await Task.Delay(TimeSpan.FromMinutes(10));
                return mode == "approve"
                    ? Results.Json(new JsonObject { ["status"] = "0", ["DESCRIPTION"] = "Approved " + amount, ["paymentType"] = "card" })
                    : Results.Json(new JsonObject { ["status"] = "1", ["DESCRIPTION"] = "Declined " + amount, ["paymentType"] = "card" });
            });
            routes.MapPost("/stub/mode", (string value) => { mode = value; return Results.Ok(); });
            routes.MapGet("/stub/told", () => Results.Json(told.ToArray()));
        }
    }
}
