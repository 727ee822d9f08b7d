// Stand-in for the r_keeper till's payment messages: sends one AuthPay, VoidPay, ConfPay or DoShift
// XML over TCP to BraviniaLibrary's payment port and prints the answer, as the till does.
//   dotnet Stubs.dll till 127.0.0.1:5301 AuthPay {order-guid} 1500
using System.Net.Sockets;
using System.Text;

namespace Stubs
{
    public static class TillStub
    {
        public static string Send(string address, string action, string orderGuid, string amount)
        {
            var message = action == "DoShift"
                ? "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<DoShift version=\"1\"><ActionID>1</ActionID></DoShift>"
                : $"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<{action} version=\"1\">\n<ActionID>{Environment.TickCount % 10000}</ActionID>\n<Station id=\"1\"/>\n<Cashier name=\"Till 1\"/>\n" +
                  $"<Order guid=\"{orderGuid}\"/>\n<MyPay myAmount=\"{amount}\"/>\n</{action}>";
            var parts = address.Split(':');
            using var client = new TcpClient(parts[0], int.Parse(parts[1]));
            var stream = client.GetStream();
            var bytes = Encoding.UTF8.GetBytes(message);
            stream.Write(bytes, 0, bytes.Length);
            using var reader = new StreamReader(stream, Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }
}
