/*
 * Shows a modal full keyboard that edits a copy of a TextBox's text in Result and writes it back
 * only when Enter is pressed; closing any other way discards the edit. Key buttons bind their
 * labels to a FullKeyPad, and the caps and 123 buttons toggle its flags so the labels switch
 * layout.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace LANROTEC.UI.OSK
{
    /// <summary>
    /// Window_FullPad.xaml 的交互逻辑
    /// </summary>
    public partial class Window_FullPad : Window, INotifyPropertyChanged, IVirtualKeyboard
    {
        private FullKeyPad keypad;

        private DispatcherTimer timer;

        TextBox textbox = null;

        /// <summary>
        /// True until the first character key is pressed; that press replaces the existing text
        /// instead of appending. Space and dot append without clearing it.
        /// </summary>
        bool press1st = true;

        public Window_FullPad()
        {
            InitializeComponent();

            keypad = new FullKeyPad();

            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = TimeSpan.FromMilliseconds(1);
        }

        /// <summary>
        /// The timer fires once: it stops itself and then enters ShowDialog, so Open returns to its
        /// caller before the modal loop starts.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            ShowDialog();
        }

        public void Open(TextBox textbox)
        {
            this.textbox = textbox;
            Result = textbox.Text;
            timer.Start();
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Key buttons take their labels from the keypad, while the result text binds to this
            // window's Result property.
            DataContext = keypad;
            textblock_result.DataContext = this;
        }

        void button_Click(object sender, RoutedEventArgs e)
        {
            if (press1st)
            {
                press1st = false;
                Result = "";
            }
            // Appends the Text of the TextBlock inside the clicked button, which is the label
            // currently shown by the active layout.
            Result += ((sender as Button).Content as TextBlock).Text;
        }

        private void button_caps_Click(object sender, RoutedEventArgs e)
        {
            keypad.IsCapsLock = !keypad.IsCapsLock;
        }

        private void button_backspace_Click(object sender, RoutedEventArgs e)
        {
            // Clears the whole Result rather than one character.
            Result = "";
        }

        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void button_123_Click(object sender, RoutedEventArgs e)
        {
            keypad.Is123 = !keypad.Is123;
        }

        private void button_space_Click(object sender, RoutedEventArgs e)
        {
            Result += " ";
        }

        private void button_enter_Click(object sender, RoutedEventArgs e)
        {
            if (textbox != null)
            {
                textbox.Text = Result;
                // Raising LostFocus lets the TextBox's LostFocus handlers see the new text.
                textbox.RaiseEvent(new RoutedEventArgs(TextBox.LostFocusEvent));
            }
            Close();
        }

        #region Result
        private string result;
        public string Result
        {
            get { return result; }
            set
            {
                if (result != value)
                {
                    result = value;
                    NotifyPropertyChanged("Result");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Result

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void button_dot_Click(object sender, RoutedEventArgs e)
        {
            Result += keypad.KeyDot;
        }
    }
}
