/*
 * Edits three accessory settings, WheelPerimeter, WheelPulse and Density, through one
 * SetPLCUpdatePlan over the client's Accessory object. The plan is built when the page is
 * constructed and disposed by the back button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using LANROTEC.Weight.Client;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.Client;

namespace LANROTEC.Weight.UI.Client
{
	/// <summary>
	/// Page_Thickness.xaml 的交互逻辑
	/// </summary>
	public partial class Page_Thickness : Page
	{
		WeightSystemClient mWeighterCsService;
		SetPLCUpdatePlan setPlan_accessory;
		public Page_Thickness()
		{
			InitializeComponent();
			Init();
		}
		void Init()
		{
			mWeighterCsService = TDGage.Current.mWeighterCsService;
			root_grid.DataContext = mWeighterCsService;
			RebuildPlans();
		}
		void RebuildPlans()
		{
			// The plan is created once, from Init, and is kept in a field so the back button can
			// dispose it.
			this.setPlan_accessory = new SetPLCUpdatePlan(mWeighterCsService.PLCos, mWeighterCsService.Accessory,
				new string[] { "WheelPerimeter", "WheelPulse","Density" }
				);
		}
		private void button_back_Click(object sender, RoutedEventArgs e)
		{
			// The plan is disposed before navigating back. Leaving the page by any other route
			// does not pass through here.
			setPlan_accessory.Dispose();
			NavigationService.GoBack();
		}
	}
}
