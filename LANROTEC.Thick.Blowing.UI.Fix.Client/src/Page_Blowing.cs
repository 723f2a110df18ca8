/*
 * Lets an operator view and edit the parameters of two server-side services, check them against
 * fixed ranges, apply them, and download a sign list. Init creates both service clients, connects
 * them to the given endpoint through FObjSys, and binds parts of the page to them. It must run
 * before the page unloads, because Page_Unloaded disposes those clients. The fix client's Map is
 * copied into mBoltMap on Init and again whenever the client raises a change for Map, so the map
 * grid follows the server. The page itself is the data context for the sign-range panel and the
 * download button, which bind to its notifying properties.
 */
namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
	using LANROTEC.ControlLibrary;
	using LANROTEC.Thick.Blowing.Client;
	using LANROTEC.Thick.Blowing.IService;
	using FObjBase;
	using System;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Linq;
	using System.Net;
	using System.Windows;
	using System.Windows.Controls;
	using ThickTcpUiInWindow;

	public partial class Page_Blowing : Page, INotifyPropertyChanged
	{
		private BlowingFixServiceClient mRenZiJiaService;
		private BlowingDetectServiceClient mBDetect;
		private bool isBufListLoading;
		/// <summary>
		/// Both stay -1 until a sign list download has returned its first and last values.
		/// </summary>
		private int firstSignBM = -1;
		private int lastSignBM = -1;

		public bool IsBufListLoading
		{
			get
			{
				return this.isBufListLoading;
			}
			set
			{
				if (this.isBufListLoading == value)
				{
					return;
				}
				this.isBufListLoading = value;
				this.NotifyPropertyChanged("IsBufListLoading");
			}
		}

		public int FirstSignBM
		{
			get
			{
				return this.firstSignBM;
			}
			protected set
			{
				if (this.firstSignBM == value)
				{
					return;
				}
				this.firstSignBM = value;
				this.NotifyPropertyChanged("FirstSignBM");
			}
		}

		public int LastSignBM
		{
			get
			{
				return this.lastSignBM;
			}
			protected set
			{
				if (this.lastSignBM == value)
				{
					return;
				}
				this.lastSignBM = value;
				this.NotifyPropertyChanged("LastSignBM");
			}
		}

		/// <summary>
		/// Both are bound to grids, and their contents are replaced in place rather than
		/// reassigned, so the ItemsSource set in Init stays valid.
		/// </summary>
		private ObservableCollection<SignData> mSignList;
		private ObservableCollection<IService.BoltMapCell> mBoltMap;

		public Page_Blowing()
		{
			this.mSignList = new ObservableCollection<SignData>();
			this.mBoltMap = new ObservableCollection<IService.BoltMapCell>();
			this.InitializeComponent();
		}

		public void Init(IPEndPoint serverep)
		{
			this.mRenZiJiaService = new BlowingFixServiceClient();
			this.mBDetect = new BlowingDetectServiceClient();
			FObjSys.Current.Connect_to_Another_OBJSys(serverep, new uint[2]
			{
				this.mRenZiJiaService.ID,
				this.mBDetect.ID
			});
			this.grid_blowing.DataContext = this.mRenZiJiaService;
			this.grid_bDetect.DataContext = this.mBDetect;
			this.stackpanel_bmRangeCurr.DataContext = this;
			this.button_download.DataContext = this;
			this.gridFlows.ItemsSource = this.mSignList;
			this.UpdateMap();
			this.gridMap.ItemsSource = this.mBoltMap;
			this.mRenZiJiaService.PropertyChanged += this.MRenZiJiaService_PropertyChanged;
		}

		private void UpdateMap()
		{
			// Clears and refills rather than comparing entries, so every Map change rebuilds the
			// whole collection.
			this.mBoltMap.Clear();
			foreach (IService.BoltMapCell item in this.mRenZiJiaService.Map)
			{
				this.mBoltMap.Add(item);
			}
		}

		private void MRenZiJiaService_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Map")
			{
				this.UpdateMap();
			}
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
			this.mRenZiJiaService.Dispose();
			this.mBDetect.Dispose();
		}

		/// <summary>
		/// Checks each setting in a fixed order and stops at the first one out of range, returning
		/// false with that setting's label in message. Bounds are inclusive except SampleInterval,
		/// which must exceed 1 minute, so exactly 1.0 fails. AccDecTime and LimitSignTime have only
		/// upper limits.
		/// </summary>
		private bool CheckValid(out string message)
		{
			if (this.mBDetect.RAngle < 100.0 || this.mBDetect.RAngle > 360.0)
			{
				message = "旋转总角度";
				return false;
			}
			if (this.mBDetect.DefaultRPeriod.TotalMinutes < 3.0 || this.mBDetect.DefaultRPeriod.TotalMinutes > 25.0)
			{
				message = "旋转时间";
				return false;
			}
			if (this.mBDetect.RollPerimeter < 100.0 || this.mBDetect.RollPerimeter > 1000.0)
			{
				message = "辊周长";
				return false;
			}
			if (this.mBDetect.FilmLength < 0.0 || this.mBDetect.FilmLength > 100.0)
			{
				message = "膜距离";
				return false;
			}
			if (this.mBDetect.AccDecTime.TotalMilliseconds > 5000.0)
			{
				message = "加减速时间";
				return false;
			}
			if (this.mBDetect.LimitSignTime.TotalSeconds > 30.0)
			{
				message = "撞信号总时间";
				return false;
			}
			if (this.mRenZiJiaService.ChannelCnt < 20 || this.mRenZiJiaService.ChannelCnt > 160)
			{
				message = "加热通道数";
				return false;
			}
			if (this.mRenZiJiaService.BPC < 1 || this.mRenZiJiaService.BPC > 4)
			{
				message = "分区数/加热通道数";
				return false;
			}
			// The home bolt number may not exceed the total number of zones. For example, 40
			// channels with BPC 2 allows 1 to 80, which is why ChannelCnt and BPC are checked
			// first.
			if (this.mRenZiJiaService.OrgBoltNo < 1 || this.mRenZiJiaService.OrgBoltNo > this.mRenZiJiaService.ChannelCnt * this.mRenZiJiaService.BPC)
			{
				message = "复位区号";
				return false;
			}
			if (this.mRenZiJiaService.FLRange < 1.0 || this.mRenZiJiaService.FLRange > 20.0)
			{
				message = "查找范围";
				return false;
			}
			// The three timing limits below apply only to the EPCA10 type; other types skip them.
			if (this.mRenZiJiaService.EPCType == RenZiJiaFixEPCType.EPCA10)
			{
				if (this.mRenZiJiaService.SampleConsume.TotalSeconds < 1.0 || this.mRenZiJiaService.SampleConsume.TotalSeconds > 30.0)
				{
					message = "温修时间";
					return false;
				}
				if (this.mRenZiJiaService.SampleInterval.TotalMinutes <= 1.0 || this.mRenZiJiaService.SampleInterval.TotalMinutes > 120.0)
				{
					message = "温修间隔";
					return false;
				}
				if (this.mRenZiJiaService.BackEdgeWait.TotalSeconds < 1.0 || this.mRenZiJiaService.BackEdgeWait.TotalSeconds > 30.0)
				{
					message = "边界等待";
					return false;
				}
			}
			message = "成功";
			return true;
		}

		private void button_apply_click(object sender, RoutedEventArgs e)
		{
			// Both clients are applied, detect client first, only after level1 password
			// authorization and a passing CheckValid. A failed check shows the label and applies
			// nothing.
			if (Window_Password.Authorize(WINDOW_PASSWORD_USERLEVEL.level1))
			{
				if (!this.CheckValid(out string message))
				{
					Window_WarningTip.Show("参数出错", message + "异常");
				}
				else
				{
					this.mBDetect.Apply();
					this.mRenZiJiaService.Apply();
					Window_Tip.Show("应用成功", null, TimeSpan.FromSeconds(2.0));
				}
			}
		}

		private void button_cal_click(object sender, RoutedEventArgs e)
		{
			this.mRenZiJiaService.CalFilmLength();
		}

		protected void NotifyPropertyChanged(string propertyname)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void button_download_Click(object sender, RoutedEventArgs e)
		{
			// Set before the request and cleared in the callback, so bound controls can show that
			// a download is in progress.
			this.IsBufListLoading = true;
			this.mBDetect.GetSignList(delegate(object AsyncState, object retData)
			{
				GetSignListReponse getSignListReponse = retData as GetSignListReponse;
				this.IsBufListLoading = false;
				this.FirstSignBM = getSignListReponse.firstbm;
				this.LastSignBM = getSignListReponse.lastbm;
				this.mSignList.Clear();
				if (getSignListReponse.datas != null)
				{
					// Adds the returned data in reverse, so datas [a, b, c] shows as c, b, a; a
					// null datas leaves the list empty.
					for (int i = 0; i < getSignListReponse.datas.Count(); i++)
					{
						int index = getSignListReponse.datas.Count() - 1 - i;
						this.mSignList.Add(getSignListReponse.datas[index]);
					}
				}
			}, null);
		}
	}
}
