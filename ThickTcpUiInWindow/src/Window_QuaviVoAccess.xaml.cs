/*
 * Edits an 8-byte access value for a remote QuaviVo service and shows the code that comes back
 * with it. Init must connect the service before the window loads. Loading fetches the current
 * access information, and applying sends the edited access bytes. Both replies update Access and
 * Code, which notify the bindings.
 */
using System;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;

using System.Net;

using LANROTEC.ControlLibrary;
using LANROTEC.Thick.Base;
using LANROTEC.Thick.Base.Client;
using LANROTEC.Thick.Base.Common;

namespace ThickTcpUiInWindow
{
	/// <summary>
	/// Window_QuaviVoAccess.xaml 的交互逻辑
	/// </summary>
	public partial class Window_QuaviVoAccess : WindowBigClose , INotifyPropertyChanged
	{
		/// <summary>
		/// Object.Equals compares arrays by reference, so assigning a new array with the same bytes
		/// still raises a change.
		/// </summary>
		public byte[] Access
		{
			get { return access; }
            set
            {
                if (System.Object.Equals(access, value))
                {
                    return;
                }
                access = value;
                NotifyPropertyChanged("Access");
            }
        }
        public byte[] Code
        {
            get { return code; }
            set
            {
                if (System.Object.Equals(code, value))
                {
                    return;
                }
                code = value;
                NotifyPropertyChanged("Code");
            }
        }

		QuaviVoService mQuaviVoService = null;
		/// <summary>
		/// Placeholder arrays shown until the GetAccessInfo reply replaces both.
		/// </summary>
		byte[] access = new byte[8];
		byte[] code = new byte[7];


		public Window_QuaviVoAccess()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Rejects anything but exactly 8 bytes before calling the service. The wait tip is shown
		/// right after sending, and the reply callback later overwrites both properties with the
		/// server's values before reporting the result; result values other than the three handled
		/// show no tip.
		/// </summary>
		private void button_apply_Click(object sender, RoutedEventArgs e)
		{
			if(Access == null || Access.Length != 8)
			{
				Window_Tip.Show("错误", "长度不对，需要 8位 byte!!", TimeSpan.FromSeconds(2));
				return;
			}
			if (mQuaviVoService == null) return;

			mQuaviVoService.SetAccess(Access, (object AsyncState, object retData) =>
				{
					AccessInfo info = (AccessInfo)retData;
					Access = info.access;
					Code = info.code;
					switch (info.ret)
					{
						case AREA_ERR.NO_ERR:
							Window_Tip.Show("成功", "设置成功！！" , TimeSpan.FromSeconds(2));
							break;
						case AREA_ERR.DUP_ACCESS:
							Window_Tip.Show("错误", "授权码重复！！", TimeSpan.FromSeconds(2));
							break;
						case AREA_ERR.ERR_ACCESS:
							Window_Tip.Show("错误", "授权码不正确！！", TimeSpan.FromSeconds(2));
							break;
					}
				}, null);
			Window_Tip.Show("通知", "请等待。。。。。。", TimeSpan.FromSeconds(2));
		}


		public void Init(System.Net.IPEndPoint serverep)
		{
			mQuaviVoService = new QuaviVoService();
			FObjBase.FObjSys.Current.Connect_to_Another_OBJSys(serverep, mQuaviVoService.ID);
		}
		/// <summary>
		/// Needs Init first, since mQuaviVoService is used here without a null check.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.DataContext = this;
			mQuaviVoService.GetAccessInfo((object AsyncState, object retData) =>
				{
					AccessInfo info = (AccessInfo)retData;
					Access = info.access;
					Code = info.code;
				}, null);
		}

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			mQuaviVoService.Dispose();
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
