/*
 * Runs a customer-facing payment screen that shows either a QR code with amount, commission and
 * total, or a picture for success, failure or waiting. Load sizes and places the form, then passes
 * an initial model through OrderInfo. Later callers push more models through OrderInfo, which
 * drops any model whose commandDate is older than the last one accepted. A five-second
 * System.Timers.Timer hides old error text, re-checks which monitor to fill, and closes the owning
 * MainApp once the screen has been idle too long in a status at or above Succeeded. Most UI work
 * is wrapped in InvokeIfRequired and in try/catch blocks that log and carry on.
 */
using QRCoder;
using QRPay_App.Models;
using QRPay_App.Properties;
using QRPay_Base.Enums;
using QRPay_Base.Models;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using Helpers = QRPay.Helpers;

namespace QRPay_App.Forms
{
    public partial class SecondScreenForm : Form
    {
        /// <summary>
        /// Static, so every instance shares it: a model accepted by one form also raises the bar
        /// for later forms. It starts at MinValue, so the first model gets through whatever its
        /// date.
        /// </summary>
        private static DateTime lastCommandDate = DateTime.MinValue;
        /// <summary>
        /// Time of the last activity; the idle close fires once this time plus activeSecund has
        /// passed. showQr sets it ten seconds ahead, which gives a QR view that much extra time.
        /// </summary>
        private DateTime lastActiveDate;
        /// <summary>
        /// Time the error label was last filled. Its default of MinValue means the first timer tick
        /// always hides the label.
        /// </summary>
        private DateTime showErrorDate;
        /// <summary>
        /// Idle timeout in seconds. It is 5 until startTimer replaces it with
        /// AppConfig.ActiveTimeSecund.
        /// </summary>
        private double activeSecund = 5;
        private System.Timers.Timer timer;
        private PaymentStatus currentStatus;
        /// <summary>
        /// Left edge of the working area that changePosition last applied. The -1 makes the first
        /// call reposition the form, unless the chosen screen's left edge is itself -1.
        /// </summary>
        private int leftScreen = -1;
        private QrAppModel initialInfo;
        private MainApp mainApp;

        /// <summary>
        /// Set to true only at the end of a Load that did not throw; otherwise it stays false.
        /// </summary>
        public bool isLoaded;

        /// <summary>
        /// Either argument may be null. A null info is replaced in Load by a zero-amount Succeeded
        /// model, and a null mainApp means the idle timer has nothing to close.
        /// </summary>
        public SecondScreenForm(QrAppModel info = null, MainApp mainApp = null)
        {
            try
            {
                this.mainApp = mainApp;
                initialInfo = info;
                InitializeComponent();
            }
            catch(Exception _ex)
            {
                Helpers.Logger.Log("SecondScreen init", _ex);
            }
        }

        private void SecondScreenForm_Load(object sender, EventArgs e)
        {
            this.InvokeIfRequired(c =>
            {
                try
                {
                    Helpers.Logger.Log("Window_Loaded starting");

                    // Applying saved settings
                    imgLogo.BackColor = ColorTranslator.FromHtml(AppConfig.Instance.AppColor);

                    // AppLogo is resolved against the application's base directory; if the file is
                    // missing, the designer's logo image stays.
                    string logoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppConfig.Instance.AppLogo);
                    if (File.Exists(logoPath))
                    {
                        imgLogo.Image = new Bitmap(logoPath);
                    }

                    lblError.Visible = false;

                    // Sizes and places the window first, then shows the success picture, so the
                    // form has an image before any QR model arrives.
                    setFormSettings();
                    showViewByType(PaymentStatus.Succeeded);
                    currentStatus = PaymentStatus.Succeeded;

                    startTimer();

                    ShowInTaskbar = AppConfig.Instance.ShowTaskbar;

                    // If no initial info provided, create default
                    if (initialInfo == null)
                    {
                        // This default has a commandDate of MinValue. Because lastCommandDate is
                        // static, it passes OrderInfo's check only if no instance has yet accepted
                        // a later date.
                        initialInfo = new QrAppModel
                        {
                            amount = 0,
                            commissionAmount = 0,
                            commandDate = DateTime.MinValue,
                            jsonData = "",
                            note = "",
                            status = PaymentStatus.Succeeded,
                            url = ""
                        };
                    }

                    // Apply initial state to the UI
                    OrderInfo(initialInfo);

                    isLoaded = true;
                }
                catch (Exception _ex)
                {
                    Helpers.Logger.Log("Window_Loaded", _ex, true);
                }
            });
        }

