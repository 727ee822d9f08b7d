/*
 * Shows a WPF notice window that centers itself on the first screen, stays on top, and displays a
 * status-colored message with an optional cancel button. Callers create it, call ShowScreen, then
 * update it through Info and close it with CloseScreen or CloseMe. Each of these wraps its work in
 * InvokeIfRequired and logs any exception instead of rethrowing it. The request id given to Info
 * is kept in a field and decides whether the cancel button is visible.
 */
using QRPay.Helpers;
using QRPay_Base.Enums;
using System;
using System.Windows;
using System.Windows.Media;

namespace QRPay_App.Forms
{
    /// <summary>
    /// Interaction logic for InformerScreen.xaml
    /// </summary>
    public partial class InformerScreen : Window
    {
        /// <summary>
        /// Last request id passed to Info; empty until the first call.
        /// </summary>
        private string requestId = "";

        public InformerScreen()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Centers using only the width and height of the working area of the first entry in
            // AllScreens; e.g. a 1920x1040 area and a 600x300 window give Top 370 and Left 660.
            var rect = System.Windows.Forms.Screen.AllScreens[0].WorkingArea;
            this.Top = (rect.Height - this.Height) / 2;
            this.Left = (rect.Width - this.Width) / 2;
            this.Topmost = true;
        }

        /// <summary>
        /// Sets colors, text and cancel-button visibility in one pass; the requestId argument is
        /// stored before any of the styling.
        /// </summary>
        public void Info(string text, PaymentStatus status, string requestId)
        {
            this.InvokeIfRequired(c =>
            {
                try
                {
                    this.requestId = requestId;
                    // Success paints a green background with white text and loader, Error paints
                    // red with white, and every other status paints white with black.
                    if (status == PaymentStatus.Success)
                    {
                        this.Background = new SolidColorBrush(Colors.Green);
                        lblInfo.Foreground = new SolidColorBrush(Colors.White);
                        loaderPath.Fill = new SolidColorBrush(Colors.White);
                    }
                    else if (status == PaymentStatus.Error)
                    {
                        this.Background = new SolidColorBrush(Colors.Red);
                        lblInfo.Foreground = new SolidColorBrush(Colors.White);
                        loaderPath.Fill = new SolidColorBrush(Colors.White);
                    }
                    else
                    {
                        this.Background = new SolidColorBrush(Colors.White);
                        lblInfo.Foreground = new SolidColorBrush(Colors.Black);
                        loaderPath.Fill = new SolidColorBrush(Colors.Black);
                    }

                    // Only these two exact strings are expanded into two lines, with another line
                    // placed above the original; any other text is shown as given.
                    if (text == "Код неверный")
                    {
                        text = $"Noto'g'ri kod kiritildi{Environment.NewLine}Код неверный";
                    }
                    else if (text == "Счет отменен")
                    {
                        text = $"Hisob bekor qilindi{Environment.NewLine}Счет отменен";
                    }
                    lblInfo.Text = text;
                    // The cancel button is shown only when a request id is present; null or empty
                    // uses Hidden, which keeps the button's layout space.
                    if (string.IsNullOrEmpty(requestId))
                    {
                        btnCancel.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        btnCancel.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("Informer error Info: ", ex);
                }
            });
        }

        public void CloseScreen()
        {
            this.InvokeIfRequired(c =>
            {
                try
                {
                    this.Close();
                }
                catch (Exception ex)
                {
                    Logger.Log("Informer error CloseScreen: ", ex);
                }

            });
        }

        public void ShowScreen()
        {
            this.InvokeIfRequired(c =>
            {
                try
                {
                    Show();
                }
                catch (Exception ex)
                {
                    Logger.Log("Informer error ShowScreen: ", ex);
                }
            });
        }

        /// <summary>
        /// Cancel only logs and closes this window; nothing here reads the stored request id.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Logger.Log($"InformerScreen btnCancel_Click start");
            CloseMe();
        }

        /// <summary>
        /// Same close path as CloseScreen, differing only in the logged text.
        /// </summary>
        public void CloseMe()
        {
            this.InvokeIfRequired(c =>
            {
                try
                {
                    this.Close();
                }
                catch (Exception ex)
                {
                    Logger.Log("CloseMe Informer", ex);
                }
            });
        }
    }
}
