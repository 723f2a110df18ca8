/*
 * Shows recorded flow data as a paged table over the shared weighing client's FlowList, through a
 * BufferWindow that starts at 30 rows and whose Size is tied to SysParam.Current.WindowSize. The
 * constructor only loads the XAML, so Init must run before the page is shown or any button is
 * used. Init sets up the window and the grid columns. The buttons move the window, clear the
 * buffer behind it or open the mix table. Going back disposes the window.
 */
using Misc;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using LANROTEC.Weight.Client;
using LANROTEC.OBJComponents.Client;
using LANROTEC.Weight.Common;
using LANROTEC.ControlLibrary;

namespace LANROTEC.Weight.UI.Client
{
	/// <summary>
	/// Page_FlowTable.xaml 的交互逻辑
	/// </summary>
	public partial class Page_FlowTable : Page
	{
		WeightSystemClient mWeighterCsService;
		/// <summary>
		/// Paged view over the client's FlowList. It stays null until Init runs, and every button
		/// handler here depends on it.
		/// </summary>
		BufferWindow<LanrotecData_Flow> mWindow;
		public void Init()
		{
			mWeighterCsService = TDGage.Current.mWeighterCsService;
			itemsControl.DataContext = mWeighterCsService;
			mWindow = new BufferWindow<LanrotecData_Flow>(mWeighterCsService.FlowList, 30);
			// Ties the window's Size to SysParam.Current.WindowSize one way, so after this the
			// setting decides the page size instead of the 30 passed above.
			Misc.BindingOperations.SetBinding(SysParam.Current, "WindowSize", mWindow, "Size", Misc.BindingOperations.BindingMode.OneWay);
			// InitDataGrid reads mWeighterCsService.ItemsCnt, so it must come after the field is
			// set on the first line of Init.
			InitDataGrid();
			grid_window.DataContext = mWindow;

			stackpanel_weight.DataContext = mWeighterCsService;
		}
		void InitDataGrid()
		{
			DataGridTextColumn column = new DataGridTextColumn
			{
				CanUserSort = false,
				CanUserReorder = false,
				Header = "时间",
				Binding = new Binding("Time") { StringFormat = "{0:MM/dd HH:mm}" },
			};
			gridFlows.Columns.Add(column);
			column = new DataGridTextColumn
			{
				CanUserSort = false,
				CanUserReorder = false,
				Header = "总流量 kg/h",
				Binding = new Binding("Total") { StringFormat = "{0:F1}" },
			};
			gridFlows.Columns.Add(column);
			// Adds three columns per layer after the two fixed ones. For example, ItemsCnt = 3
			// gives 2 + 3×3 = 11 columns, with layers A, B and C.
			for (int i = 0; i < mWeighterCsService.ItemsCnt; i++)
			{
				// Layer letters count up from 'A': i = 0 gives "A层" and i = 2 gives "C层".
				string layer = (((char)('A' + i))).ToString() + "层";
				column = new DataGridTextColumn
				{
					CanUserSort = false,
					CanUserReorder = false,
					Header = layer + "流量 kg/h",
					Binding = new Binding("Items[" + i.ToString() + "].Flow") { StringFormat = "{0:F1}" },
				};
				gridFlows.Columns.Add(column);
				column = new DataGridTextColumn
				{
					CanUserSort = false,
					CanUserReorder = false,
					Header = layer + "比例 %",
					Binding = new Binding("Items[" + i.ToString() + "].ScrewPDisp") { StringFormat = "{0:F1}" },
				};
				gridFlows.Columns.Add(column);
				column = new DataGridTextColumn
				{
					CanUserSort = false,
					CanUserReorder = false,
					Header = layer + "频率 Hz",
					Binding = new Binding("Items[" + i.ToString() + "].ScrewMotorFreq") { StringFormat = "{0:F1}" },
				};
				gridFlows.Columns.Add(column);
			}
		}
		public Page_FlowTable()
		{
			InitializeComponent();
		}
		private void button_back_Click(object sender, RoutedEventArgs e)
		{
			NavigationService.GoBack();
			// The window is disposed after GoBack is requested. This needs Init to have set
			// mWindow.
			mWindow.Dispose();
		}

		private void button_mixtable_Click(object sender, RoutedEventArgs e)
		{
			// Navigation uses the NavigationService stored in application properties, not this
			// page's own. If that entry is missing or has another type, the click does nothing.
			NavigationService ns = Application.Current.Properties["NavigationService"] as NavigationService;
			if (ns != null)
			{
				Page_MixTable pui = new Page_MixTable();
				// The clicked Button's Tag carries the WeighterC that the mix table page is built
				// for.
				var weighC = (sender as Button).Tag as WeighterC;
				pui.Init(weighC);
				ns.Navigate(pui);
			}
		}

		private void button_clear_click(object sender, RoutedEventArgs e)
		{
			if (MyMessageBox.Show("确定是否清空全部历史数据?") == true)
			{
				// This clears the buffer under the window, not only the rows on screen, and it
				// runs only when the user confirms.
				mWindow.Buffer.Reset();
				Window_Tip.Show("成功", "清除完毕!", TimeSpan.FromSeconds(2.0));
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
