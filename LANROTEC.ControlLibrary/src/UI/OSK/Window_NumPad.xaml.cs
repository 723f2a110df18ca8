/*
 * A modal on-screen numeric keypad that edits a copy of a TextBox's text and writes it back only
 * on Enter. Open stores the box and copies its text into Result, and a short timer shows the
 * dialog on a later dispatcher tick, so Open returns at once. Result raises PropertyChanged, so
 * the bound display follows each key.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;


namespace LANROTEC.UI.OSK
{
    /// <summary>
    /// Window_NumPad.xaml 的交互逻辑
    /// </summary>
    public partial class Window_NumPad : System.Windows.Window, INotifyPropertyChanged, IVirtualKeyboard
    {
        public Window_NumPad()
        {
            InitializeComponent();

            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timer_Tick);
            // The 0.5 ms interval only defers to the dispatcher; the first tick stops the timer,
            // so ShowDialog runs once per Open.
            timer.Interval = TimeSpan.FromMilliseconds(0.5);
        }

        DispatcherTimer timer;
        void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            ShowDialog();
        }

        TextBox textbox = null;
        public void Open(TextBox textbox)
        {
            this.textbox = textbox;
            Result = textbox.Text;

            timer.Start();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            textblock_result.DataContext = this;
        }

        string result;
        public string Result
        {
            get
            {
                return result;
            }
            set
            {
                if (result != value)
                {
                    result = value;
                    NotifyPropertyChanged("Result");
                }
            }
        }
        /// <summary>
        /// The first digit, point or sign key replaces the copied text instead of extending it, and
        /// nothing sets the flag back to true.
        /// </summary>
        bool press1st = true;
        private void button_Click(object sender, RoutedEventArgs e)
        {
            if (press1st)
            {
                press1st = false;
                Result = "";
            }
            // Each key button's Content must be a TextBlock whose Text is the character to append.
            // A second decimal point is ignored.
            string text = ((sender as Button).Content as TextBlock).Text;
            if (text == ".")
            {
                if (Result.Contains(".")) return;
            }
            Result += text;
        }

        private void button_backspace_Click(object sender, RoutedEventArgs e)
        {
            if (press1st)
            {
                press1st = false;
            }

            // Backspace clears the whole entry rather than one character.
            Result = "";
        }

        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void button_enter_Click(object sender, RoutedEventArgs e)
        {
            if (textbox != null)
            {
                textbox.Text = Result;
                // Raising LostFocus on the target box runs any handlers that commit edits when
                // focus is lost.
                textbox.RaiseEvent(new RoutedEventArgs(TextBox.LostFocusEvent));
            }

            this.Close();
        }

        private void button_symbol_Click(object sender, RoutedEventArgs e)
        {
            if (press1st)
            {
                press1st = false;
                Result = "";
            }

            // The sign key toggles a leading minus; on an empty entry it starts the entry with
            // '-'.
            if (string.IsNullOrEmpty(Result))
            {
                Result = "-";
            }
            else
            {
                if (Result[0] == '-')
                    Result = Result.Substring(1);
                else
                    Result = "-" + Result;
            }
        }

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
