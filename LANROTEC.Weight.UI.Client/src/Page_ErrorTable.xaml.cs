/*
 * Lists warning records from the window shared through TDGage.Current instead of building its own,
 * so this page creates no buffer and disposes nothing when it is left. From here the user can open
 * the newest-records page or reset the warning service.
 */
using System.Windows;
using System.Windows.Controls;
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.Common;
using LANROTEC.ControlLibrary;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace LANROTEC.Weight.UI.Client
{
    /// <summary>
    /// Page_ErrorTable.xaml 的交互逻辑
    /// </summary>
    public partial class Page_ErrorTable : Page
    {
        WarningServiceClient mWarningService;
        BufferWindow<LanrotecData_WarningHistory> mWindow;

        public Page_ErrorTable()
        {
            InitializeComponent();
            Init();
        }

        void Init()
        {

            mWarningService = TDGage.Current.mWarningService;
            mWindow = TDGage.Current.mWarningReasonWindow;


            // The grid binds straight to the window's Record collection rather than through a
            // DataContext.
            gridFlows.ItemsSource = mWindow.Record;
        }

        void button_back_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
        /// <summary>
        /// 刷新至最新页面
        /// </summary>
        void button_newest_click(object sender, RoutedEventArgs e)
        {
            // Uses the navigation service stored in the application properties; if that entry is
            // missing or of another type, the cast yields null and the click does nothing.
            NavigationService navService = Application.Current.Properties["NavigationService"] as NavigationService;
            if (navService != null)
            {
                Page_ErrorNewestTable page = new Page_ErrorNewestTable();
                navService.Navigate(page);
            }
        }
        /// <summary>
        /// 重置记录
        /// </summary>
        void button_reset_click(object sender, RoutedEventArgs e)
        {
            mWarningService.Reset();
        }
    }
}
