/*
 * Shows the newest warning-history records page by page, through a BufferWindow laid over the
 * warning service's NewestList. The window's page size starts at SysParam.Current.WindowSize and
 * then follows that setting through a one-way binding. The paging buttons only move the window,
 * while the clear button empties the underlying list after the user confirms.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.Common;
using System.Windows.Navigation;
using LANROTEC.ControlLibrary;

namespace LANROTEC.Weight.UI.Client
{
    /// <summary>
    /// Page_ErrorNewestTable.xaml 的交互逻辑
    /// </summary>
    public partial class Page_ErrorNewestTable : Page
    {
        WarningServiceClient mWarningService;
        BufferWindow<LanrotecData_WarningHistory> mWindow;

        public Page_ErrorNewestTable()
        {
            InitializeComponent();
            Init();
        }

        void Init()
        {

            mWarningService = TDGage.Current.mWarningService;
            mWindow = new BufferWindow<LanrotecData_WarningHistory>(mWarningService.NewestList, SysParam.Current.WindowSize);
            // One-way from SysParam to the window, so changing the system setting resizes this
            // page's window, while setting Size on the window never writes back to SysParam.
            Misc.BindingOperations.SetBinding(SysParam.Current, "WindowSize", mWindow, "Size", Misc.BindingOperations.BindingMode.OneWay);
            
            // Bindings declared under grid_window take the window as their source.
            grid_window.DataContext = mWindow;
        }

        void button_back_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        void button_clear_click(object sender, RoutedEventArgs e)
        {
            if (MyMessageBox.Show("确定是否清空全部历史数据?") == true)
            {
                // Runs only when the dialog returns true, and clears the service's NewestList
                // itself, not just this page's view of it.
                mWarningService.NewestList.Reset();
                Window_Tip.Show("成功", "清除完毕!", TimeSpan.FromSeconds(2));
            }


        }
        void button_prepage_Click(object sender, RoutedEventArgs e)
        {
            mWindow.MovePrePage();
        }

        void button_nextpage_Click(object sender, RoutedEventArgs e)
        {
            mWindow.MoveNextPage();
        }
        void button_newest_Click(object sender, RoutedEventArgs e)
        {
            mWindow.MoveNewest();
        }


    }
}
