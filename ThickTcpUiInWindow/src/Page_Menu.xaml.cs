/*
 * Each button builds a new page or window on every click and gives it the server endpoint from the
 * gauge's system parameters. Some also get the gauge's own objects. The button then navigates this
 * page's host or opens a modal dialog owned by the page's window. Init must come before any click,
 * since ServerIPEP reads gage. The endpoint is read at click time, so the current server address
 * is used.
 */
using System.Net;
using System.Windows;
using System.Windows.Controls;
using FObjBase;
using LANROTEC.ControlLibrary;
using LANROTEC.Thick.Base.Client;
using LANROTEC.Thick.Base.OBJ_INTERFACE;

namespace ThickTcpUiInWindow
{
    /// <summary>
    /// The gauge menu: one button for each settings page and window, each connected to the
    /// gauge's server.
    /// </summary>
    public partial class Page_Menu : Page
    {
        /// <summary>
        /// Set by Init; every button reads it.
        /// </summary>
        TDGage gage;

        public Page_Menu()
        {
            InitializeComponent();
        }

        public void Init(TDGage gage)
        {
            this.gage = gage;
        }

        IPEndPoint ServerIPEP
        {
            // Read on each use rather than cached.
            get { return gage.mSysParam.ServerIPEP; }
        }

        private void button_initparam_Click(object sender, RoutedEventArgs e)
        {
            Page_Initparam p = new Page_Initparam();
            p.Init(ServerIPEP);
            // NavigationService is null when the page is not hosted in a frame or navigation
            // window.
            NavigationService.Navigate(p);
        }

        private void button_sample_Click(object sender, RoutedEventArgs e)
        {
            Page_GetSample p = new Page_GetSample();
            p.Init(ServerIPEP);
            NavigationService.Navigate(p);
        }

        private void button_curve_Click(object sender, RoutedEventArgs e)
        {
            Page_Curve p = new Page_Curve();
            p.Init(ServerIPEP);
            NavigationService.Navigate(p);
        }

        private void button_curvemodify_Click(object sender, RoutedEventArgs e)
        {
            Page_CurveModify p = new Page_CurveModify();
            p.Init(ServerIPEP);
            NavigationService.Navigate(p);
        }

        private void button_bordersearch_Click(object sender, RoutedEventArgs e)
        {
            Page_BorderSearch p = new Page_BorderSearch();
            p.Init(ServerIPEP);
            NavigationService.Navigate(p);
        }

        private void button_scancorr_Click(object sender, RoutedEventArgs e)
        {
            Page_ScanCorr p = new Page_ScanCorr();
            p.Init(ServerIPEP);
            NavigationService.Navigate(p);
        }

        private void button_grid_Click(object sender, RoutedEventArgs e)
        {
            Page_Grid p = new Page_Grid();
            // Besides the endpoint, the grid page gets the gauge's dyn area and its gauge and
            // init-param services, and so works with the gauge's own objects.
            p.Init(ServerIPEP, gage.mDynAreaService.mDynArea, gage.mTDGageService, gage.mInitParamService);
            NavigationService.Navigate(p);
        }

        private void button_profile_Click(object sender, RoutedEventArgs e)
        {
            Page_Profile p = new Page_Profile();
            p.Init(ServerIPEP);
            NavigationService.Navigate(p);
        }

        private void button_profileplastic_Click(object sender, RoutedEventArgs e)
        {
            Page_ProfilePlastic p = new Page_ProfilePlastic();
            p.Init(ServerIPEP);
            NavigationService.Navigate(p);
        }

        private void button_reject_Click(object sender, RoutedEventArgs e)
        {
            Page_Reject p = new Page_Reject();
            p.Init(ServerIPEP);
            NavigationService.Navigate(p);
        }

        private void button_warningsystem_Click(object sender, RoutedEventArgs e)
        {
            Page_WarningSystem p = new Page_WarningSystem();
            p.Init(ServerIPEP);
            NavigationService.Navigate(p);
        }

        private void button_scanwarning_Click(object sender, RoutedEventArgs e)
        {
            Page_ScanWarning p = new Page_ScanWarning();
            p.Init(ServerIPEP);
            NavigationService.Navigate(p);
        }

        private void button_coatingsegment_Click(object sender, RoutedEventArgs e)
        {
            Page_CoatingSegment p = new Page_CoatingSegment();
            p.Init(ServerIPEP);
            NavigationService.Navigate(p);
        }

        private void button_quavivo_Click(object sender, RoutedEventArgs e)
        {
            Page_QuaviVo p = new Page_QuaviVo();
            // As with the grid page, the dyn area and gauge service are the gauge's own.
            p.Init(ServerIPEP, gage.mDynAreaService.mDynArea, gage.mTDGageService);
            NavigationService.Navigate(p);
        }

        private void button_dynareaalarm_Click(object sender, RoutedEventArgs e)
        {
            // The dyn-area alarm and fix-analysis pages get no Init and so no endpoint from here.
            NavigationService.Navigate(new Page_DynAreaAlarm());
        }

        private void button_fixanalyse_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Page_FixAnalyse());
        }

        private void button_remotehistory_Click(object sender, RoutedEventArgs e)
        {
            Window_RemoteHistory w = new Window_RemoteHistory();
            // The window is given the remote-history object id and Window_HistoryScan2 as the type
            // of window to read downloaded files with.
            w.Init(ServerIPEP, OBJ_INTERFACE_ID.REMOTEHISTORY_ID, typeof(Window_HistoryScan2));
            // With Owner set, the modal dialog stays over this window, and ShowDialog blocks until
            // it closes.
            w.Owner = COMMON.GetWindow(this);
            w.ShowDialog();
        }

        private void button_passwordedit_Click(object sender, RoutedEventArgs e)
        {
            Window_PasswordEdit w = new Window_PasswordEdit();
            w.Init(ServerIPEP);
            w.Owner = COMMON.GetWindow(this);
            w.ShowDialog();
        }

        private void button_boltcreate_Click(object sender, RoutedEventArgs e)
        {
            // A fresh bolt-map service is made per click and connected to the server by its ID.
            BoltMapService boltmap = new BoltMapService();
            FObjSys.Current.Connect_to_Another_OBJSys(ServerIPEP, boltmap.ID);
            Window_BoltCreate w = new Window_BoltCreate();
            w.Init(boltmap, gage.mInitParamService);
            w.Owner = COMMON.GetWindow(this);
            w.ShowDialog();
            // Disposal runs only after the blocking dialog has closed, so the window uses the
            // service for its whole life.
            boltmap.Dispose();
        }
    }
}
