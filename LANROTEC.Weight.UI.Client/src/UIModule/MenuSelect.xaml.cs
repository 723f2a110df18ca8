/*
 * A user control whose button sends the app's shared navigation service to a fresh menu page; its
 * id initializer does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace LANROTEC.Weight.UI.Client.UIModule
{
    /// <summary>
    /// MenuSelect.xaml 的交互逻辑
    /// </summary>
    public partial class MenuSelect : UserControl
    {
        public MenuSelect()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 按钮打开菜单窗口
        /// </summary>
        private void button_menu_click(object sender, RoutedEventArgs e)
        {
            
            NavigationService Page_nav = Application.Current.Properties["NavigationService"] as NavigationService;
            // Null when nothing under that key is a NavigationService, since the as cast then
            // yields null; the click then does nothing.
            if (Page_nav != null)
            {
                Page_Menu page_menu = new Page_Menu();
                Page_nav.Navigate(page_menu);
            }
        }

        public void Init(int id)
        {

        }
      
    }
}
