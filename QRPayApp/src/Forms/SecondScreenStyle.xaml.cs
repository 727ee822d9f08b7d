/*
 * Shows a payment's progress full screen on a second display. The window is either waiting,
 * showing a QR code for a payment request, showing success, or showing cancellation. OrderInfo
 * receives each QrAppModel and ignores any whose commandDate is older than the last one accepted.
 * It then either renders a QR image or switches which status grid is visible. Window_Loaded
 * applies colours, the logo and screen-scaled sizes, shows the waiting view and starts a 5-second
 * timer. Each tick hides old error text, re-checks the display and closes the main app once a
 * final status has idled past the configured time. UI work is routed through InvokeIfRequired,
 * because the timer runs off the UI thread.
 */
using QRCoder;
using QRPay.Helpers;
using QRPay_Base.Enums;
using QRPay_Base.Models;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace QRPay_App.Forms
{
    /// <summary>
    /// Second Screen For Show QrpayInformation
    /// </summary>
    public partial class SecondScreenStyle : Window
    {
        /// <summary>
        /// The model and main app are only stored here; Window_Loaded later passes the model to
        /// OrderInfo. An exception from InitializeComponent is logged, not rethrown.
        /// </summary>
        public SecondScreenStyle(QrAppModel info = null, MainApp mainApp = null)
        {
            try
            {
                this.mainApp = mainApp;
                initialInfo = info;
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Logger.Log("SecondScreen init", ex);
            }
        }

        /// <summary>
        /// LastCommandDate - Global Değer an itibariyle yapılan güncelleme tarihi
        /// </summary>
        private static DateTime lastCommandDate = DateTime.MinValue;

        /// <summary>
        /// Time elapsed at lastActivation
        /// </summary>
        private DateTime lastActiveDate;

        /// <summary>
        /// Message date show time
        /// </summary>
        private DateTime showErrorDate;

        /// <summary>
        /// Inactive time counter
        /// </summary>
        System.Timers.Timer timer;
        /// <summary>
        /// This default of 5 seconds is replaced by AppConfig ActiveTimeSecund when startTimer
        /// runs.
        /// </summary>
        private double activeSecund = 5;
        /// <summary>
        /// son işlem
        /// </summary>
        private PaymentStatus currentStatus;
        /// <summary>
        /// Window konum durumu olarak kullanılacak
        /// </summary>
        private int leftScreen = -1;
        /// <summary>
        /// İlk yüklenen sipariş bilgisi
        /// </summary>
        private QrAppModel initialInfo;
        /// <summary>
        /// Ana program
        /// </summary>
        private MainApp mainApp;
        /// <summary>
        /// Set only after Window_Loaded has finished without an exception, so false means the first
        /// order has not been shown yet.
        /// </summary>
        public bool isLoaded;

        /// <summary>
        /// Main working grid that embeded into viewbox
        /// Set Form Size
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.InvokeIfRequired(c =>
            {
                try
                {
                    Logger.Log("Window_Loaded starting");
                    // The AppColor brush also becomes the cancel circle's background unless
                    // BarcodeColor is set. ConvertFromString throws on an empty or invalid colour,
                    // and the outer catch logs it.
                    SolidColorBrush color = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(Models.AppConfig.Instance.AppColor));
                    gridCaption.Background = color;

                    if (!string.IsNullOrEmpty(Models.AppConfig.Instance.BarcodeColor))
                    {
                        color = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(Models.AppConfig.Instance.BarcodeColor));
                    }
                    borderCancel.Background = color;

                    // The logo path is taken relative to the application folder; if the file is
                    // missing, the logo image stays empty.
                    string LogoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Models.AppConfig.Instance.AppLogo);
                    if (System.IO.File.Exists(LogoPath))
                        imgLogo.Source = new BitmapImage(new Uri(LogoPath));

                    lblError.Visibility = Visibility.Hidden;
                    // setFormSettings runs first so sizes come from the target screen's working
                    // area. The view then starts on the Approved state, which showViewByType maps
                    // to the waiting grid.
                    setFormSettings();
                    showViewByType(PaymentStatus.Approved);
                    currentStatus = PaymentStatus.Approved;
                    // startTimer also resets lastActiveDate, so the idle countdown begins at load
                    // time.
                    startTimer();
                    this.ShowInTaskbar = Models.AppConfig.Instance.ShowTaskbar;
                    if (initialInfo == null)
                    {
                        // A blank order with commandDate MinValue is used when no model was
                        // passed. It passes OrderInfo's date check only while lastCommandDate is
                        // still MinValue.
                        initialInfo = new QrAppModel()
                        {
                            amount = 0,
                            commandDate = DateTime.MinValue,
                            jsonData = "",
                            note = "",
                            status = PaymentStatus.Approved,
                            url = ""
                        };
                    }

                    OrderInfo(initialInfo);
                    isLoaded = true;
                }
                catch (Exception ext)
                {
                    Logger.Log("Window_Loaded", ext, true);
                }
            }
            );
        }

        public void OrderInfo(QrAppModel model)
        {
            try
            {
                // lastCommandDate is static, so every instance of this window shares it. Equal
                // dates are accepted; only older ones are dropped. Example: if the last command
                // was 10:00:05, a model dated 10:00:03 is logged and ignored.
                if (lastCommandDate > model.commandDate)
                {
                    Logger.Log(string.Format("OrderInfo LastCommand Date({0}) bigger this commandDate({1})", lastCommandDate.ToShortTimeString(), model.commandDate));
                    return;
                }
                lastCommandDate = model.commandDate;
                currentStatus = model.status;
                // Any accepted command resets the idle reference that Timer_Elapsed compares
                // against ActiveTimeSecund.
                lastActiveDate = DateTime.Now;
                // Request draws the QR, and statuses above WaitingError switch the visible grid.
                // Other statuses only update currentStatus and lastActiveDate.
                if (model.status == PaymentStatus.Request)
                {
                    showQr(model.url);
                }
                else if (model.status > PaymentStatus.WaitingError)
                {
                    showViewByType(model.status);
                }
            }
            catch (Exception ext)
            {
                Logger.Log("SecondScreen -> OrderInfo", ext);
            }
            // Logged even after a caught exception, but not after the early return for a stale
            // command.
            Logger.Log("OrderInfo showed");
        }

        /// <summary>
        /// Show Barcode
        /// </summary>
        private void showQr(string url)
        {
            this.InvokeIfRequired(c =>
            {
                try
                {
                    // Moves the idle reference 10 seconds into the future, so the close check in
                    // Timer_Elapsed waits that much longer.
                    lastActiveDate = DateTime.Now.AddSeconds(10);
                    showViewToTop();
                    Logger.Log("showBarcode: " + url);
                    Bitmap bitmap;
                    // url may carry ready-made image data in Base64, optionally as a data URI,
                    // which is shown unchanged. Any other text, including an http or https link,
                    // is encoded into a new QR code with error-correction level Q.
                    if (!TryGetBitmapFromBase64(url, out bitmap))
                    {
                        using QRCodeGenerator qrGenerator = new QRCodeGenerator();
                        using QRCodeData qrCodeData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.Q);
                        using QRCode qrCode = new QRCode(qrCodeData);
                        // The foreground and background each fall back to AppColor when their own
                        // setting is empty.
                        string ForeColor = Models.AppConfig.Instance.BarcodeColor;
                        if (string.IsNullOrEmpty(ForeColor))
                            ForeColor = Models.AppConfig.Instance.AppColor;
                        System.Drawing.Color color = System.Drawing.ColorTranslator.FromHtml(ForeColor);

                        string BackColor = Models.AppConfig.Instance.BarcodeBackColor;
                        if (string.IsNullOrEmpty(BackColor))
                            BackColor = Models.AppConfig.Instance.AppColor;
                        System.Drawing.Color colorBack = System.Drawing.ColorTranslator.FromHtml(BackColor);

                        // Draws 50 pixels per QR module in the chosen colours, with the quiet-zone
                        // border included.
                        bitmap = qrCode.GetGraphic(50, color, colorBack, true);
                    }
                    // getBitmap copies the pixels, so the GDI bitmap is released after it.
                    using (bitmap)
                        imgInfo.Source = getBitmap(bitmap);
                    // The status is set only after the image is in place; an exception before this
                    // leaves the previous status and shows the error label instead.
                    currentStatus = PaymentStatus.Request;
                    showViewByType(PaymentStatus.Request);
                }
                catch (Exception ext)
                {
                    showMessage(ext, "showQr");
                }
            }
            );
        }

        /// <summary>
        /// Returns false for blank input, http or https links, text that is not valid Base64, and
        /// data that is not a readable image. Every exception is turned into false.
        /// </summary>
        private bool TryGetBitmapFromBase64(string input, out Bitmap bitmap)
        {
            bitmap = null;

            if (string.IsNullOrWhiteSpace(input))
                return false;

            try
            {
                string base64Data = input;

                // The offset 8 is the length of ";base64,". For "data:image/png;base64,iVBOR..."
                // the decoded part starts at "iVBOR".
                if (input.Contains(";base64,"))
                {
                    //Split the prefix out of the string so we are left with some Base64 later.
                    base64Data = input.Substring(input.IndexOf(";base64,", StringComparison.InvariantCulture) + 8);
                }
                else if (input.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                         input.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                using MemoryStream stream = new MemoryStream(Convert.FromBase64String(base64Data));
                using System.Drawing.Image image = System.Drawing.Image.FromStream(stream);
                // Copying into a new Bitmap lets the result outlive the stream and source image,
                // which are disposed when the method returns.
                bitmap = new Bitmap(image);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Convert Image to BitmapImage
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        private BitmapImage getBitmap(System.Drawing.Image image)
        {
            try
            {
                // The image is written as BMP into memory and the stream is rewound so BitmapImage
                // reads it from the start. OnLoad makes EndInit read the whole stream at once, so
                // disposing the MemoryStream afterwards leaves the BitmapImage usable. Errors are
                // logged and rethrown to showQr, which shows them in the error label.
                using (MemoryStream memory = new MemoryStream())
                {
                    image.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                    memory.Seek(0, System.IO.SeekOrigin.Begin);
                    var bitmapimage = new BitmapImage();
                    bitmapimage.BeginInit();
                    bitmapimage.CacheOption = BitmapCacheOption.OnLoad; //saves land lot, this part very important after used memory
                    bitmapimage.StreamSource = memory;
                    bitmapimage.EndInit();
                    return bitmapimage;
                }

            }
            catch (Exception ext)
            {
                Logger.Log("getBitmap", ext);
                throw;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Logger.Log("SecondScreen Window_Closing");
            // The null check covers a window that closes before Window_Loaded has called
            // startTimer.
            timer?.Dispose();
        }

        /// <summary>
        /// Start Calculation Timer
        /// </summary>
        private void startTimer()
        {
            try
            {
                lastActiveDate = DateTime.Now;

                // ActiveTimeSecund is the idle time, in seconds, that Timer_Elapsed allows after
                // the last command before closing.
                activeSecund = Models.AppConfig.Instance.ActiveTimeSecund;
                // A System.Timers.Timer raises Elapsed on a thread-pool thread every 5000 ms, so
                // its handler must marshal any control access to the UI thread.
                timer = new System.Timers.Timer(5000.0);
                timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Elapsed);
                timer.Enabled = true;
            }
            catch (Exception ext)
            {
                Logger.Log("SecondScreen startTimer error", ext);
            }
        }

        /// <summary>
        /// Calculation timer  checker
        /// Show Message Time receiver and reset
        /// Capture area information showing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // The time is captured once so the label check and the close check compare against
                // the same moment.
                DateTime currentDate = DateTime.Now;
                this.InvokeIfRequired(c =>
                {
                    try
                    {
                        Logger.Log(string.Format("Current Area: t:{0} l:{1} w:{2} h:{3}", Top, Left, this.Width, this.Height));
                    }
                    catch (Exception ext)
                    {
                        showMessage(ext, "Timer_Elapsed");
                    }
                });
                //setting message visibility
                if (showErrorDate.AddSeconds(10) < currentDate)
                {
                    this.InvokeIfRequired(c =>
                    {
                        try
                        {
                            lblError.Text = "";
                            lblError.Visibility = Visibility.Hidden;
                        }
                        catch (Exception ext)
                        {
                            showMessage(ext, "Timer_Elapsed");
                        }
                    });
                }

                // Called on every tick so the window moves when the chosen display changes;
                // changePosition marshals its own window updates.
                changePosition();
                // The window closes the app only when both hold: no command has arrived for
                // ActiveTimeSecund seconds, and the current status is Confirmed or above.
                // Statuses below that, including Request, keep the window open however long it
                // idles.
                if (lastActiveDate.AddSeconds(activeSecund) < currentDate && currentStatus >= PaymentStatus.Confirmed)
                {

                    this.InvokeIfRequired(c =>
                    {
                        try
                        {
                            // The handler is detached and the timer disposed before the main app
                            // is closed, so no further tick runs against a closing window.
                            // Example: with ActiveTimeSecund 30 and Confirmed at 12:00:00, the
                            // first tick after 12:00:30 closes it, up to 5 seconds later.
                            if (timer != null)
                            {
                                timer.Elapsed -= new System.Timers.ElapsedEventHandler(Timer_Elapsed);
                            }
                            timer.Dispose();
                            mainApp?.Close();
                        }
                        catch (Exception ext)
                        {
                            showMessage(ext, "WindowState timer dispose");
                        }
                    });


                }
            }
            catch (Exception ext)
            {
                showMessage(ext, "Timer_Elapsed");
            }
        }

        /// <summary>
        /// Error Show Label
        /// </summary>
        /// <param name="error"></param>
        /// <param name="additional"></param>
        private void showMessage(Exception error, string additional)
        {
            // Records showErrorDate so that Timer_Elapsed keeps the label visible for about 10
            // seconds. The message is also written to the log with the caller's tag.
            string errorMessage = "";
            try
            {
                errorMessage = getErrorLog(error);
                showErrorDate = DateTime.Now;
                this.InvokeIfRequired(c =>
                {
                    try
                    {
                        lblError.Text = errorMessage;
                        lblError.Visibility = Visibility.Visible;
                    }
                    catch (Exception ext)
                    {
                        showMessage(ext, "InvokeIfRequired");
                    }
                });
                Logger.Log(additional + " -> " + errorMessage);
            }
            catch (Exception e)
            {
                Logger.Log(additional, e, true);
            }
        }

        private string getErrorLog(Exception error)
        {
            try
            {
                // For an exception with message "A" that wraps one with message "B", the result is
                // "A" and "B" on separate lines. If building the text fails, the message of that
                // failure is returned instead.
                StringBuilder sb = new StringBuilder();
                // Each message in the chain is appended, one per line, the innermost last.
                while (error.InnerException != null)
                {
                    sb.AppendLine(error.Message);
                    error = error.InnerException;
                }
                sb.AppendLine(error.Message);
                return sb.ToString();
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Form View Setting
        /// </summary>
        private void setFormSettings()
        {
            try
            {
                // When ShowSecondDisplay is off, no screen is returned and the XAML sizes are left
                // unscaled.
                var screen = showViewToTop();
                if (screen == null)
                    return;
                var area = screen.WorkingArea;
                int imageWidth = area.Width;
                int imageHeight = area.Height;
                // Sizes are scaled from a 1500 x 1124 reference layout. Example: a 1920 x 1040
                // working area gives scaleWidth 1.28 and scaleHeight about 0.925, so the image row
                // is about 235 high.
                double scaleHeight = imageHeight / 1124.0;
                double scaleWidth = imageWidth / 1500.0;
                rowImage.Height = new System.Windows.GridLength(254 * scaleHeight);
                // AppLogoPosition 0 centres the logo, -1 aligns it left, and any other value
                // aligns it right.
                imgLogo.HorizontalAlignment = Models.AppConfig.Instance.AppLogoPosition == 0 ? System.Windows.HorizontalAlignment.Center : Models.AppConfig.Instance.AppLogoPosition == -1 ? System.Windows.HorizontalAlignment.Left : System.Windows.HorizontalAlignment.Right;
                imgLogo.Height = 113 * scaleHeight;
                imgLogo.Margin = new System.Windows.Thickness(115 * scaleWidth, 0, 0, 0);
                gridBottom.Margin = new System.Windows.Thickness(115 * scaleWidth, 150 * scaleHeight, 115 * scaleWidth, 150 * scaleHeight);
                imgCamera.Height = 100 * scaleHeight;
                imgCamera1.Height = 100 * scaleHeight;
                imgCamera2.Height = 100 * scaleHeight;
                double imgCamMargin = 40 * scaleHeight;
                // The camera margin grows with height only until 40, which is reached on working
                // areas 1124 or more high.
                if (imgCamMargin > 40)
                    imgCamMargin = 40;
                imgCamera1.Margin = new System.Windows.Thickness(imgCamMargin, 0, imgCamMargin, 0);
                lblCaption.FontSize = 60 * imageHeight / 1124.0;
                lblTitle.FontSize = 40 * imageHeight / 1124.0;
                // Truncated to whole pixels: 514 × 0.925 gives 475. The same size is used for
                // every status image and the cancel circle.
                int scanFormSize = (int)(514 * scaleHeight);
                scanGrid.Width = new GridLength(scanFormSize);
                imgInfo.Width = scanFormSize;
                imgInfo.Height = scanFormSize;
                imgSuccess.Width = scanFormSize;
                imgSuccess.Height = scanFormSize;
                imgWaiting.Width = scanFormSize;
                imgWaiting.Height = scanFormSize;
                borderCancel.Width = scanFormSize;
                borderCancel.Height = scanFormSize;
                // Integer division is used throughout. For size 475 the corner radius is 237, and
                // the two lines run between 118 and 356, forming an X inside the circle.
                borderCancel.CornerRadius = new CornerRadius(scanFormSize / 2);
                line1.X1 = scanFormSize / 4;
                line1.X2 = 3 * scanFormSize / 4;
                line1.Y1 = scanFormSize / 4;
                line1.Y2 = 3 * scanFormSize / 4;
                line2.X1 = 3 * scanFormSize / 4;
                line2.X2 = scanFormSize / 4;
                line2.Y1 = scanFormSize / 4;
                line2.Y2 = 3 * scanFormSize / 4;
            }
            catch (Exception ext)
            {
                Logger.Log("ERROR(setFormSettings) -> ", ext);
            }
        }

        /// <summary>
        /// Moves to the display screen first, then keeps the window on top and, unless told
        /// otherwise, maximised. Returns null when the second-display setting is off.
        /// </summary>
        private System.Windows.Forms.Screen showViewToTop(bool withMaxState = true)
        {
            var screen = changePosition();
            this.Topmost = true;
            if (withMaxState)
                this.WindowState = WindowState.Maximized;

            return screen;
        }

        /// <summary>
        /// Moves the window onto the display screen
        /// </summary>
        private System.Windows.Forms.Screen changePosition()
        {
            // With the setting off the window stays wherever it is and no screen is returned.
            if (!Models.AppConfig.Instance.ShowSecondDisplay)
                return null;

            Logger.Log("Screeen count:" + System.Windows.Forms.Screen.AllScreens.Count());
            System.Windows.Forms.Screen screen;
            // With more than one display, the second screen in the AllScreens list is used;
            // otherwise the first listed one is used.
            if (System.Windows.Forms.Screen.AllScreens.Count() > 1)
            {
                screen = System.Windows.Forms.Screen.AllScreens[1];
            }
            else
            {
                screen = System.Windows.Forms.Screen.AllScreens[0];
            }
            // leftScreen remembers the working area's left edge, so the window is moved only when
            // that value changes. The initial -1 forces the first move.
            if (leftScreen == screen.WorkingArea.Left)
                return screen;
            leftScreen = screen.WorkingArea.Left;

            this.InvokeIfRequired(c =>
            {
                try
                {
                    var area = screen.WorkingArea;
                    Logger.Log(string.Format("Screen Area: t:{0} l:{1} w:{2} h:{3} state: {4}", area.Top, area.Left, area.Width, area.Height, this.WindowState));
                    this.Top = area.Top;
                    this.Left = area.Left;
                    this.Width = area.Width;
                    this.Height = area.Height;
                    this.Topmost = true;
                    this.WindowState = WindowState.Maximized;
                }
                catch (Exception ext)
                {
                    Logger.Log("Screen", ext);
                }
            });


            return screen;
        }


        /// <summary>
        /// Hide First View and show second
        /// </summary>
        /// <param name="type"></param>
        /// <param name="isHideAll"></param>
        private void showViewByType(PaymentStatus type, bool isHideAll = false)
        {
            // Each grid is visible only for its matching status. TimeOut and Canceled share the
            // cancel grid, Approved uses the waiting grid, and isHideAll is meant to hide them
            // all.
            this.InvokeIfRequired(c =>
            {
                try
                {
                    Logger.Log(string.Format("showViewByType: {0}", type));
                    gridBarcode.Visibility = !isHideAll && type == PaymentStatus.Request ? Visibility.Visible : Visibility.Hidden;
                    gridSuccess.Visibility = !isHideAll && type == PaymentStatus.Confirmed ? Visibility.Visible : Visibility.Hidden;
                    gridCancel.Visibility = !isHideAll && type == PaymentStatus.TimeOut || type == PaymentStatus.Canceled ? Visibility.Visible : Visibility.Hidden;
                    gridWaiting.Visibility = !isHideAll && type == PaymentStatus.Approved ? Visibility.Visible : Visibility.Hidden;
                }
                catch (Exception e)
                {
                    Logger.Log("showViewByType: error", e);
                }
            });

        }

        /// <summary>
        /// Close is marshalled to the UI thread so other threads can call this method;
        /// Window_Closing then disposes the timer.
        /// </summary>
        public void CloseMe()
        {
            this.InvokeIfRequired(c =>
            {
                try
                {
                    this.Close();
                }
                catch (Exception e)
                {
                    Logger.Log("CloseMe Sec Style", e);
                }
            });
        }
    }
}
