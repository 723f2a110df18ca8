/*
 * Main screen: it shows the gage's dynamic area, summary panels bound to three server service
 * clients, and a configurable layout of graph modules, and it navigates to the other pages and
 * dialogs. Init runs its setup as four separate dispatcher invocations, each advancing the shared
 * LoadingProgress, with short sleeps between them. Order matters: the clients are created before
 * their panels are bound, the graph modules are registered before the layout manager is
 * initialised, and modules are loaded only after that. Once setup is done, a change of controller
 * state selects the tab configured for that state.
 */
namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
	using LANROTEC.ControlLibrary;
	using LANROTEC.Thick.Base.Common;
	using LANROTEC.Thick.Blowing.Client;
	using LANROTEC.Thick.Blowing.IService;
	using LANROTEC.Thick.Blowing.UI.Fix.Client.UIModule;
	using FObjBase;
	using System;
	using System.ComponentModel;

	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using LANROTEC.UI.Module;
	using ThickTcpUiInWindow;
	using ThickTcpUiInWindow.MainEdit;
	using ThickTcpUiInWindow.UIModule;

	public partial class Page_Main : Page, INotifyPropertyChanged
	{
		private LANROTECLayout mLayout;
		private LANROTECLayoutManager mManager;
		private TDGage gage;
		private BlowingFixProfileServiceClient mProfile;
		private BlowingFixServiceClient mRenZiJiaService;
		private BlowingDetectServiceClient mBDetect;

		public Page_Main()
		{
			this.InitializeComponent();
		}

		public void Init(TDGage gage)
		{
			// The loading indicator is read from application properties, so it must be stored
			// under this key before Init runs. Progress rises by 10 per step and is set to 100 at
			// the end.
			LoadingProgress lp = Application.Current.Properties["LoadingProgress"] as LoadingProgress;
			Application.Current.Dispatcher.Invoke(new Action(delegate
			{
				this.gage = gage;
				this.stackpanel_dynarea.DataContext = gage.mDynArea;
				this.Init_Border_Blowing();
				this.Init_Border_Profile();
				lp.Progress += 10;
			}));
			Thread.Sleep(10);
			Application.Current.Dispatcher.Invoke(new Action(delegate
			{
				this.mLayout = new LANROTECLayout();
				this.mLayout.Load();
				this.grid_layout.DataContext = this.mLayout;
				this.mManager = new LANROTECLayoutManager();
				// Each graph module is registered under its own key and marked as a graph
				// component before mManager.Init runs.
				this.mManager.myUIModules.Add("scangraph", new LANROTEC.UI.Module.UIModuleInfo
				{
					UIModule = new UIModule_ScanGraph(),
					Param = new LANROTEC.UI.Module.UIModuleParam
					{
						IsGraphCompnonent = true
					}
				});
				this.mManager.myUIModules.Add("trendgraph", new LANROTEC.UI.Module.UIModuleInfo
				{
					UIModule = new UIModule_TrendGraph(),
					Param = new LANROTEC.UI.Module.UIModuleParam
					{
						IsGraphCompnonent = true
					}
				});
				this.mManager.myUIModules.Add("fixgraph", new LANROTEC.UI.Module.UIModuleInfo
				{
					UIModule = new ThickTcpUiInWindow.UIModule.UIModule_FixGraph(),
					Param = new LANROTEC.UI.Module.UIModuleParam
					{
						IsGraphCompnonent = true
					}
				});
				this.mManager.myUIModules.Add("scangraph2", new LANROTEC.UI.Module.UIModuleInfo
				{
					UIModule = new UIModule_ScanGraph2(),
					Param = new LANROTEC.UI.Module.UIModuleParam
					{
						IsGraphCompnonent = true
					}
				});
				this.mManager.myUIModules.Add("trendgraphcircular", new LANROTEC.UI.Module.UIModuleInfo
				{
					UIModule = new UIModule_ScanGraphCircular(),
					Param = new LANROTEC.UI.Module.UIModuleParam
					{
						IsGraphCompnonent = true
					}
				});
				this.mManager.Init(this.tabControl1, this.stackpanel_dynarea, this.stackpanel_menu, this.mLayout);
				lp.Progress += 10;
			}));
			Thread.Sleep(10);
			Application.Current.Dispatcher.Invoke(new Action(delegate
			{
				// LoadModule runs in its own step, after mManager.Init has been given the tab
				// control, panels and layout.
				this.mManager.LoadModule();
				lp.Progress += 10;
			}));
			Thread.Sleep(10);
			Application.Current.Dispatcher.Invoke(new Action(delegate
			{
				this.gage.mDynArea.PropertyChanged += delegate(object s, PropertyChangedEventArgs e)
				{
					DynArea dynArea = s as DynArea;
					// Finds the layout entry whose ControllerState text equals the new state's
					// ToString(). Its No selects a tab only if it is in range, so No 3 with three
					// tabs does nothing, and no match leaves the selection unchanged.
					if (e.PropertyName == "ControllerState")
					{
						ControllerStateTabItem controllerStateTabItem = this.mLayout.ControllerStates.Find((ControllerStateTabItem _st) => _st.ControllerState == dynArea.ControllerState.ToString());
						if (controllerStateTabItem != null && controllerStateTabItem.No >= 0 && controllerStateTabItem.No < this.tabControl1.Items.Count)
						{
							this.tabControl1.SelectedIndex = controllerStateTabItem.No;
						}
					}
				};
				lp.Progress = 100;
			}));
			Thread.Sleep(10);
		}

		private void Init_Border_Profile()
		{
			this.mProfile = new BlowingFixProfileServiceClient();
			// The profile client gets its own connection to the server endpoint from the system
			// parameters, and only its Param object is bound.
			FObjSys.Current.Connect_to_Another_OBJSys(this.gage.mSysParam.ServerIPEP, new uint[1]
			{
				this.mProfile.ID
			});
			this.Border_Profile.DataContext = this.mProfile.Param;
		}

		private void Init_Border_Blowing()
		{
			this.mRenZiJiaService = new BlowingFixServiceClient();
			this.mBDetect = new BlowingDetectServiceClient();
			// These clients belong to this page; Page_Blowing creates and connects its own
			// separate ones when opened.
			FObjSys.Current.Connect_to_Another_OBJSys(this.gage.mSysParam.ServerIPEP, new uint[2]
			{
				this.mRenZiJiaService.ID,
				this.mBDetect.ID
			});
			this.Border_Blowing.DataContext = this.mRenZiJiaService;
			this.border_bDetect.DataContext = this.mBDetect;
			this.Border_Width.DataContext = this.mBDetect;
		}

		private void button_sysparam_click(object sender, RoutedEventArgs e)
		{
			// When menu entries are present, the layout switches to its menu-select view;
			// otherwise this falls back to navigating to Page_Menu.
			if (this.stackpanel_menu.Children.Count > 0)
			{
				this.mLayout.IsInMenuSelect = true;
			}
			else
			{
				this.button_menu_click(sender, e);
			}
		}

		private void button_backmenu_click(object sender, RoutedEventArgs e)
		{
			this.mLayout.IsInMenuSelect = false;
		}

		/// <summary>
		/// Each navigation builds a new page and initialises it with the gage or the server
		/// endpoint before navigating.
		/// </summary>
		private void button_menu_click(object sender, RoutedEventArgs e)
		{
			Page_Menu page_Menu = new Page_Menu();
			page_Menu.Init(this.gage);
			base.NavigationService.Navigate(page_Menu);
		}

		private void button_profile_click(object sender, RoutedEventArgs e)
		{
			Page_ProfileBlowing page_ProfileBlowing = new Page_ProfileBlowing();
			page_ProfileBlowing.Init(this.gage.mSysParam.ServerIPEP);
			base.NavigationService.Navigate(page_ProfileBlowing);
		}

		private void button_custom_click(object sender, RoutedEventArgs e)
		{
			Page_Custom page_Custom = new Page_Custom();
			page_Custom.Init(this.gage);
			base.NavigationService.Navigate(page_Custom);
		}

		private void Border_AD_Click(object sender, RoutedEventArgs e)
		{
		}

		private void Border_Blowing_Click(object sender, RoutedEventArgs e)
		{
			Page_Blowing page_Blowing = new Page_Blowing();
			page_Blowing.Init(this.gage.mSysParam.ServerIPEP);
			base.NavigationService.Navigate(page_Blowing);
		}

		private void Border_QuaviVo_Click(object sender, RoutedEventArgs e)
		{
			Window_QuaviVoAccess window_QuaviVoAccess = new Window_QuaviVoAccess();
			window_QuaviVoAccess.Init(this.gage.mSysParam.ServerIPEP);
			// The QuaviVo dialog is owned by this page's window and shown modally.
			window_QuaviVoAccess.Owner = COMMON.GetWindow(this);
			window_QuaviVoAccess.ShowDialog();
		}

		private void Border_IO_Click(object sender, RoutedEventArgs e)
		{
			Window_IOTip window_IOTip = new Window_IOTip();
			window_IOTip.ShowDialog();
		}

		/// <summary>
		/// EPC start and stop go straight to the fix client with no confirmation or validation.
		/// </summary>
		private void button_epc_start_click(object sender, RoutedEventArgs e)
		{
			this.mRenZiJiaService.EPCStart();
		}

		private void button_epc_stop_click(object sender, RoutedEventArgs e)
		{
			this.mRenZiJiaService.EPCStop();
		}

		private void button_option_click(object sender, RoutedEventArgs e)
		{
			Page_MainEdit page_MainEdit = new Page_MainEdit();
			page_MainEdit.Init(this.mManager);
			base.NavigationService.Navigate(page_MainEdit);
		}

		protected void NotifyPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
