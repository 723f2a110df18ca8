/*
 * Code-behind for the main edit page: Init stores the layout manager, and each button passes that
 * same manager to the page or window it opens, so Init must run before any button is used.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ThickTcpUiInWindow;
using ThickTcpUiInWindow.UIModule;
using LANROTEC.UI.Module;
using LANROTEC.ControlLibrary;


namespace ThickTcpUiInWindow.MainEdit
{
    /// <summary>
    /// Page_MainEdit.xaml 的交互逻辑
    /// </summary>
    public partial class Page_MainEdit : Page
    {
        //总管理器
        LANROTEC.UI.Module.LANROTECLayoutManager mManager;


        public Page_MainEdit()
        {
            InitializeComponent();
        }


        public void Init(LANROTEC.UI.Module.LANROTECLayoutManager manager)
        {
            this.mManager = manager;
        }

        /// <summary>
        /// Navigates this page's host to the dynamic-area editor, which keeps this page in the
        /// navigation journal.
        /// </summary>
        private void button_dynarea_Click(object sender, RoutedEventArgs e)
        {
            Page_MainEditDynArea page = new Page_MainEditDynArea();
            page.Init(mManager);
            this.NavigationService.Navigate(page);

        }

        private void button_graph_Click(object sender, RoutedEventArgs e)
        {
            Page_MainEditGraph page = new Page_MainEditGraph();
            page.Init(mManager);
            this.NavigationService.Navigate(page);
        }

        private void button_setting_Click(object sender, RoutedEventArgs e)
        {
            Window_MainSet win = new Window_MainSet();
            win.Init(mManager);
            // The dialog is owned by the window COMMON.GetWindow returns for this page, and
            // ShowDialog blocks here until it closes.
            win.Owner = COMMON.GetWindow(this);
            win.ShowDialog();
        }



    }
}
