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
	/// Page_Screw.xaml 的交互逻辑
	/// </summary>
	public partial class Page_Screw : Page
	{
		WeightSystemClient mWeighterCsService;
		List<SetPLCUpdatePlan> setPlan_items = new List<SetPLCUpdatePlan>();
		public Page_Screw()
		{
			InitializeComponent();
			Init();
		}

		/// <summary>
		/// Runs from the constructor, so TDGage.Current must already exist.
		/// </summary>
		private void Init()
		{
			mWeighterCsService = TDGage.Current.mWeighterCsService;
			root_grid.DataContext = mWeighterCsService;
			RebuildPlans();
			// The handler is removed on unload and added again on load, so the service does not
			// keep this page alive after it unloads.
			mWeighterCsService.ResetItemsEvent += MWeighterCsService_ResetItemsEvent;
			Loaded += Page_Loaded;
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			mWeighterCsService.ResetItemsEvent -= MWeighterCsService_ResetItemsEvent;
			mWeighterCsService.ResetItemsEvent += MWeighterCsService_ResetItemsEvent;
			if (setPlan_items.Count == 0)
				RebuildPlans();
		}

		private void MWeighterCsService_ResetItemsEvent()
		{
			RebuildPlans();
		}
		/// <summary>
		/// One plan per layer, each with the same screw and PID parameter names; old plans are
		/// disposed first.
		/// </summary>
		void RebuildPlans()
		{
			foreach (var item in setPlan_items)
				item.Dispose();
			setPlan_items.Clear();
			for (int i = 0; i < mWeighterCsService.Items.Count(); i++)
			{
				setPlan_items.Add(new SetPLCUpdatePlan(mWeighterCsService.PLCos, mWeighterCsService.Items[i],
					new string[] { "FlowDisp", "FlowSetting", "FilterParam", "SwitchLv", "UpDownGain", "PGain", "ITime",
						"AdjustFactor", "AdjustUpper", "AdjustLower", "StableLvSwitch", "PIDLimit", "SampleTime",
						"PIDResult", "PIDAdjust" ,"ScrewCurrentSpeed","ScrewMotorFreq","PGainDisp"}
					));
			}
		}
		private void button_back_Click(object sender, RoutedEventArgs e)
		{
			NavigationService.GoBack();
		}

		/// <summary>
		/// Plans are disposed and the list cleared on unload, and the reset handler is removed.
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
