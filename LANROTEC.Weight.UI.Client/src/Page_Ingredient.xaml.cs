/*
 * Lets the user edit ingredient settings for each weighing item. It builds one SetPLCUpdatePlan
 * per item, covering six properties for each bin of that item. The plans are rebuilt on
 * ResetItemsEvent and disposed on unload. Loaded attaches the handler again and rebuilds the plans
 * if unload emptied them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using LANROTEC.Weight.Client;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.Client;

namespace LANROTEC.Weight.UI.Client
{
	/// <summary>
	/// Page_Ingredient.xaml 的交互逻辑
	/// </summary>
	public partial class Page_Ingredient : Page
	{
		WeightSystemClient mWeighterCsService;
		List<SetPLCUpdatePlan> setPlan_items = new List<SetPLCUpdatePlan>();
		public Page_Ingredient()
		{
			InitializeComponent();
			Init();
			// Loaded is attached after Init, which has already built the plans and subscribed. The
			// first Loaded therefore only swaps the subscription and skips the rebuild because the
			// list is not empty.
			Loaded += OnPageLoaded;
		}

		private void OnPageLoaded(object sender, RoutedEventArgs e)
		{
			// Removing before adding leaves a single subscription however often the page loads.
			mWeighterCsService.ResetItemsEvent -= MWeighterCsService_ResetItemsEvent;
			mWeighterCsService.ResetItemsEvent += MWeighterCsService_ResetItemsEvent;
			if (setPlan_items.Count == 0)
				RebuildPlans();
		}

		private void Init()
		{
			mWeighterCsService = TDGage.Current.mWeighterCsService;
			root_grid.DataContext = mWeighterCsService;
			RebuildPlans();
			// The handler is removed on unload and added again when the page is loaded.
			mWeighterCsService.ResetItemsEvent += MWeighterCsService_ResetItemsEvent;
		}

		private void MWeighterCsService_ResetItemsEvent()
		{
			RebuildPlans();
		}
		void RebuildPlans()
		{
			foreach (var item in setPlan_items)
				item.Dispose();
			setPlan_items.Clear();
			for (int i = 0; i < mWeighterCsService.Items.Count(); i++)
			{
				List<string> names = new List<string>();
				// The names use a 1-based bin suffix. BinCnt = 4 gives 24 names, from
				// FeedingDeviation_1 to BinAlarmSet_4. BinCnt = 0 gives a plan with an empty name
				// array.
				for (int j = 0; j < mWeighterCsService.Items[i].BinCnt; j++)
				{
					int n = j + 1;
					names.Add("FeedingDeviation_" + n);
					names.Add("FeedSet_" + n);
					names.Add("InitTime_" + n);
					names.Add("MinTime_" + n);
					names.Add("StableTime_" + n);
					names.Add("BinAlarmSet_" + n);
				}
				setPlan_items.Add(new SetPLCUpdatePlan(mWeighterCsService.PLCos, mWeighterCsService.Items[i],
					names.ToArray()));
			}
		}

		private void button_apply_Click(object sender, RoutedEventArgs e)
		{
		}

		private void button_back_Click(object sender, RoutedEventArgs e)
		{
			NavigationService.GoBack();
		}

		/// <summary>
		/// Plans are disposed on unload and the list is cleared; the page stops listening for resets.
		/// </summary>
		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
			mWeighterCsService.ResetItemsEvent -= MWeighterCsService_ResetItemsEvent;
			foreach (var item in setPlan_items)
			{
				item.Dispose();
			}
			setPlan_items.Clear();
		}
	}
}
