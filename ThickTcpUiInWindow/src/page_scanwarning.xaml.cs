/*
 * Page for the scan warning settings. Init creates a ScanWarningService, connects it to the server
 * and binds it as the page DataContext, so Init must run before the page unloads. Apply sends the
 * settings only after a level1 password check, then shows a short tip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LANROTEC.Thick.Base.Client;
using LANROTEC.ControlLibrary;

namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Page_ScanWarning.xaml 的交互逻辑
    /// </summary>
    public partial class Page_ScanWarning : Page
    {
        ScanWarningService mScanWarningService;
        public Page_ScanWarning()
        {
            InitializeComponent();            
        }

        public void Init(System.Net.IPEndPoint serverep)
        {
            mScanWarningService = new ScanWarningService();
            // Connects by the service ID, and binding follows so the page shows the service's
            // values.
            FObjBase.FObjSys.Current.Connect_to_Another_OBJSys(serverep, mScanWarningService.ID);
            this.DataContext = mScanWarningService;
        }



        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Disposes the service created in Init. Without Init, mScanWarningService is still
            // null here.
            mScanWarningService.Dispose();
        }



        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            // If the check fails, nothing is applied and no tip is shown.
            if (Window_Password.Authorize(WINDOW_PASSWORD_USERLEVEL.level1))
            {
                mScanWarningService.Apply();
                // The confirmation tip closes itself after two seconds.
                Window_Tip.Show("应用成功", null, TimeSpan.FromSeconds(2));
            }
        }
    }
}
