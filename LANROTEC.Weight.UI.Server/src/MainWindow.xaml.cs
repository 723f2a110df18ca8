/*
 * Titles the main window from version info, hides it behind a notify icon and starts PollModule,
 * then creates gage "Gage1" and binds its first item, PLC proxy system and first PLC to the window
 * and grids.
 */
using System.Windows.Automation.Peers;
using LANROTEC.AppHelper;
using LANROTEC.Weight.Server;
using FObjBase;

namespace LANROTEC.Weight.UI.Server
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private WindowNotifyIconHelper notifyiconhelper;

        public MainWindow()
        {
            this.InitializeComponent();
            Misc.Ver ver = new Misc.Ver();
            ver.SrcType = typeof(MainWindow);
            Title = ver.ToString();
            notifyiconhelper = new WindowNotifyIconHelper(this, Title);
            Hide();

            PollModule.Current.Start();

            mTDGage = new TDGage("Gage1");			
            this.DataContext=mTDGage.mData.Items[0];
			// The bindings below require PLCos to be a PLCProxySystem that holds at least one PLC.
			var plcos=mTDGage.mData.PLCos as LANROTEC.OBJComponents.Server.PLCProxySystem;
			this.grid_plcos.DataContext=plcos;
			this.grid_plc.DataContext=plcos.PLCs[0];
			
        }
		
		private LANROTEC.Weight.Server.TDGage mTDGage;
    }
}