        /// <summary>
        /// Applies a model from outside. Equal commandDate values are accepted, so sending the same
        /// command again renders it again. Only Qr and statuses above WaitingError change the view;
        /// any other status still updates currentStatus and lastActiveDate, which the idle close
        /// reads.
        /// </summary>
        public void OrderInfo(QrAppModel model)
        {
            this.InvokeIfRequired(c =>
            {
                try
                {
                    if (lastCommandDate > model.commandDate)
                    {
                        Helpers.Logger.Log($"OrderInfo LastCommand Date({lastCommandDate.ToShortTimeString()}) bigger this commandDate({model.commandDate})");
                        return;
                    }

                    lastCommandDate = model.commandDate;

                    currentStatus = model.status;
                    lastActiveDate = DateTime.Now;
                    if (model.status == PaymentStatus.Qr)
                    {
                        showQr(model.url);
                        if (model.commissionAmount > 0)
                        {
                            pnlAmount.Visible = true;
                            // Amounts arrive in hundredths and are divided by 100 for display. For
                            // example, amount 150000 and commission 1500 show as 1,500, 15 and
                            // 1,515, with the group separator taken from the current culture.
                            lblAmount.Text = (model.amount / 100).ToString("#,##0.##");
                            lblCommission.Text = (model.commissionAmount / 100).ToString("#,##0.##");
                            lblTotal.Text = ((model.amount + model.commissionAmount) / 100).ToString("#,##0.##");
                        }
                        else
                        {
                            // With no commission the whole amount panel is hidden, even when
                            // amount is not zero.
                            pnlAmount.Visible = false;
                        }
                    }
                    else if (model.status > PaymentStatus.WaitingError)
                    {
                        showViewByType(model.status);
                        pnlAmount.Visible = false;
                    }
                }
                catch (Exception _ex)
                {
                    Helpers.Logger.Log($"SecondScreen -> OrderInfo", _ex);
                }
            });
            // Written after every call, including calls whose model was dropped by the date check.
            Helpers.Logger.Log($"OrderInfo showed");
        }

