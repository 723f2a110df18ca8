/*
 * Air-ring menu page: Back and the setup and warning buttons move the frame's navigation, and the
 * graph-settings button opens a modal dialog.
 */
using System.Windows;
using System.Windows.Controls;
using LANROTEC.ControlLibrary;
using LANROTEC.FeedbackRenZiJia.UI.Client.UIModule;

namespace LANROTEC.FeedbackRenZiJia.UI.Client
{
    /// <summary>
    /// Page_Menu.xaml 的交互逻辑: the air-ring menu (parameters, warnings, graph settings).
    /// </summary>
    public partial class Page_Menu : Page
    {
        public Page_Menu()
        {
            InitializeComponent();
        }

        private void button_back_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void button_setup_Click(object sender, RoutedEventArgs e)
        {
            // Each click builds a new page instead of reusing one from an earlier visit.
            NavigationService.Navigate(new Page_Setup());
        }

        private void button_error_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Page_ErrorTable());
        }

        private void button_graphset_Click(object sender, RoutedEventArgs e)
        {
            var win = new Window_GraphSet();
            // The dialog is owned by the window that COMMON.GetWindow finds for this page, and
            // ShowDialog blocks this handler until the dialog closes.
            win.Owner = COMMON.GetWindow(this);
            win.ShowDialog();
        }
    }
}
