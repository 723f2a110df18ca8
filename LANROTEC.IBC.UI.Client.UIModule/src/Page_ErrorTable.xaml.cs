/*
 * Warning-reason page that reuses the warning service and reason window held by TDGage.Current
 * instead of making its own, so the grid shows the shared window's Record list.
 */
using System.Windows;
using System.Windows.Controls;
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.Common;

namespace LANROTEC.IBC.UI.Client.UIModule
{
    /// <summary>
    /// Page_ErrorTable.xaml 的交互逻辑: the IBC warning reasons, from the shared window of
    /// TDGage.Current.
    /// </summary>
    public partial class Page_ErrorTable : Page
    {
        WarningServiceClient mWarningService;
        BufferWindow<LanrotecData_WarningHistory> mWindow;

        public Page_ErrorTable()
        {
            InitializeComponent();
            mWarningService = TDGage.Current.mWarningService;
            mWindow = TDGage.Current.mWarningReasonWindow;
            gridFlows.ItemsSource = mWindow.Record;
        }

        void button_back_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        /// <summary>
        /// 重置记录
        /// </summary>
        void button_reset_click(object sender, RoutedEventArgs e)
        {
            // This only asks the service to reset. The grid changes when the shared window's
            // Record changes.
            mWarningService.Reset();
        }
    }
}
