/*
 * A user control whose menu button opens a new Page_Menu through the NavigationService stored in
 * the application's Properties under "NavigationService"; without that service the click does
 * nothing.
 */
namespace LANROTEC.FeedbackRenZiJia.UI.Client.UIModule
{
    /// <summary>
    /// MenuSelect_Main.xaml 的交互逻辑
    /// </summary>
    public partial class MenuSelect_Main : System.Windows.Controls.UserControl
    {

        #region Constructor

        /// <summary>
        /// 构造方法。
        /// </summary>
        public MenuSelect_Main()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Method

        /// <summary>
        /// 按下菜单按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_menu_click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The Properties indexer returns null for a missing key, and the as cast turns a value
            // of another type into null, so both cases skip navigation.
            System.Windows.Navigation.NavigationService service = System.Windows.Application.Current.Properties["NavigationService"] as System.Windows.Navigation.NavigationService;
            if (service != null)
            {
                // A fresh Page_Menu is built on every click, so nothing carries over from earlier
                // visits.
                Page_Menu m = new Page_Menu();
                service.Navigate(m);
                return;
            }
            return;
        }

        #endregion

        /// <summary>
        /// 初始化控件。
        /// </summary>
        /// <param name="id"></param>
        public void Init(int id)
        {

        }


    }
}
