using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace LANROTEC.AppHelper
{
    /// <summary>
    /// Puts a tray icon for a window that runs hidden: a double-click on it shows the window
    /// again. The icon's text is the title, cut to the 63 characters a tray icon takes. The icon
    /// goes when the window closes.
    /// </summary>
    public class WindowNotifyIconHelper
    {
        private NotifyIcon notifyIcon;

        public WindowNotifyIconHelper(Window window, string title)
        {
            notifyIcon = new NotifyIcon
            {
                Icon = SystemIcons.Application,
                Text = title.Length > 63 ? title.Substring(0, 63) : title,
                Visible = true
            };
            notifyIcon.DoubleClick += (s, e) =>
            {
                window.Show();
                window.WindowState = WindowState.Normal;
                window.Activate();
            };
            window.Closed += (s, e) => notifyIcon.Dispose();
        }
    }
}
