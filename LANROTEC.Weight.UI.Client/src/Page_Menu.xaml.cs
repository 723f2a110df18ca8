/*
 * Main menu for the settings and error pages. Each button builds a new page and navigates to it
 * with this page's own NavigationService.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LANROTEC.Weight.UI.Client
{
	/// <summary>
	/// Page_Menu.xaml 的交互逻辑
	/// </summary>
	public partial class Page_Menu : Page
	{
		public Page_Menu()
		{
			InitializeComponent();
		}

		private void button_ingredient_Click(object sender, RoutedEventArgs e)
		{

			// A new instance is built on each click. Its constructor already reads the shared
			// client and builds its plans before navigation starts.
			Page_Ingredient pui = new Page_Ingredient();
			NavigationService.Navigate(pui);
		}

		private void button_screw_Click(object sender, RoutedEventArgs e)
		{
			Page_Screw pui = new Page_Screw();
			NavigationService.Navigate(pui);
		}

		private void button_hopper_Click(object sender, RoutedEventArgs e)
		{
			Page_Hopper pui = new Page_Hopper();
			NavigationService.Navigate(pui);
		}

		private void button_error_Click(object sender, RoutedEventArgs e)
		{
			Page_ErrorTable pui = new Page_ErrorTable();
			NavigationService.Navigate(pui);
		}

		private void button_thickness_Click(object sender, RoutedEventArgs e)
		{
			Page_Thickness pui = new Page_Thickness();
			NavigationService.Navigate(pui);
		}
	}
}
