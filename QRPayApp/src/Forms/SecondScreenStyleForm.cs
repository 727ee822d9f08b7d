/*
 * Shows a full-screen WinForms display with a payment QR code and then a status picture for the
 * payment outcome. The constructor stores the MainApp and an initial QrAppModel, or a Sale model
 * with url "initial" when none is given. The Load handler places the form on the chosen display,
 * scales the controls, starts a 5-second timer and passes the initial model to OrderInfo.
 * OrderInfo handles every later update: it drops lower or stale commands, draws Sale models as a
 * QR image and other states as status pictures. The timer keeps the form on its display, hides
 * error text after 10 seconds, and closes the MainApp once a Confirmed-or-later status has been
 * idle long enough.
 */
using QRCoder;
using QRPay.Helpers;
using QRPay_App.Models;
using QRPay_App.Properties;
using QRPay_Base.Enums;
using QRPay_Base.Models;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace QRPay_App.Forms
{
    public class SecondScreenStyleForm : Form
    {
        #region member
        /// <summary>
        /// Reference time for the idle close check in Timer_Elapsed; OrderInfo sets it to now and
        /// showQr moves it 10 seconds ahead.
        /// </summary>
        private DateTime lastActiveDate;
        /// <summary>
        /// When an error was last shown; the timer clears lblError once this is more than 10
        /// seconds old. It starts at MinValue, so a tick with no error shown still clears the
        /// label.
        /// </summary>
        private DateTime showErrorDate;
        /// <summary>
        /// Static, so it is shared by every instance and survives across forms: OrderInfo ignores
        /// any model whose commandDate is earlier than this.
        /// </summary>
        private static DateTime lastCommandDate = DateTime.MinValue;
        private System.Timers.Timer timer;
        /// <summary>
        /// Idle seconds before closing; the 5 here is replaced by AppConfig.ActiveTimeSecund in
        /// startTimer.
        /// </summary>
        private double activeSecund = 5;
        /// <summary>
        /// WorkingArea.Left of the display the form was last moved to; -1 makes the first
        /// changePosition call move the form unless that display starts at x = -1.
        /// </summary>
        private int leftScreen = -1;
        /// <summary>
        /// Status currently shown; OrderInfo compares incoming statuses against it by order, and
        /// the timer compares it against Confirmed.
        /// </summary>
        private PaymentStatus currentStatus;
        private QrAppModel initialInfo = null;
        private MainApp mainApp = null;
        /// <summary>
        /// Set only after the Load handler finishes without an exception.
        /// </summary>
        public bool isLoaded;

        /// <summary>
        /// Guards the Load handler so its setup runs at most once.
        /// </summary>
        bool isLoadedCalled = false;
        #endregion

        private IContainer components = null;
        private PictureBox imgLogo;
        private Panel scanGrid;
        private PictureBox imgInfo;
        private PictureBox imgCamera;
        private PictureBox imgCamera2;
        private PictureBox imgCamera1;
        private Label lblCaption;
        private Label lblTitle;
        private Label lblError;
        private Panel gridCaption;

        public SecondScreenStyleForm(QrAppModel info = null, MainApp mainApp = null)
        {
            try
            {
                this.mainApp = mainApp;
                initialInfo = info;
                // Default model: status Sale with url "initial", which is 7 characters and so not
                // valid base64. When OrderInfo passes it to showQr, the word itself is encoded as
                // a QR code.
                if (initialInfo == null)
                {
                    initialInfo = new QrAppModel
                    {
                        amount = 0,
                        commandDate = DateTime.MinValue,
                        jsonData = "",
                        note = "",
                        status = PaymentStatus.Sale,
                        url = "initial"
                    };
                }
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Logger.Log("SecondScreen init", ex);
            }
        }

        private void SecondScreenStyleForm_Load(object sender, EventArgs e)
        {
            // A repeated Load returns here, so the timer is never started twice.
            if (isLoadedCalled)
            {
                return;
            }
            isLoadedCalled = true;
            this.InvokeIfRequired(c =>
            {
                try
                {
                    Logger.Log("SecondScreenStyleForm_Load starting");
                    // Header color and logo come from AppConfig; if the logo file is missing, the
                    // designer image stays.
                    gridCaption.BackColor = ColorTranslator.FromHtml(AppConfig.Instance.AppColor);
                    string imageFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppConfig.Instance.AppLogo);
                    if (File.Exists(imageFilename))
                    {
                        imgLogo.Image = new Bitmap(imageFilename);
                    }
                    lblError.Visible = false;
                    // Order matters: setFormSettings moves and scales the form first, then
                    // currentStatus is copied from the initial model, so OrderInfo below sees an
                    // equal status and its lower-status check does not reject it.
                    setFormSettings();
                    showViewByType(initialInfo.status);
                    currentStatus = initialInfo.status;
                    startTimer();
                    this.ShowInTaskbar = AppConfig.Instance.ShowTaskbar;

                    OrderInfo(initialInfo);
                    isLoaded = true;
                }
                catch (Exception ex)
                {
                    Logger.Log("SecondScreenStyleForm_Load", ex, true);
                }

            });
        }

        /// <summary>
        /// Public entry point for updates; the checks run on the calling thread, and drawing is
        /// left to showQr and showViewByType, which use InvokeIfRequired.
        /// </summary>
        public void OrderInfo(QrAppModel model)
        {
            try
            {
                // While the shown status is below Confirmed, a model with a lower status is
                // dropped, so the display cannot step back. Once the shown status is Confirmed or
                // later, any status is accepted.
                if (model.status < currentStatus && currentStatus < PaymentStatus.Confirmed)
                {
                    return;
                }

                // A commandDate earlier than the last accepted one is dropped; an equal date
                // passes and is accepted.
                if (lastCommandDate > model.commandDate)
                {
                    Logger.Log($"OrderInfo LastCommand Date({lastActiveDate.ToShortTimeString()}) bigger this commandDate({model.commandDate})");
                    return;
                }

                lastCommandDate = model.commandDate;

                currentStatus = model.status;
                lastActiveDate = DateTime.Now;
                // Sale draws the QR, statuses above WaitingError get a status picture, and
                // anything else only updates currentStatus and lastActiveDate.
                if (model.status == PaymentStatus.Sale)
                {
                    showQr(model.url);
                }
                else if (model.status > PaymentStatus.WaitingError)
                {
                    showViewByType(model.status);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("SecondScreen -> OrderInfo", ex);
            }
            // Reached after accepted or failed processing, but not after the two early returns
            // above.
            Logger.Log("OrderInfo showed");
        }

        private void showQr(string url)
        {
            this.InvokeIfRequired(c =>
            {
                try
                {
                    // Moves the idle reference ten seconds ahead of now, so the idle close counts
                    // activeSecund from that later point.
                    lastActiveDate = DateTime.Now.AddSeconds(10);
                    showViewToTop();
                    Logger.Log("showBarcode: " + url);

                    // A url that already holds an image, as a data URI or bare base64, is shown
                    // directly. Otherwise the text is encoded as a QR code at error-correction
                    // level Q, 50 pixels per module, with a quiet zone drawn.
                    if (!TryGetBitmapFromBase64(url, out Bitmap bmp))
                    {
                        using QRCodeGenerator qrGenerator = new QRCodeGenerator();
                        using QRCodeData qrCodeData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.Q);
                        using QRCoder.QRCode qrCode = new QRCoder.QRCode(qrCodeData);
                        // Each barcode color falls back to AppColor when it is null or empty.
                        string barcodeColor = AppConfig.Instance.BarcodeColor;
                        if (string.IsNullOrEmpty(barcodeColor))
                        {
                            barcodeColor = AppConfig.Instance.AppColor;
                        }
                        Color color = ColorTranslator.FromHtml(barcodeColor);
                        string barcodeBackColor = AppConfig.Instance.BarcodeBackColor;
                        if (string.IsNullOrEmpty(barcodeBackColor))
                        {
                            barcodeBackColor = AppConfig.Instance.AppColor;
                        }
                        Color colorBack = ColorTranslator.FromHtml(barcodeBackColor);

                        bmp = qrCode.GetGraphic(50, color, colorBack, true);
                    }
                    // The new bitmap is assigned before the old one is disposed, so the PictureBox
                    // never holds a disposed image.
                    var previous = imgInfo.Image;
                    imgInfo.Image = bmp;
                    previous?.Dispose();
                    currentStatus = PaymentStatus.Sale;
                    showViewByType(PaymentStatus.Sale);
                }
                catch (Exception ex)
                {
                    showMessage(ex, "showQr");
                }

            });
        }

        /// <summary>
        /// Returns true only when the input decodes to an image. For "data:image/png;base64,...",
        /// everything after the 8-character ";base64," marker is decoded, and an http or https
        /// address returns false at once. Any decode or image-format failure also returns false, so
        /// showQr falls back to QR generation.
        /// </summary>
        private bool TryGetBitmapFromBase64(string input, out Bitmap bitmap)
        {
            bitmap = null;
            if (string.IsNullOrWhiteSpace(input))
            {
                return false;
            }

            try
            {
                string base64Content = input;

                if (input.Contains(";base64,"))
                {
                    base64Content = input.Substring(input.IndexOf(";base64,", StringComparison.InvariantCulture) + 8);
                }
                else if (input.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                         input.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                byte[] bytes = Convert.FromBase64String(base64Content);
                using (MemoryStream ms = new MemoryStream(bytes))
                {
                    using Image image = Image.FromStream(ms);
                    // Copies into a new Bitmap because an Image from FromStream depends on its
                    // stream, which is disposed when this block ends.
                    bitmap = new Bitmap(image);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Logger.Log("SecondScreen Window_Closing");
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread every 5000 ms, so the handler
        /// routes its UI work through InvokeIfRequired.
        /// </summary>
        private void startTimer()
        {
            try
            {
                lastActiveDate = DateTime.Now;
                activeSecund = AppConfig.Instance.ActiveTimeSecund;
                timer = new System.Timers.Timer(5000);
                timer.Elapsed += Timer_Elapsed;
                timer.Enabled = true;
            }
            catch (Exception ex)
            {
                Logger.Log("SecondScreen startTimer error", ex);
            }
        }

        /// <summary>
        /// Each tick logs the form area, clears an error older than 10 seconds, re-places the form
        /// on its display, and closes the MainApp when idle. Example: with activeSecund 30,
        /// lastActiveDate 12:00:00 and a status of Confirmed or later, the first tick after
        /// 12:00:30 closes it.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                DateTime currentDate = DateTime.Now;

                this.InvokeIfRequired(c =>
                {
                    try
                    {
                        Logger.Log($"Current Area: t:{Top} l:{Left} w:{Width} h:{Height}");
                    }
                    catch (Exception ex)
                    {
                        showMessage(ex, "Timer_Elapsed");
                    }

                });

                if (showErrorDate.AddSeconds(10) < currentDate)
                {
                    this.InvokeIfRequired(c =>
                    {
                        try
                        {
                            lblError.Text = "";
                            lblError.Visible = false;
                        }
                        catch (Exception ex)
                        {
                            showMessage(ex, "Timer_Elapsed");
                        }

                    });
                }

                // Runs off the UI thread here; changePosition touches the form only inside
                // InvokeIfRequired.
                changePosition();

                // Detaches the handler and disposes the timer before closing the MainApp, so later
                // ticks do not repeat the close.
                if (lastActiveDate.AddSeconds(activeSecund) < currentDate && currentStatus >= PaymentStatus.Confirmed)
                {
                    this.InvokeIfRequired(c =>
                    {
                        try
                        {
                            if (timer != null)
                            {
                                timer.Elapsed -= Timer_Elapsed;
                            }
                            timer.Dispose();
                            mainApp?.Close();
                        }
                        catch (Exception ex)
                        {
                            showMessage(ex, "WindowState timer dispose");
                        }

                    });
                }
            }
            catch (Exception ex)
            {
                showMessage(ex, "Timer_Elapsed");
            }
        }

        /// <summary>
        /// Shows the exception chain in lblError and stamps showErrorDate so the timer hides it 10
        /// seconds later. It then logs the text with the caller's label.
        /// </summary>
        private void showMessage(Exception error, string additional)
        {
            try
            {
                string errorMessage = getErrorLog(error);
                showErrorDate = DateTime.Now;
                this.InvokeIfRequired(c =>
                {
                    try
                    {
                        lblError.Text = errorMessage;
                        lblError.Visible = true;
                    }
                    catch (Exception ex)
                    {
                        showMessage(ex, "InvokeIfRequired");
                    }

                });
                Logger.Log(additional + " -> " + errorMessage);
            }
            catch (Exception ex)
            {
                Logger.Log(additional, ex, true);
            }
        }

        /// <summary>
        /// Joins the messages of the exception and its inner exceptions, outermost first, one per
        /// line. An outer A wrapping B gives "A", newline, "B", newline.
        /// </summary>
        private string getErrorLog(Exception error)
        {
            try
            {
                StringBuilder errorBuilder = new StringBuilder();

                while (error.InnerException != null)
                {
                    errorBuilder.AppendLine(error.Message);
                    error = error.InnerException;
                }

                errorBuilder.AppendLine(error.Message);

                return errorBuilder.ToString();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Rescales the designer layout, built for 1500 x 1124, to the chosen display's working
        /// area. Example: 1920 x 1080 gives Koef_w 1.28 and Koef_h about 0.961, so the caption is
        /// 244 px high and imgInfo is 493 px square. Nothing is changed when no display is
        /// returned.
        /// </summary>
        private void setFormSettings()
        {
            try
            {
                Screen screen = showViewToTop();

                if (screen == null)
                {
                    return;
                }

                var realw = screen.WorkingArea.Width;
                var realh = screen.WorkingArea.Height;

                double Koef_h = (double)realh / 1124;
                double Koef_w = (double)realw / 1500;

                gridCaption.Height = (int)(254 * Koef_h);
                string imageFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppConfig.Instance.AppLogo);
                if (File.Exists(imageFilename))
                {
                    using var bmp = new Bitmap(imageFilename);
                    // The logo is never taller than the caption and sits flush with the caption's
                    // bottom edge.
                    if (bmp.Height < gridCaption.Height)
                    {
                        imgLogo.Height = bmp.Height;
                    }
                    else
                    {
                        imgLogo.Height = gridCaption.Height;
                    }
                }
                imgLogo.Location = new Point((int)(40 * Koef_w), gridCaption.Height - imgLogo.Height);
                // Font sizes scale with height only: at a height of 1080, 60 and 40 points become
                // about 57.7 and 38.4.
                lblCaption.Font = new Font(lblCaption.Font.FontFamily, (float)(60 * realh / 1124d));
                lblTitle.Font = new Font(lblTitle.Font.FontFamily, (float)(40 * realh / 1124d));


                // local_H serves as the top offset of imgInfo and the cameras and as the cameras'
                // height, 100 design pixels in all three cases.
                int infoSize = (int)(514 * Koef_h);
                int local_H = (int)(100 * Koef_h);

                imgInfo.Width = infoSize;
                imgInfo.Height = infoSize;
                imgInfo.Location = new Point((int)(40 * Koef_w), local_H);

                imgCamera.Height = local_H;
                imgCamera.Location = new Point((int)(600 * Koef_w), local_H);
                imgCamera1.Height = local_H;
                imgCamera1.Location = new Point((int)(740 * Koef_w), local_H);
                imgCamera2.Height = local_H;
                imgCamera2.Location = new Point((int)(880 * Koef_w), local_H);

                lblCaption.MaximumSize = new Size((int)(900 * Koef_w), 0);
                lblCaption.Location = new Point((int)(584 * Koef_w), (int)(221 * Koef_h));

                lblTitle.MaximumSize = new Size((int)(900 * Koef_w), 0);
                lblTitle.Location = new Point((int)(584 * Koef_w), (int)(516 * Koef_h));
            }
            catch (Exception ex)
            {
                Logger.Log("ERROR(setFormSettings) -> ", ex);
            }
        }

        /// <summary>
        /// Places the form, then forces it topmost; returns the display used, or null when
        /// second-display mode is off.
        /// </summary>
        private Screen showViewToTop(bool withMaxState = true)
        {
            Screen screen = changePosition();
            this.TopMost = true;
            return screen;
        }

        /// <summary>
        /// Returns null when ShowSecondDisplay is off. Otherwise it picks the second entry of
        /// AllScreens when there is more than one, else the first. The form moves only when that
        /// display's WorkingArea.Left differs from the cached value, so timer ticks do nothing
        /// until the chosen display changes.
        /// </summary>
        private Screen changePosition()
        {
            Screen screen;
            if (!AppConfig.Instance.ShowSecondDisplay)
            {
                return null;
            }
            Logger.Log("Screeen count:" + (Screen.AllScreens.Count().ToString()));
            if (Screen.AllScreens.Count() > 1)
            {
                screen = Screen.AllScreens[1];
            }
            else
            {
                screen = Screen.AllScreens[0];
            }

            if (leftScreen == screen.WorkingArea.Left)
            {
                return screen;
            }
            leftScreen = screen.WorkingArea.Left;

            this.InvokeIfRequired(x =>
            {
                try
                {
                    // The form takes the display's full Bounds, while setFormSettings scales to
                    // its WorkingArea.
                    var rect = screen.Bounds;
                    Logger.Log($"Screen Area: t:{rect.Top} l:{rect.Left} w:{rect.Width} h:{rect.Height} state: {this.WindowState}");
                    this.Top = rect.Top;
                    this.Left = rect.Left;
                    this.Width = rect.Width;
                    this.Height = rect.Height;
                    this.TopMost = true;
                }
                catch (Exception ex)
                {
                    Logger.Log("Screen", ex);
                }
            });

            return screen;
        }

        /// <summary>
        /// Payed shows the success image, PaymentError or Ordercanceled the close image, and
        /// ProcessPayment the waiting image; other statuses leave imgInfo unchanged.
        /// </summary>
        private void showViewByType(PaymentStatus type, bool isHideAll = false)
        {
            this.InvokeIfRequired(c =>
            {
                try
                {
                    Logger.Log($"showViewByType: {type}");
                    if (!isHideAll && type == PaymentStatus.Payed)
                    {
                        imgInfo.Image = Resources.img_success;
                    }
                    else if (!isHideAll && type == PaymentStatus.PaymentError || type == PaymentStatus.Ordercanceled)
                    {
                        imgInfo.Image = Resources.close;
                    }
                    else if (!isHideAll && type == PaymentStatus.ProcessPayment)
                    {
                        imgInfo.Image = Resources.waiting;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("showViewByType: error", ex);
                }
            });
        }

        /// <summary>
        /// Disposes the timer before closing, so no further ticks are raised for this form.
        /// </summary>
        public void CloseMe()
        {
            this.InvokeIfRequired(c =>
            {
                try
                {
                    timer?.Dispose();
                    this.Close();
                }
                catch (Exception ex)
                {
                    Logger.Log("CloseMe Sec Style", ex);
                }
            });
        }

        private void panel2_Paint(object sender, PaintEventArgs e)
        {

        }

        private void imgCamera_Click(object sender, EventArgs e)
        {
        }

        private void lblTitle_Click(object sender, EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout at a 1500 x 1108 client area, with the caption docked to the top and
        /// scanGrid filling the rest; setFormSettings later rescales positions, sizes and fonts
        /// from these values.
        /// </summary>
        private void InitializeComponent()
        {
            this.imgLogo = new System.Windows.Forms.PictureBox();
            this.scanGrid = new System.Windows.Forms.Panel();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblCaption = new System.Windows.Forms.Label();
            this.imgInfo = new System.Windows.Forms.PictureBox();
            this.imgCamera2 = new System.Windows.Forms.PictureBox();
            this.imgCamera = new System.Windows.Forms.PictureBox();
            this.imgCamera1 = new System.Windows.Forms.PictureBox();
            this.lblError = new System.Windows.Forms.Label();
            this.gridCaption = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.imgLogo)).BeginInit();
            this.scanGrid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgCamera2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgCamera)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgCamera1)).BeginInit();
            this.gridCaption.SuspendLayout();
            this.SuspendLayout();
            // 
            // imgLogo
            // 
            this.imgLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.imgLogo.Image = global::QRPay_App.Properties.Resources.pelvadex;
            this.imgLogo.ImageLocation = "";
            this.imgLogo.Location = new System.Drawing.Point(41, 172);
            this.imgLogo.Margin = new System.Windows.Forms.Padding(0);
            this.imgLogo.Name = "imgLogo";
            this.imgLogo.Size = new System.Drawing.Size(448, 93);
            this.imgLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.imgLogo.TabIndex = 0;
            this.imgLogo.TabStop = false;
            // 
            // scanGrid
            // 
            this.scanGrid.Controls.Add(this.lblTitle);
            this.scanGrid.Controls.Add(this.lblCaption);
            this.scanGrid.Controls.Add(this.imgInfo);
            this.scanGrid.Controls.Add(this.imgCamera2);
            this.scanGrid.Controls.Add(this.imgCamera);
            this.scanGrid.Controls.Add(this.imgCamera1);
            this.scanGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scanGrid.Location = new System.Drawing.Point(0, 265);
            this.scanGrid.Name = "scanGrid";
            this.scanGrid.Size = new System.Drawing.Size(1500, 843);
            this.scanGrid.TabIndex = 1;
            // 
            // lblTitle
            // 
            this.lblTitle.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Bahnschrift", 40F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblTitle.Location = new System.Drawing.Point(586, 551);
            this.lblTitle.MaximumSize = new System.Drawing.Size(900, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(830, 130);
            this.lblTitle.TabIndex = 5;
            this.lblTitle.Text = "Отсканируйте QR-код с камеры телефона для онлайн оплаты";
            this.lblTitle.Click += new System.EventHandler(this.lblTitle_Click);
            // 
            // lblCaption
            // 
            this.lblCaption.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCaption.AutoSize = true;
            this.lblCaption.Font = new System.Drawing.Font("Bookman Old Style", 50F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblCaption.Location = new System.Drawing.Point(584, 221);
            this.lblCaption.MaximumSize = new System.Drawing.Size(900, 0);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(813, 312);
            this.lblCaption.TabIndex = 4;
            this.lblCaption.Text = "Onlayn to'lo'v qilish uchun QR-kodni telefoningiz kamerasi orqali skanerlang";
            // 
            // imgInfo
            // 
            this.imgInfo.Image = global::QRPay_App.Properties.Resources.img_success;
            this.imgInfo.Location = new System.Drawing.Point(41, 99);
            this.imgInfo.Name = "imgInfo";
            this.imgInfo.Size = new System.Drawing.Size(514, 514);
            this.imgInfo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.imgInfo.TabIndex = 0;
            this.imgInfo.TabStop = false;
            // 
            // imgCamera2
            // 
            this.imgCamera2.Image = global::QRPay_App.Properties.Resources.camera;
            this.imgCamera2.Location = new System.Drawing.Point(880, 99);
            this.imgCamera2.Name = "imgCamera2";
            this.imgCamera2.Size = new System.Drawing.Size(100, 100);
            this.imgCamera2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.imgCamera2.TabIndex = 3;
            this.imgCamera2.TabStop = false;
            // 
            // imgCamera
            // 
            this.imgCamera.Image = global::QRPay_App.Properties.Resources.camera1;
            this.imgCamera.Location = new System.Drawing.Point(600, 99);
            this.imgCamera.Name = "imgCamera";
            this.imgCamera.Size = new System.Drawing.Size(100, 100);
            this.imgCamera.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.imgCamera.TabIndex = 1;
            this.imgCamera.TabStop = false;
            this.imgCamera.Click += new System.EventHandler(this.imgCamera_Click);
            // 
            // imgCamera1
            // 
            this.imgCamera1.Image = global::QRPay_App.Properties.Resources.camera2;
            this.imgCamera1.Location = new System.Drawing.Point(740, 99);
            this.imgCamera1.Name = "imgCamera1";
            this.imgCamera1.Size = new System.Drawing.Size(100, 100);
            this.imgCamera1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.imgCamera1.TabIndex = 2;
            this.imgCamera1.TabStop = false;
            // 
            // lblError
            // 
            this.lblError.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblError.AutoSize = true;
            this.lblError.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(161)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.lblError.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblError.ForeColor = System.Drawing.Color.White;
            this.lblError.Location = new System.Drawing.Point(155, 364);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(1210, 37);
            this.lblError.TabIndex = 1;
            this.lblError.Text = "werwerwerwere asdasd kljlkjlkjlasd lkjlkjasd wrwer asdasd kljlkjlkjlasd lkjlkjasd wrwer";
            // 
            // gridCaption
            // 
            this.gridCaption.Controls.Add(this.imgLogo);
            this.gridCaption.Dock = System.Windows.Forms.DockStyle.Top;
            this.gridCaption.Location = new System.Drawing.Point(0, 0);
            this.gridCaption.Name = "gridCaption";
            this.gridCaption.Size = new System.Drawing.Size(1500, 265);
            this.gridCaption.TabIndex = 0;
            // 
            // SecondScreenStyleForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(1500, 1108);
            this.Controls.Add(this.scanGrid);
            this.Controls.Add(this.gridCaption);
            this.Controls.Add(this.lblError);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SecondScreenStyleForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SecondScreenStyleForm";
            this.Load += new System.EventHandler(this.SecondScreenStyleForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.imgLogo)).EndInit();
            this.scanGrid.ResumeLayout(false);
            this.scanGrid.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgCamera2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgCamera)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imgCamera1)).EndInit();
            this.gridCaption.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
