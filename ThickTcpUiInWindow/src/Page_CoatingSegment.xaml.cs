/*
 * Page for editing and applying coating segment settings through a CoatingSegmentService connected
 * to the server in Init. It can navigate to a profile sub-page that shares the same service. A
 * flag keeps the service from being disposed while that sub-page is open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LANROTEC.Thick.Base.Client;
using LANROTEC.ControlLibrary;

namespace ThickTcpUiInWindow
{
    public partial class Page_CoatingSegment : Page
    {
        CoatingSegmentService mCoatingSegmentService;
        /// <summary>
        /// True while the profile sub-page is using the shared service; stops Page_Unloaded from
        /// disposing it.
        /// </summary>
        bool NeedKeepContext = false;

        public Page_CoatingSegment()
        {
            InitializeComponent();
        }

        private void button_profile_Click(object sender, RoutedEventArgs e)
        {
            Page_CoatingSegmentProfile page = new Page_CoatingSegmentProfile();

            page.Init(mCoatingSegmentService);

            // Set before navigating, because navigation unloads this page and would otherwise
            // dispose the service the profile page now holds.
            NeedKeepContext = true;
            NavigationService.Navigate(page);
        }

        public void Init(System.Net.IPEndPoint serverep)
        {
            mCoatingSegmentService = new CoatingSegmentService();

            FObjBase.FObjSys.Current.Connect_to_Another_OBJSys(serverep,
                mCoatingSegmentService.ID);

            this.DataContext = mCoatingSegmentService;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (NeedKeepContext)
            {
                // Returning from the profile page clears the flag, so a later unload disposes the
                // service again.
                NeedKeepContext = false;
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if(!NeedKeepContext) mCoatingSegmentService.Dispose();
        }

        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            mCoatingSegmentService.Apply();
            Window_Tip.Show("应用 & 保存成功", null, TimeSpan.FromSeconds(2));
        }
    }
}
