// Stand-in for the update server that AppUpdaterChecker reads: GET /version and GET /download serve
// version.txt and update.zip from the folder QRPAY_UPDATE_DIR (default ./update), Basic login checked.
using System.Text;
using System.Text.Json.Nodes;

namespace Stubs
{
    public static class UpdateStub
    {
        public const string Login = "update", Password = "update";
        static int downloads;

        public static void Map(RouteGroupBuilder routes)
        {
            var folder = Environment.GetEnvironmentVariable("QRPAY_UPDATE_DIR") ?? "update";
            bool authorized(HttpContext http) => http.Request.Headers.Authorization.ToString() == "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Login + ":" + Password));
            routes.MapGet("/version", (HttpContext http) => !authorized(http) ? Results.Unauthorized()
                : Results.Text(File.ReadAllText(Path.Combine(folder, "version.txt")).Trim()));
            routes.MapGet("/download", (HttpContext http) =>
            {
                if (!authorized(http)) return Results.Unauthorized();
                Interlocked.Increment(ref downloads);
                return Results.File(File.ReadAllBytes(Path.Combine(folder, "update.zip")), "application/zip");
            });
            routes.MapGet("/stub/downloads", () => Results.Json(new JsonObject { ["downloads"] = downloads }));
        }
    }
}
