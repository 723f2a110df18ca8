/*
 * Page listing warning reasons from the shared mWarningReasonWindow held by TDGage.Current, so its
 * contents persist across page instances. The newest button opens Page_ErrorNewestTable through
 * the NavigationService stored in the application's Properties. The reset button clears the
 * warning service at once, with no confirmation prompt.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using LANROTEC.FeedbackRenZiJia.Common;
using FObjBase;
using Misc;
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.Common;

namespace LANROTEC.FeedbackRenZiJia.UI.Client
{
    /// <summary>
    /// Page_ErrorTable.xaml 的交互逻辑
    /// </summary>
    public partial class Page_ErrorTable : Page
    {
        LANROTEC.OBJComponents.Client.WarningServiceClient mWarningService;
        BufferWindow<LanrotecData_WarningHistory> mWindow;
        public Page_ErrorTable()
        {
            InitializeComponent();

            Init();
        }

        private void Init()
        {
            mWarningService = TDGage.Current.mWarningService;
            // This is the shared instance, not a new BufferWindow, and the grid binds directly to
            // its Record collection.
            mWindow = TDGage.Current.mWarningReasonWindow;
            
            gridFlows.ItemsSource = mWindow.Record;
        }

        private void button_back_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void button_newest_click(object sender, RoutedEventArgs e)
        {
            var t = System.Windows.Application.Current.Properties["NavigationService"] as NavigationService;
            // When no NavigationService has been stored under that key, the click does nothing.
            if (t != null)
            {
                var newPage = new Page_ErrorNewestTable();
                t.Navigate(newPage);
            }
        }

        private void button_reset_click(object sender, RoutedEventArgs e)
        {
            mWarningService.Reset();
        }
    }
}