        private void showQr(string url)
        {
            this.InvokeIfRequired(c =>
            {
                try
                {
                    // Moves lastActiveDate ten seconds past the "now" that OrderInfo just stored,
                    // so the idle close comes later for a QR.
                    lastActiveDate = DateTime.Now.AddSeconds(10);
                    showViewToTop();

                    Helpers.Logger.Log($"showBarcode: {url}");

                    // The url may already hold a rendered image. A QR code is generated from the
                    // text only when it does not decode as one.
                    if (!TryGetBitmapFromBase64(url, out Bitmap qrCodeImage))
                    {
                        using QRCodeGenerator qrGenerator = new QRCodeGenerator();
                        using QRCodeData qrCodeData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.Q);
                        using QRCoder.QRCode qrCode = new QRCoder.QRCode(qrCodeData);

                        string barcodeColorAsHex = AppConfig.Instance.BarcodeColor;
                        if(string.IsNullOrEmpty(barcodeColorAsHex)) barcodeColorAsHex = AppConfig.Instance.AppColor;

                        string barcodeBackColorAsHex = AppConfig.Instance.BarcodeBackColor;
                        if (string.IsNullOrEmpty(barcodeBackColorAsHex)) barcodeBackColorAsHex = AppConfig.Instance.AppColor;

                        Color appColor = ColorTranslator.FromHtml(barcodeColorAsHex);
                        Color appBackColor = ColorTranslator.FromHtml(barcodeBackColorAsHex);

                        // Draws 50 pixels per module with the quiet zone included. imgInfo's Zoom
                        // mode then scales the result to the box size set in setFormSettings.
                        qrCodeImage = qrCode.GetGraphic(50, appColor, appBackColor, true);                        
                    }

                    // The new image goes in before the old one is disposed, so the picture box
                    // never holds a disposed bitmap.
                    var previous = imgInfo.Image;
                    imgInfo.Image = qrCodeImage;
                    previous?.Dispose();
                    currentStatus = PaymentStatus.Qr;
                    showViewByType(PaymentStatus.Qr);

                }
                catch (Exception _ex)
                {
                    showMessage(_ex, "showQr");
                }
            });
        }

        /// <summary>
        /// Returns true with a bitmap only when input is a base64-encoded image, given as a data
        /// URI or as bare base64. Blank input and http(s) URLs return false without decoding. Any
        /// base64 or image-format failure also returns false, so ordinary text falls through to QR
        /// generation.
        /// </summary>
        private bool TryGetBitmapFromBase64(string input, out Bitmap bitmap)
        {
            bitmap = null;
            if (string.IsNullOrWhiteSpace(input)) return false;

            try
            {
                string base64 = input;
                if (input.Contains(";base64,"))
                {
                    // Adding 8, the length of ";base64,", means only the part after the marker is
                    // decoded; for "data:image/png;base64,<data>" that is "<data>".
                    base64 = input.Substring(input.IndexOf(";base64,", StringComparison.InvariantCulture) + 8);
                }
                else if (input.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                         input.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                byte[] bytes = Convert.FromBase64String(base64);
                using (var ms = new MemoryStream(bytes))
                using (var img = Image.FromStream(ms))
                {
                    // Image.FromStream needs its stream to stay open for as long as the image
                    // lives. Copying into a new Bitmap lets both the stream and the source image
                    // be disposed here.
                    bitmap = new Bitmap(img);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void SecondScreenForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Helpers.Logger.Log($"SecondScreen Window_Closing");
            // Stops further ticks once the form closes. The null check covers a startTimer that
            // failed before it assigned the timer.
            timer?.Dispose();
        }

        private void startTimer()
        {
            try
            {
                lastActiveDate = DateTime.Now;
                activeSecund = AppConfig.Instance.ActiveTimeSecund;
                // Elapsed fires every 5 s on a thread-pool thread, so Timer_Elapsed wraps control
                // access in InvokeIfRequired. The 5 s interval also means the error hiding and the
                // idle close can run up to 5 s late.
                this.timer = new System.Timers.Timer(5000);
                this.timer.Elapsed += new ElapsedEventHandler(this.Timer_Elapsed);
                this.timer.Enabled = true;                
            }
            catch (Exception _ex)
            {
                Helpers.Logger.Log($"SecondScreen startTimer error", _ex);
            }
        }
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                DateTime now = DateTime.Now;

                this.InvokeIfRequired(c =>
                {
                    try
                    {
                        Helpers.Logger.Log($"Current Area: t:{Top} l:{Left} w:{Width} h:{Height}");
                    }
                    catch (Exception _ex)
                    {
                        showMessage(_ex, "Timer_Elapsed");
                    }
                });

                // Hides error text once it is more than 10 s old; with 5 s ticks it stays visible
                // for between 10 and 15 s.
                if (showErrorDate.AddSeconds(10) < now)
                {
                    this.InvokeIfRequired(c =>
                    {
                        try
                        {
                            lblError.Text = "";
                            lblError.Visible = false;
                        }
                        catch (Exception _ex)
                        {
                            showMessage(_ex, "Timer_Elapsed");
                        }
                    });
                }

                // Runs on the timer thread. It moves the form only when the chosen screen's left
                // edge has changed, for example after a second monitor is connected or removed.
                changePosition();

                // Idle close. For example, with activeSecund 30 and the last activity at time t,
                // the first tick after t+30 closes MainApp. The status test depends on enum order.
                if (lastActiveDate.AddSeconds(activeSecund) < now && currentStatus >= PaymentStatus.Succeeded)
                {
                    this.InvokeIfRequired(c =>
                    {
                        try
                        {
                            if (timer != null)
                            {
                                try
                                {
                                    // Removing with a new delegate works because delegates are
                                    // equal when their target and method match.
                                    timer.Elapsed -= new ElapsedEventHandler(Timer_Elapsed);
                                    timer?.Dispose();
                                }
                                catch
                                {
                                }
                            }
                            // Closes the owning MainApp, not only this form.
                            mainApp?.Close();
                        }
                        catch (Exception _e)
                        {
                            showMessage(_e, "WindowState timer dispose");
                        }

                    });
                }
            }
            catch (Exception _ex)
            {
                showMessage(_ex, "Timer_Elapsed");
            }
        }

        private void showMessage(Exception error, string additional)
        {
            try
            {
                var errorMessage = getErrorLog(error);
                // Read by Timer_Elapsed to decide when to hide the label again.
                showErrorDate = DateTime.Now;

                this.InvokeIfRequired(c => 
                {
                    try
                    {
                        lblError.Text = additional + " => "+ errorMessage;
                        lblError.Visible = true;
                    }
                    catch (Exception _ex)
                    {
                        showMessage(_ex, "InvokeIfRequired");
                    }
                });
                Helpers.Logger.Log(additional + " -> " + errorMessage, error);
            }
            catch(Exception _ex)
            {
                Helpers.Logger.Log(additional, _ex, true);
            }
        }

        private string getErrorLog(Exception error)
        {
            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                // This walks the inner-exception chain, writing one message per line, the
                // innermost last.
                while (error.InnerException != null)
                {
                    stringBuilder.AppendLine(error.Message);
                    error = error.InnerException;
                }
                stringBuilder.AppendLine(error.Message);
                return stringBuilder.ToString();
            }
            catch (Exception e)
            {
                // If error itself is null, the first property read throws, and this returns that
                // exception's message instead.
                return e.Message;
            }
        }

        /// <summary>
        /// Fits the QR image into the chosen screen's working area. A null screen, which means
        /// second-display mode is off, leaves the designer sizes in place.
        /// </summary>
        private void setFormSettings()
        {
            try
            {
                var screen = showViewToTop();
                if (screen == null) return;
                // Applying saved settings                
                var area = screen.WorkingArea;
                var width = area.Width;
                var height = area.Height;
                int barcodeSize = AppConfig.Instance.BarcodeSize;
                // The room left for the barcode and the scan picture.
                int restLayoutHeight = height - 260;
                if (barcodeSize > width || barcodeSize > restLayoutHeight)
                {
                    // height - restLayoutHeight is always 260, so this picks width whenever width
                    // is over 260 and restLayoutHeight otherwise. The check below can still shrink
                    // the result.
                    barcodeSize = width > (height - restLayoutHeight) ? width : restLayoutHeight;
                }

                imgScan.Width = AppConfig.Instance.ScanSize;
                imgScan.Height = AppConfig.Instance.ScanSize;

                int barcodeImgSize = barcodeSize;
                // For example, with a 1920x1080 area, BarcodeSize 1000 and ScanSize 100, rest is
                // 820. Since 1000 > 820, barcodeSize becomes 1920, and it is then capped here to
                // 820 - 100 = 720.
                if (barcodeSize > restLayoutHeight - AppConfig.Instance.ScanSize)
                {
                    barcodeImgSize = restLayoutHeight - AppConfig.Instance.ScanSize;
                }
                imgInfo.Width = barcodeImgSize;
                imgInfo.Height = barcodeImgSize;
            }
            catch (Exception _ex)
            {
                Helpers.Logger.Log($"ERROR(setFormSettings) -> ", _ex);
            }
        }

        /// <summary>
        /// Returns the screen from changePosition, or null when second-display mode is off, and
        /// sets TopMost in both cases.
        /// </summary>
        private Screen showViewToTop(bool withMaxState = true)
        {
            var screen = changePosition();

            TopMost = true;
            return screen;
        }

        /// <summary>
        /// Picks the second entry of Screen.AllScreens when there is more than one, else the first.
        /// It sizes the form to that screen's working area, which leaves out the taskbar.
        /// </summary>
        private Screen changePosition()
        {
            if (!AppConfig.Instance.ShowSecondDisplay) return null;

            Helpers.Logger.Log("Screeen count:" + Screen.AllScreens.Count().ToString());
            Screen screen;
            if (Screen.AllScreens.Count() > 1)
                screen = Screen.AllScreens[1];
            else
                screen = Screen.AllScreens[0];

            // The same left edge is taken to mean the same monitor, so a size change on that
            // monitor is not applied again.
            if (leftScreen == screen.WorkingArea.Left) return screen;
            leftScreen = screen.WorkingArea.Left;

            this.InvokeIfRequired(c =>
            {
                try
                {
                    var area = screen.WorkingArea;
                    Helpers.Logger.Log($"Screen Area: t:{area.Top} l:{area.Left} w:{area.Width} h:{area.Height} state: {WindowState}");

                    Top = area.Top;
                    Left = area.Left;
                    Width = area.Width;
                    Height = area.Height;

                    TopMost = true;
                }
                catch (Exception _ex)
                {
                    Helpers.Logger.Log("Screen", _ex);
                }
            });

            return screen;
        }

        /// <summary>
        /// imgScan is hidden first and shown again only for Qr. Qr keeps whatever image showQr set,
        /// and statuses that match no branch leave imgInfo's picture unchanged.
        /// </summary>
        private void showViewByType(PaymentStatus type, bool isHideAll = false)
        {
            this.InvokeIfRequired(c =>
            {
                try
                {
                    Helpers.Logger.Log($"showViewByType: {type}");
                    imgScan.Visible = false;
                    if (!isHideAll && type == PaymentStatus.Qr)
                    {
                        imgScan.Visible = true;
                    }
                    else if (!isHideAll && type == PaymentStatus.Succeeded)
                    {
                        imgInfo.Image = Resources.img_success;
                    }
                    else if (!isHideAll && type == PaymentStatus.Failed || type == PaymentStatus.Error)
                    {
                        imgInfo.Image = Resources.cancel_round;
                    }
                    else if (!isHideAll && type == PaymentStatus.Waiting)
                    {
                        imgInfo.Image = Resources.waiting;
                    }
                }
                catch (Exception ex)
                {
                    Helpers.Logger.Log("showViewByType: error", ex);
                }
            });
        }

        /// <summary>
        /// Runs Close through InvokeIfRequired; FormClosing then disposes the timer.
        /// </summary>
        public void CloseMe()
        {
            this.InvokeIfRequired(c =>
            {
                try
                {
                    Close();
                }
                catch (Exception e)
                {
                    Helpers.Logger.Log($"CloseMe Sec",e);
                }
            });
        }
    }
}
