using System;
using System.Windows.Forms;
using System.Windows.Threading;

namespace QRPay_App
{
    /// <summary>
    /// Runs an action on the thread that owns a form or a WPF window, from any thread; a form
    /// already closed is left alone.
    /// </summary>
    public static class InvokeExtensions
    {
        public static void InvokeIfRequired(this Control control, Action<Control> action)
        {
            if (control.IsDisposed)
                return;
            if (control.InvokeRequired)
                control.Invoke(action, control);
            else
                action(control);
        }

        public static void InvokeIfRequired(this DispatcherObject window, Action<DispatcherObject> action)
        {
            if (window.CheckAccess())
                action(window);
            else
                window.Dispatcher.Invoke(() => action(window));
        }
    }
}
