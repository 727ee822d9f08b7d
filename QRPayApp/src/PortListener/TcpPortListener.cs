/*
 * Accepts TCP connections on every local address of a port and treats each connection as one
 * message. It reads the bytes sent, passes the trimmed UTF-8 text to NewStatus subscribers and
 * answers OK before closing. StartListeningQrCodeWin blocks its caller in the accept loop,
 * starting one thread per connection, until closeListener stops the listener or an error ends the
 * loop.
 */
using QRPay.Helpers;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace QRPay_App.PortListener
{
    public class TcpPortListener
    {
        public bool isListenActive;
        TcpListener listener;

        public delegate void QRCodeDelegate(string data);
        public event QRCodeDelegate NewStatus;

        public void StartListeningQrCodeWin(int port)
        {
            try
            {
                Logger.Log($"StartListeningQrCodeWin starting");
                isListenActive = true;
                listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                // closeListener clears the flag, but a waiting AcceptSocket only returns when Stop
                // makes it throw. That throw ends the loop through the catch below.
                while (isListenActive)
                {
                    Socket client = listener.AcceptSocket();
                    // Each client is served on its own thread so a slow sender doesn't hold up
                    // accepting the next one.
                    Thread clientThread = new Thread(() =>
                    {
                        recievedData(client);
                    });
                    clientThread.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.Log("StartListening QrCode app", ex);
                Console.WriteLine(ex.Message);
            }
            Logger.Log("QrCode app Listener stopped");
            isListenActive = false;
        }
        public void closeListener()
        {
            try
            {
                isListenActive = false;
                if (listener != null)
                {
                    listener.Stop();
                }
            }
            catch (Exception ex)
            {
                Logger.Log("TcpPortListener->closeListener: ", ex);
            }
        }
        /// <summary>
        /// NewStatus handlers run on this connection's thread before the reply, so the sender gets
        /// OK only after they return. Empty text raises nothing but is still answered. A handler
        /// exception skips the reply and just closes the socket.
        /// </summary>
        void recievedData(Socket client)
        {
            try
            {
                var res = GetData(client);
                Logger.Log($"Qrcode recieved: " + res);
                if (NewStatus != null && !string.IsNullOrEmpty(res))
                    NewStatus(res);
                byte[] sendBytes = Encoding.UTF8.GetBytes("OK");
                client.Send(sendBytes);
                client.Close();
            }
            catch (Exception ex)
            {
                Logger.Log("Qrcode App ->recievedData(2): ", ex);
                Console.WriteLine(ex.Message);
                try
                {
                    if (client != null)
                        client.Close();
                }
                catch (Exception err)
                {
                    Logger.Log("Qrcode App ->recievedData-> client_close: ", ex);
                    Logger.Log(err, false);
                }
            }
        }

        /// <summary>
        /// Returns the trimmed text, or an empty string when the peer sent nothing or reading
        /// failed. withLog also prints the text framed on the console.
        /// </summary>
        string GetData(Socket client, bool withLog = false)
        {
            try
            {
                // The buffer caps one message at 10,000,000 bytes. The loop below waits up to
                // 200000 microseconds (0.2 s) for each further segment and stops once the buffer
                // is full.
                byte[] bytes = new byte[10000000];
                int size = client.Receive(bytes);
                // A message sent in several segments: the rest follows at once.
                while (size > 0 && size < bytes.Length && client.Poll(200000, SelectMode.SelectRead) && client.Available > 0)
                    size += client.Receive(bytes, size, bytes.Length - size, SocketFlags.None);
                string request = "";
                if (size > 0)
                {
                    StringBuilder strBuilder = new StringBuilder();
                    request = Encoding.UTF8.GetString(bytes, 0, size);
                    if (withLog)
                    {
                        strBuilder.AppendLine("////////////// TCP begin ///////////////");
                        strBuilder.AppendLine();
                        strBuilder.AppendLine(request);
                        strBuilder.AppendLine();
                        strBuilder.AppendLine("////////////// TCP end ///////////////");
                        Console.WriteLine(strBuilder.ToString());
                    }
                }
                return request.Trim();
            }
            catch (Exception e)
            {
                Logger.Log("TcpPortListener->GetData: ", e);
                Console.WriteLine(e.Message);
            }
            return "";
        }
    }
}
