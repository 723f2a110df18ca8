/*
 * Page for the warning system settings. Init creates a WarningService, connects it to the server
 * by its ID and makes it the page DataContext. Init must run before any button click or unload,
 * since all of them use that service. Apply needs a level1 password and shows a two-second tip,
 * Reset calls the service with no password check, and unloading disposes the service.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LANROTEC.Thick.Base.Client;
using LANROTEC.Thick.Base.IService;
using LANROTEC.ControlLibrary;

namespace ThickTcpUiInWindow
{
    public partial class Page_WarningSystem : Page
    {
        WarningService mWarningService ;
        public Page_WarningSystem()
        {
            InitializeComponent();
        }

        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            // Only an authorized level1 user gets the settings applied. A refused check does
            // nothing.
            if(Window_Password.Authorize(WINDOW_PASSWORD_USERLEVEL.level1))
            {
                mWarningService.Apply();
                Window_Tip.Show("应用成功",null, TimeSpan.FromSeconds(2));
            }
        }

        public void Init(System.Net.IPEndPoint serverep)
        {
            mWarningService = new WarningService();
            FObjBase.FObjSys.Current.Connect_to_Another_OBJSys(serverep, mWarningService.ID);
            this.DataContext = mWarningService;
        }


      

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Disposes the service created in Init. If Init never ran, the field is still null.
            mWarningService.Dispose();
        }


        private void button_reset_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Apply, Reset runs without a password prompt.
            mWarningService.Reset();
        }

        private void button_access_Click(object sender, RoutedEventArgs e)
        {


        }



    }
}
