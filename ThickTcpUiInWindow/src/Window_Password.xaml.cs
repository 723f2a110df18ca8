/*
 * Asks for a password in a modal dialog and checks it for a required level against the password
 * service stored in the application properties under "Password". Authorize shows the dialog and
 * returns true only when the service answers OK. A successful password is stored in a PasswordKeep
 * shared by all dialogs, which fills in the field on later openings within five minutes while
 * Keep5Min is on.
 */
using System;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;

using LANROTEC.Thick.Base;
using LANROTEC.Thick.Base.IService;
using LANROTEC.ControlLibrary;

namespace ThickTcpUiInWindow
{
	/// <summary>
	/// Window_Password.xaml 的交互逻辑
	/// </summary>
	public partial class Window_Password : WindowBigClose , INotifyPropertyChanged
	{
		public string PSK
		{
			get { return psk; }
			set
			{
				if (string.Equals(psk, value, StringComparison.Ordinal))
				{
					return;
				}
				psk = value;
				NotifyPropertyChanged("PSK");
            }
        }
		private string psk;

		private IPasswordService mPassword = null;
		/// <summary>
		/// Static, so the remembered password outlives each dialog and is shared among all of them.
		/// </summary>
		private static PasswordKeep mPwKeep = new PasswordKeep();
		public int Level = 0;

		public Window_Password()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Blocks until the dialog closes; the DialogResult set in button_apply_Click becomes the
		/// return value, and closing without applying returns false.
		/// </summary>
		public static bool Authorize(int level)
		{
			Window_Password window = new Window_Password();
			window.Level = level;
			window.Owner = Application.Current.MainWindow;
			return window.ShowDialog().Value;
		}

		/// <summary>
		/// An empty password keeps the dialog open for another try. A missing service, any non-OK
		/// answer or a wrong level closes it with false, and only OK records the password in
		/// mPwKeep.
		/// </summary>
		private void button_apply_Click(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(PSK))
			{
				Window_WarningTip.Show("错误", "密码为空", TimeSpan.FromSeconds(2));
				return;
			}
			if (mPassword == null)
			{
				Window_WarningTip.Show("错误", "密码服务不可用", TimeSpan.FromSeconds(2));
				this.DialogResult = false;
				this.Close();
				return;
			}
			AUTHORIZE_RESULT ret = mPassword.Authorize(PSK, Level);
			switch (ret)
			{
				case AUTHORIZE_RESULT.OK:
					this.DialogResult = true;
					mPwKeep.SetPSK(PSK);
					break;
				case AUTHORIZE_RESULT.ERR_LEVEL:
					Window_WarningTip.Show("错误", "权限不足", TimeSpan.FromSeconds(2));
					this.DialogResult = false;
					break;
				case AUTHORIZE_RESULT.ERR_PW:
					Window_WarningTip.Show("错误", "密码错误", TimeSpan.FromSeconds(2));
					this.DialogResult = false;
					break;
			}
			this.Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The service is looked up at load time; a missing entry leaves mPassword null, which
			// is reported when applying.
			mPassword = Application.Current.Properties["Password"] as IPasswordService;

			this.DataContext = this;

			togglebutton_keep5min.DataContext = mPwKeep;

			string psk = null;
			if(mPwKeep.GetPSK(out psk))
			{
				PSK = psk;
			}
		}
		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged(String propertyname)
        {
			if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyname));
            }
        }
    }
	public class PasswordKeep : System.ComponentModel.INotifyPropertyChanged
	{
		public bool Keep5Min
		{
			get
			{
				return keep5min;
			}
			set
			{
                if (keep5min != value)
                {
                    keep5min = value;
                    NotifyPropertyChanged("Keep5Min");
                }
			}
		}
		private bool keep5min = true;
		private DateTime Time = DateTime.MinValue;
		private string PSK;

		/// <summary>
		/// Setting Time to MinValue makes GetPSK fail until SetPSK is called again.
		/// </summary>
		public void Reset()
		{
			Time = DateTime.MinValue;
		}
		public bool GetPSK(out string psk)
		{
			psk = null;
			if (!Keep5Min) return false;
			// A password stored 4 minutes ago is returned, and one stored 6 minutes ago is
			// refused; before any SetPSK, Time is MinValue, so this check fails.
			if (DateTime.Now - Time > TimeSpan.FromMinutes(5)) return false;
			psk = PSK;
			return true;
		}
		public void SetPSK(string psk)
		{
			PSK = psk;
			Time = DateTime.Now;
        }
	 
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyname));
            }
        }
    }
}
