/*
 * Lets the user set a new level-1 password on a server through a remote password service. Init
 * creates the service, connects it to the server endpoint through the shared object system, and
 * makes the window its own binding source, so PSK and PSK2 follow the two input fields. Clicking
 * apply checks the input, replaces every password entry of level 1 or lower with the new one,
 * applies the list and closes the window. Unloading disposes the service, so Init must have run
 * before the window is shown.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Net;

namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Interaction logic for Window_PasswordEdit.xaml
    /// </summary>
    public partial class Window_PasswordEdit : Window,INotifyPropertyChanged
    {
        private string psk;
        public string PSK
        {
            get { return psk; }
            set
            {
                // Ordinal comparison skips the change notification when the text is the same, so
                // bindings are not told of changes that did not happen.
                if (String.Equals(psk, value, StringComparison.Ordinal))
                    return;
                psk = value;
                NotifyPropertyChanged("PSK");
            }
        }
        private string psk2;
        public string PSK2
        {
            get { return psk2; }
            set
            {
                if (String.Equals(psk2, value, StringComparison.Ordinal))
                    return;
                psk2 = value;
                NotifyPropertyChanged("PSK2");
            }
        }

        private LANROTEC.Thick.Base.Client.PasswordService mPasswordService = null;
        public Window_PasswordEdit()
        {
            InitializeComponent();
        }

        public void Init(IPEndPoint serverep)
        {
            mPasswordService = new LANROTEC.Thick.Base.Client.PasswordService();
            // Registers the service's ID on the connection to serverep, so the service's calls go
            // to that server.
            FObjBase.FObjSys.Current.Connect_to_Another_OBJSys(serverep, new uint[] { mPasswordService.ID });

            // Set only after the service exists, so the first binding pass already sees PSK and
            // PSK2 on this window.
            DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            mPasswordService.Dispose();
        }

        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order (empty, mismatch, already present), and each one shows a
            // two-second warning and returns with the window left open.
            if(string.IsNullOrEmpty(PSK))
            {
                LANROTEC.ControlLibrary.Window_WarningTip.Show("错误", "密码为空", TimeSpan.FromSeconds(2));
                return;
            }
            if (PSK != PSK2)
            {
                LANROTEC.ControlLibrary.Window_WarningTip.Show("错误", "两次输入不相同", TimeSpan.FromSeconds(2));
                return;
            }
            // A duplicate is rejected whatever its level, so a password equal to an existing
            // level-2 entry is refused too.
            if (mPasswordService.PWs.Exists((pw) => pw.Password == PSK))
            {
                LANROTEC.ControlLibrary.Window_WarningTip.Show("错误", "此密码已经存在", TimeSpan.FromSeconds(2));
                return;
            }
            // Clearing all entries of level 1 or lower before the Add leaves exactly one level-1
            // password. For example, {L0 "a", L1 "b", L2 "c"} becomes {L2 "c", L1 PSK}.
            mPasswordService.PWs.RemoveAll((pw)=>pw.Level<=1);
            mPasswordService.PWs.Add(new LANROTEC.Thick.Base.Common.PasswordCell { Password=PSK,Level=1});
            mPasswordService.Apply();
            // The window closes as soon as Apply returns.
            this.Close();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyname)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

    }
}
