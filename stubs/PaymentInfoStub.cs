// Stand-in for the payment-info server (api/payment/Payments): accepts a batch only when the
// SHA-256 Info of every payment is right, and keeps what it accepted (GET /stub/payments).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Stubs
{
    public static class PaymentInfoStub
    {
        public const string Password = "PAYMENT_INFO_SECRET_PLACEHOLDER";
        static readonly ConcurrentQueue<JsonNode> accepted = new();

        static string sha256(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        public static void Map(RouteGroupBuilder routes)
        {
            routes.MapPost("/api/payment/Payments", (JsonArray payments) =>
            {
                var wrong = payments.Where(p => (string)p["Info"] != sha256($"{p["Amount"]}{Password}{p["CashId"]}{p["InvoiceId"]}")).ToList();
                if (wrong.Count > 0)
                    return Results.BadRequest("Wrong Info for " + string.Join(", ", wrong.Select(p => (string)p["InvoiceId"])));
                foreach (var payment in payments)
                    accepted.Enqueue(payment.DeepClone());
                return Results.Ok();
            });
            routes.MapGet("/stub/payments", () => Results.Json(new JsonArray(accepted.Select(p => p.DeepClone()).ToArray())));
        }
    }
}
