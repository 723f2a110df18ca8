/*
 * Page showing the warning history a window at a time, built over the warning service's
 * NewestList. The BufferWindow is the grid's data context, and the previous, next and newest
 * buttons only move that window. The clear button calls Reset on the service only after the user
 * confirms the prompt, then shows a brief tip. Init runs from the constructor, so creating the
 * page is enough to set it up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using LANROTEC.FeedbackRenZiJia.Common;
using FObjBase;
using Misc;
using LANROTEC.ControlLibrary;
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.Common;

namespace LANROTEC.FeedbackRenZiJia.UI.Client
{
    /// <summary>
    /// Page_ErrorNewestTable.xaml 的交互逻辑
    /// </summary>
    public partial class Page_ErrorNewestTable : Page
    {
        LANROTEC.OBJComponents.Client.WarningServiceClient mWarningService;
        BufferWindow<LanrotecData_WarningHistory> mWindow;
        public Page_ErrorNewestTable()
        {
            InitializeComponent();

            Init();
        }

        private void Init()
        {
            mWarningService = TDGage.Current.mWarningService;
            // A new window is created for each page instance, so its position is not shared with
            // other pages.
            mWindow = new BufferWindow<LANROTEC.OBJComponents.Common.LanrotecData_WarningHistory>(mWarningService.NewestList, 30);
            grid_window.DataContext = mWindow;
        }

        private void button_back_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void button_clear_click(object sender, RoutedEventArgs e)
        {
            if (MyMessageBox.Show( "确定是否清空全部历史数据?") == true)
            {
                // Reset runs only when the dialog returns true; any other result leaves the
                // history untouched.
                mWarningService.Reset();
                Window_Tip.Show("成功", "清除完毕!", TimeSpan.FromSeconds(2));
            }
        }

        private void button_prepage_Click(object sender, RoutedEventArgs e)
        {
            mWindow.MovePrePage();
        }

        private void button_nextpage_Click(object sender, RoutedEventArgs e)
        {
            mWindow.MoveNextPage();
        }

        private void button_newest_Click(object sender, RoutedEventArgs e)
        {
            mWindow.MoveNewest();
        }

    }
}
