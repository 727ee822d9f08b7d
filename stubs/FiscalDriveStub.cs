// Stand-in for the fiscal drive (virtual POS) JSON-RPC endpoint that CaldaFen.FiscalDriveAPI calls.
// It keeps the Z report state and the registered receipts; errors: 36912 already opened, 36909 not
// opened, 36888 a receipt timed before the last one. /stub/close-z and /stub/time play the device.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Stubs
{
    public static class FiscalDriveStub
    {
        const string version = "stub-1.0";
        static readonly object gate = new();
        static bool open;
        static DateTime last = DateTime.MinValue;
        static readonly List<JsonObject> receipts = new();

        static JsonObject error(int code, string message) => new() { ["code"] = code, ["message"] = message };

        static JsonNode call(string method, JsonObject param, int port, out JsonObject fault)
        {
            fault = null;
            var terminal = "VP" + (string)param?["FactoryID"];
            switch (method)
            {
                case "Api.OpenZReport":
                    if (open) { fault = error(36912, "Z report already opened"); return null; }
                    open = true;
                    return new JsonObject { ["AppletVersion"] = version };
                case "Api.CloseZReport":
                    if (!open) { fault = error(36909, "Z report not opened"); return null; }
                    open = false;
                    return new JsonObject { ["AppletVersion"] = version, ["UnsentZReportsCount"] = 0, ["ErrorsCount"] = 0, ["AwaitingToSendZReportsCount"] = 0 };
                case "Api.GetLastRegisteredReceipt":
                    if (receipts.Count == 0) { fault = error(36900, "No receipts registered"); return null; }
                    var lastOne = receipts[^1];
                    return new JsonObject { ["TerminalID"] = (string)lastOne["TerminalID"], ["DateTime"] = (string)lastOne["DateTime"], ["AppletVersion"] = version };
                case "Api.SendSaleReceipt":
                case "Api.SendAdvanceReceipt":
                case "Api.SendCreditReceipt":
                case "Api.SendRefundReceipt":
                    var receipt = param?["Receipt"] as JsonObject;
                    if (!open) { fault = error(36909, "Z report not opened"); return null; }
                    if (!DateTime.TryParse((string)receipt?["Time"], out var time) || time < last) { fault = error(36888, "Receipt time is before the last receipt " + last.ToString("yyyy-MM-dd HH:mm:ss")); return null; }
                    if (method == "Api.SendRefundReceipt" && receipt["RefundInfo"] is JsonObject refund && !receipts.Any(r => (string)r["ReceiptSeq"] == (string)refund["ReceiptSeq"]))
                    { fault = error(36901, "Refunded receipt " + refund["ReceiptSeq"] + " not found"); return null; }
                    last = time;
                    var seq = (receipts.Count + 1).ToString();
                    var sign = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(terminal + seq + receipt.ToJsonString()))).Substring(0, 12);
                    var result = new JsonObject
                    {
                        ["TerminalID"] = terminal, ["DateTime"] = time.ToString("yyyy-MM-dd HH:mm:ss"), ["AppletVersion"] = version,
                        ["ReceiptSeq"] = seq, ["FiscalSign"] = sign, ["QRCodeURL"] = $"http://127.0.0.1:{port}/check?t={terminal}&r={seq}&s={sign}"
                    };
                    var kept = (JsonObject)result.DeepClone();
                    kept["Method"] = method;
                    kept["Receipt"] = receipt.DeepClone();
                    receipts.Add(kept);
                    return method == "Api.SendSaleReceipt" || method == "Api.SendRefundReceipt" ? result
                        : new JsonObject { ["TerminalID"] = terminal, ["DateTime"] = (string)result["DateTime"], ["AppletVersion"] = version };
                default:
                    fault = error(-32601, "Method not found: " + method);
                    return null;
            }
        }

        public static void Map(RouteGroupBuilder routes, int port)
        {
            routes.MapPost("/{**path}", (JsonObject request) =>
            {
                lock (gate)
                {
                    var result = call((string)request["method"], request["params"] as JsonObject, port, out var fault);
                    return Results.Json(new JsonObject { ["jsonrpc"] = "2.0", ["id"] = request["id"]?.DeepClone(), ["result"] = result, ["error"] = fault });
                }
            });
            routes.MapPost("/stub/close-z", () => { lock (gate) open = false; return Results.Ok(); });
            routes.MapPost("/stub/time", (DateTime value) => { lock (gate) last = value; return Results.Ok(); });
            routes.MapGet("/stub/z", () => Results.Json(new JsonObject { ["open"] = open }));
            routes.MapGet("/stub/receipts", () => { lock (gate) return Results.Json(new JsonArray(receipts.Select(r => (JsonNode)r.DeepClone()).ToArray())); });
        }
    }
}
