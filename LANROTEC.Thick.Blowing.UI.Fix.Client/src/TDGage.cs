namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
	using FObjBase;
	using LANROTEC.Thick.Base.Client;
	using LANROTEC.Thick.Base.Common;
	using LANROTEC.Thick.Blowing.Client;
	using LANROTEC.Thick.BulkDataModule;
	using LANROTEC.UI.OSK;
	using System.Net;
	using ThickTcpUiInWindow;

	/// <summary>
	/// The blowing gauge's client services, connected to SysParam.ServerIPEP (csysparam.xml).
	/// Build it on the UI thread: the services run on the PollModule of that thread.
	/// </summary>
	public class TDGage : ThickTcpUiInWindow.TDGage
	{
		public DynArea mDynArea;
		public BlowingFixServiceClient mRenZiJiaService;
		private BulkDataServiceClient mBulkDataService;
		private IPEndPoint mConnectedEP;

		public TDGage()
		{
			this.mSysParam = new SysParam();
			this.mSysParam.Load();
			this.ApplyOSK();
			this.mBulkDataService = new BulkDataServiceClient();
			this.mBulkDataClient = new BulkDataServiceClientAdv(this.mBulkDataService);
			this.mFixService = new FixService();
			this.mWarningService = new WarningServiceSimple();
			this.mScanWarningService = new ScanWarningService();
			this.mDynAreaService = new DynAreaService();
			this.mDynArea = this.mDynAreaService.mDynArea;
			this.mTDGageService = new TDGageService();
			this.mInitParamService = new InitParamService();
			this.mRenZiJiaService = new BlowingFixServiceClient();
			this.Connect();
		}

		private uint[] IDs
		{
			get
			{
				return new uint[] { this.mBulkDataService.ID, this.mFixService.ID, this.mWarningService.ID, this.mScanWarningService.ID,
					this.mDynAreaService.ID, this.mTDGageService.ID, this.mInitParamService.ID, this.mRenZiJiaService.ID };
			}
		}

		private void Connect()
		{
			this.mConnectedEP = this.mSysParam.ServerIPEP;
			FObjSys.Current.Connect_to_Another_OBJSys(this.mConnectedEP, this.IDs);
		}

		/// <summary>
		/// Applies the saved SysParam: the services move to the server ServerIPEP now names, and the
		/// keyboard follows its settings.
		/// </summary>
		public void Init2()
		{
			FObjSys.Current.Disconnect_to_Another_OBJSys(this.mConnectedEP, this.IDs);
			this.Connect();
			this.ApplyOSK();
		}

		/// <summary>
		/// The on-screen keyboard opens on touch when HaveOSK is set, and on a click too when
		/// HaveOSK_mouse is set.
		/// </summary>
		private void ApplyOSK()
		{
			KeyboardBehavior.Enable = this.mSysParam.HaveOSK;
			KeyboardBehavior.EnableMouseDown = this.mSysParam.HaveOSK_mouse;
		}
	}
}
