// Stand-in for the DushanbeCity check server (tormenex/index.php): checks the MD5 sign of each
// request and answers code 200 for a session that the run has marked paid with POST /stub/pay/{session}.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Stubs
{
    public static class DushanbeCityStub
    {
        public const string Account = "42", Secret = "dc-secret";
        static readonly ConcurrentDictionary<string, string> paid = new();

        static string md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes(text))).ToLowerInvariant();

        public static void Map(RouteGroupBuilder routes)
        {
            routes.MapGet("/tormenex/index.php", (string pan, string session_id, string summa, string inputdate, string reverseid, string sign) =>
            {
                var signed = reverseid == null ? summa + "." + pan + "." + Secret : inputdate + "." + pan + "." + Secret;
                if (pan != Account || sign != md5(signed))
                    return Results.Json(new JsonObject { ["code"] = 403, ["comment"] = "Wrong sign" });
                if (reverseid != null)
                    return Results.Json(new JsonObject { ["code"] = paid.TryRemove(reverseid, out _) ? 200 : 404, ["reverseid"] = reverseid, ["comment"] = "Reverse " + reverseid });
                return paid.TryGetValue(session_id ?? "", out var phone) && phone != null
                    ? Results.Json(new JsonObject { ["code"] = 200, ["phone"] = phone, ["date"] = inputdate, ["comment"] = "Paid " + summa })
                    : Results.Json(new JsonObject { ["code"] = 300, ["comment"] = "Not paid" });
            });
            routes.MapPost("/stub/pay/{session}", (string session, string phone) => { paid[session] = phone ?? "992900000000"; return Results.Ok(); });
        }
    }
}
