/*
 * Builds a borderless, always-on-top 500×250 popup with a message label and a cancel button,
 * placed by the first screen's working-area size. Info, ShowScreen and CloseMe may be called from
 * any thread because each goes through InvokeIfRequired. Info also swaps the remembered request
 * id, which both decides whether cancel is offered and is what cancel sends. A cancel click closes
 * the form even when sending the cancel failed.
 */
using Newtonsoft.Json;
using QRPay.Helpers;
using QRPay_App.Models;
using QRPay_Base.Enums;
using QRPay_Base.Interfaces;
using System;
using System.Drawing;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace QRPay_App.Forms
{
    /// <summary>
    /// The WinForms twin of InformerScreen: a popup with the order's note. Its cancel asks the
    /// service to cancel the shown invoice, through IMain when loaded as a plugin, otherwise on the
    /// service's cancel port (PortListener + 1).
    /// </summary>
    public class InformerScreenForm : Form
    {
        private readonly IMain main;
        /// <summary>
        /// Starts as the constructor's invoice id; each Info call replaces it, also with null or
        /// empty.
        /// </summary>
        private string requestId;
        private readonly Label lblInfo = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 20) };
        private readonly Button btnCancel = new Button { Text = "Bekor qilish / Отмена", Dock = DockStyle.Bottom, Height = 50, BackColor = Color.Gainsboro };

        public InformerScreenForm(string invoiceId, IMain main)
        {
            this.main = main;
            requestId = invoiceId;
            Text = "InformerScreen";
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(500, 250);
            var rect = Screen.AllScreens[0].WorkingArea;
            Location = new Point((rect.Width - Width) / 2, (rect.Height - Height) / 2);
            BackColor = Color.White;
            btnCancel.Click += btnCancel_Click;
            Controls.Add(lblInfo);
            Controls.Add(btnCancel);
        }

        public void Info(string text, PaymentStatus status, string requestId)
        {
            this.InvokeIfRequired(c =>
            {
                try
                {
                    this.requestId = requestId;
                    // Success gives green and Error gives red, both with white text; any other
                    // status gives white with black text.
                    BackColor = status == PaymentStatus.Success ? Color.Green : status == PaymentStatus.Error ? Color.Red : Color.White;
                    lblInfo.ForeColor = status == PaymentStatus.Success || status == PaymentStatus.Error ? Color.White : Color.Black;
                    // Only these two exact Russian texts get the Uzbek line added above them; any
                    // other text is shown as given.
                    if (text == "Код неверный")
                        text = $"Noto'g'ri kod kiritildi{Environment.NewLine}Код неверный";
                    else if (text == "Счет отменен")
                        text = $"Hisob bekor qilindi{Environment.NewLine}Счет отменен";
                    lblInfo.Text = text;
                    // An empty or null id hides the button, so nothing can be cancelled without an
                    // id.
                    btnCancel.Visible = !string.IsNullOrEmpty(requestId);
                }
                catch (Exception ex)
                {
                    // Failures are logged and not rethrown, so the thread that called Info is not
                    // disturbed.
                    Logger.Log("Informer error Info: ", ex);
                }
            });
        }

        public void ShowScreen()
        {
            // Show, not ShowDialog, so the caller is not blocked while the popup is up.
            this.InvokeIfRequired(c => Show());
        }

        public void CloseScreen()
        {
            CloseMe();
        }

        public void CloseMe()
        {
            // InvokeIfRequired does nothing on a disposed form, so a second close after the first
            // one is a no-op.
            this.InvokeIfRequired(c =>
            {
                try
                {
                    Close();
                }
                catch (Exception ex)
                {
                    Logger.Log("CloseMe Informer", ex);
                }
            });
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Logger.Log("InformerScreen btnCancel_Click " + requestId);
            try
            {
                if (main != null)
                {
                    main.CancelCurrentOrder(requestId);
                }
                else
                {
                    // With PortListener 5000, for example, the cancel goes to port 5001 on
                    // IpListener.
                    using (var client = new TcpClient(AppConfig.Instance.IpListener, AppConfig.Instance.PortListener + 1))
                    {
                        // The body is the bare UTF-8 JSON {"invoiceId":"..."}, with no length
                        // prefix or terminator.
                        var request = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { invoiceId = requestId }));
                        client.GetStream().Write(request, 0, request.Length);
                        // Waits until the service answers or closes the connection; the bytes read
                        // are not examined.
                        client.GetStream().Read(new byte[2], 0, 2);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("InformerScreen cancel", ex);
            }
            // Reached after success or a logged failure, so the popup always closes on cancel.
            CloseMe();
        }
    }
}
