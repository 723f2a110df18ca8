/*
 * IBC menu page: Back and the warnings button move the frame's navigation, and the
 * bubble-correction and graph-settings buttons open modal dialogs.
 */
using System.Windows;
using System.Windows.Controls;
using LANROTEC.ControlLibrary;

namespace LANROTEC.IBC.UI.Client.UIModule
{
    /// <summary>
    /// Page_Menu.xaml 的交互逻辑: the IBC menu (warnings, bubble correction, graph settings).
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

        private void button_error_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Page_ErrorTable());
        }

        private void button_k123_Click(object sender, RoutedEventArgs e)
        {
            // Both dialogs are made anew on each click, owned by the window holding this page, and
            // block their handler until closed.
            var win = new Window_K123();
            win.Owner = COMMON.GetWindow(this);
            win.ShowDialog();
        }

        private void button_graphset_Click(object sender, RoutedEventArgs e)
        {
            var win = new Window_GraphSet();
            win.Owner = COMMON.GetWindow(this);
            win.ShowDialog();
        }
    }
}
