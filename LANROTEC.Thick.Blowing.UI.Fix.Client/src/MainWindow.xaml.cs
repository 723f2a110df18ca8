namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
	using FObjBase;
	using LANROTEC.Thick.Base.Client;
	using System;
	using System.Threading;
	using System.Windows;
	using ThickTcpUiInWindow;
	using ThickTcpUiInWindow.UIModule;

	/// <summary>
	/// The program's window: builds the gauge, publishes what the screens read from
	/// Application.Current.Properties, shows the loading page and then the main page.
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			this.InitializeComponent();

			LANROTECLayout layout = new LANROTECLayout();
			this.Left = layout.Left;
			this.Top = layout.Top;
			this.Width = layout.Width;
			this.Height = layout.Height;
			this.WindowState = layout.WindowState;

			// The poll loop, and so every FObj service, runs on this window's thread.
			PollModule.Current.Start();
			TDGage gage = new TDGage();
			PasswordService password = new PasswordService();
			FObjSys.Current.Connect_to_Another_OBJSys(gage.mSysParam.ServerIPEP, password.ID);
			LoadingProgress loadingProgress = new LoadingProgress();
			Application.Current.Properties["Gage"] = gage;
			Application.Current.Properties["Password"] = password;
			Application.Current.Properties["LoadingProgress"] = loadingProgress;
			Application.Current.Properties["NavigationService"] = this.frame.NavigationService;

			this.frame.Navigate(new Page_Loading { DataContext = loadingProgress });
			Page_Main page_Main = new Page_Main();
			// The loading page leaves the journal, so Back never returns to it.
			this.frame.Navigated += (s, e) =>
			{
				if (e.Content == page_Main)
					this.frame.RemoveBackEntry();
			};
			// Init hands its stages to this thread, which draws the loading page in between.
			new Thread(() =>
			{
				page_Main.Init(gage);
				this.Dispatcher.BeginInvoke(new Action(() => this.frame.Navigate(page_Main)));
			}).Start();
		}
	}
}
