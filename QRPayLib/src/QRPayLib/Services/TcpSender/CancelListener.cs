/*
 * Accepts cancel requests over TCP and raises InvoiceCanceled with the invoice id each one
 * carries. Start runs the accept loop on a background thread and gives each connection its own
 * thread. handleClient reads one JSON message, fires the event, replies "OK" and closes the
 * socket. Stop clears the loop flag and stops the listener, which ends a blocked accept with an
 * exception that the loop's handler logs.
 */
using Newtonsoft.Json;
using QRPay.Helpers;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace QRPayLib.Services.TcpSender
{
    public class CancelListener
    {
        private readonly int port;
        private TcpListener listener;
        private bool isListenActive;

        /// <summary>
        /// Raised on the connection's handler thread, so subscribers run on that thread rather than
        /// the thread that called Start.
        /// </summary>
        public event Action<string> InvoiceCanceled;

        public CancelListener(int port)
        {
            this.port = port;
        }

        public void Start()
        {
            isListenActive = true;
            new Thread(delegate()
            {
                try
                {
                    // Only programs on this machine (the display it starts) may cancel.
                    listener = new TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                    Logger.Log("CancelListener started on port " + port);
                    while (isListenActive)
                    {
                        Socket client = listener.AcceptSocket();
                        new Thread(delegate()
                        {
                            handleClient(client);
                        }).Start();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("CancelListener start error", ex);
                }
            })
            {
                IsBackground = true
            }.Start();
        }

        private void handleClient(Socket client)
        {
            try
            {
                byte[] buffer = new byte[4096];
                // A single Receive fills a 4096-byte buffer, so a request is expected to arrive in
                // one chunk no larger than that; bytes beyond it are not read.
                int read = client.Receive(buffer);
                string json = Encoding.UTF8.GetString(buffer, 0, read).Trim();
                Logger.Log("CancelListener received: " + json);
              
                CancelRequestModel request = JsonConvert.DeserializeObject<CancelRequestModel>(json);
                // A body that is not valid JSON throws before the reply is sent. JSON without an
                // invoiceId raises no event but still gets "OK".
                if (!string.IsNullOrEmpty(request?.invoiceId))
                {
                    InvoiceCanceled?.Invoke(request.invoiceId);
                }
                
                byte[] response = Encoding.UTF8.GetBytes("OK");
                client.Send(response);
            }
            catch (Exception ex)
            {
                Logger.Log("CancelListener handleClient error", ex);
            }
            finally
            {
                try { client.Close(); } catch { }
            }
        }

        public void Stop()
        {
            isListenActive = false;
            try
            {
                listener?.Stop();
            }
            catch (Exception ex)
            {
                Logger.Log("CancelListener error -> " + ex.Message);
            }
        }
    }
    public class CancelRequestModel
    {
        public string invoiceId { get; set; }
    }
}
