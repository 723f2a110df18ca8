/*
 * Menu page whose button opens Page_Menu through the NavigationService stored in
 * Application.Current.Properties; Init takes an id but does nothing with it.
 */
namespace LANROTEC.IBC.UI.Client.UIModule
{
    using System.Windows;
    using System.Windows.Navigation;

    /// <summary>
    /// UIModule_Menu
    /// </summary>
    public partial class MenuSelect
    {
        public MenuSelect()
        {
            InitializeComponent();
        }

        private void button_menu_click(object sender, RoutedEventArgs e)
        {
            // If nothing usable is stored under that key, the click does nothing.
            NavigationService ns = Application.Current.Properties["NavigationService"] as NavigationService;
            if (ns != null)
            {
                Page_Menu pm = new Page_Menu();
                ns.Navigate(pm);
            }
        }

        public void Init(int id)
        {

        }
    }
}
