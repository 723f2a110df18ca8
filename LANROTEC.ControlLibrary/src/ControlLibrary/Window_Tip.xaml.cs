using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace LANROTEC.ControlLibrary
{
    /// <summary>
    /// A tip shown over every window without taking the focus: a title and an optional message.
    /// It closes after its duration, or at once when clicked.
    /// </summary>
    public partial class Window_Tip : Window
    {
        public Window_Tip()
        {
            InitializeComponent();
        }

        public static void Show(string title, string message, TimeSpan duration)
        {
            Open(title, message, duration, Brushes.LightYellow);
        }

        /// <summary>
        /// Shows a tip; with no duration it stays until clicked.
        /// </summary>
        internal static Window_Tip Open(string title, string message, TimeSpan? duration, Brush background)
        {
            var w = new Window_Tip();
            w.border.Background = background;
            w.text_title.Text = title;
            w.text_message.Text = message;
            if (string.IsNullOrEmpty(message))
                w.text_message.Visibility = Visibility.Collapsed;
            if (duration != null)
            {
                var timer = new DispatcherTimer { Interval = duration.Value };
                timer.Tick += (s, e) => { timer.Stop(); w.Close(); };
                timer.Start();
            }
            w.Show();
            return w;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }

    /// <summary>
    /// A warning tip: red, and with a sound file (mp3/wav) played while it is shown.
    /// </summary>
    public static class Window_WarningTip
    {
        public static void Show(string title, string message)
        {
            Window_Tip.Open(title, message, null, Brushes.Tomato);
        }

        public static void Show(string title, string message, TimeSpan duration)
        {
            Window_Tip.Open(title, message, duration, Brushes.Tomato);
        }

        public static void Show(string title, string message, TimeSpan duration, string soundPath)
        {
            var player = new MediaPlayer();
            player.Open(new Uri(System.IO.Path.GetFullPath(soundPath)));
            player.Play();
            Window_Tip.Open(title, message, duration, Brushes.Tomato).Closed += (s, e) => player.Close();
        }
    }
}
