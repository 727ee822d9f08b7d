// Stand-ins for the outside servers that the project talks to, for runs and tests on this machine.
// Each keeps its state in memory and computes its answers from what it was sent; each has /stub/...
// calls for the run to play the customer. Start the ones needed, each on its own 127.0.0.1 port:
//   dotnet stubs/bin/Debug/net10.0/Stubs.dll multicard=5101 fiscal=5102 dc=5103 terminal=5104 paymentinfo=5105 update=5106 payme=5107 rkeeper=5108
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Stubs;

if (args.FirstOrDefault() == "till")
{
    Console.WriteLine(TillStub.Send(args[1], args[2], args.ElementAtOrDefault(3), args.ElementAtOrDefault(4)));
    return;
}

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
var stands = args.Where(a => a.Contains('=')).Select(a => a.Split('=')).ToDictionary(a => a[0], a => int.Parse(a[1]));
builder.WebHost.ConfigureKestrel(kestrel =>
{
    foreach (var stand in stands)
        kestrel.Listen(IPAddress.Loopback, stand.Value, listen =>
        {
            // The r_keeper interface is HTTPS, with the certificate that stubs/make-cert.sh made and the machine trusts.
            if (stand.Key == "rkeeper")
                listen.UseHttps(X509CertificateLoader.LoadPkcs12FromFile(Environment.GetEnvironmentVariable("QRPAY_STUB_CERT") ?? "/etc/qrpay-stub/stub.pfx", ""));
        });
});
var app = builder.Build();
foreach (var stand in stands)
{
    var routes = app.MapGroup("").RequireHost("*:" + stand.Value);
    switch (stand.Key)
    {
        case "multicard": MulticardStub.Map(routes, stand.Value); break;
        case "terminal": TerminalStub.Map(routes); break;
        case "dc": DushanbeCityStub.Map(routes); break;
        case "fiscal": FiscalDriveStub.Map(routes, stand.Value); break;
        case "paymentinfo": PaymentInfoStub.Map(routes); break;
        case "rkeeper": RKeeperStub.Map(routes); break;
        case "update": UpdateStub.Map(routes); break;
        case "payme": PaymeStub.Map(routes); break;
        default: throw new ArgumentException("unknown stand-in " + stand.Key);
    }
}
app.Start();
Console.WriteLine("stand-ins listening: " + string.Join(", ", stands.Select(s => s.Key + "=" + s.Value)));
app.WaitForShutdown();
