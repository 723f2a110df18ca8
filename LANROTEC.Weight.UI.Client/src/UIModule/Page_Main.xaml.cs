/*
 * The main weighing page. Init binds root_grid to the shared weight client and builds
 * SetPLCUpdatePlan objects: one over Accessory and one per item in Items. It rebuilds these
 * whenever the client raises ResetItemsEvent. The button handlers open dialogs seeded from the
 * client's values and write the results back only on a true dialog result, or they set clear flags
 * on the accessory or on every item.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.OBJComponents.Client;
using LANROTEC.Weight.Client;
using LANROTEC.Weight.Common;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;

namespace LANROTEC.Weight.UI.Client.UIModule
{
    /// <summary>
    /// Page_Main.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Main : Page
    {
        private WeightSystemClient mWeighterCsService;
        private SysParam sysparam;
        private SetPLCUpdatePlan setPlan_accessory;
        /// <summary>
        /// Holds one plan per entry in Items, in the same order. RebuildPlans refills it.
        /// </summary>
        private List<SetPLCUpdatePlan> setPlan_items = new List<SetPLCUpdatePlan>();

        public Page_Main()
        {
            InitializeComponent();
        }

        public void Init(int id)
        {
            sysparam = SysParam.Current;
            mWeighterCsService = TDGage.Current.mWeighterCsService;

            root_grid.DataContext = mWeighterCsService;
            RebuildPlans();
            {
                //---Items 重建时，重建更新计划
                mWeighterCsService.ResetItemsEvent += MWeighterCsService_ResetItemsEvent;
            }
        }

        private void MWeighterCsService_ResetItemsEvent()
        {
            RebuildPlans();
        }

        /// <summary>
        /// Old plans are disposed before replacements are built, so plans for items that no longer
        /// exist do not stay alive alongside the new ones.
        /// </summary>
        private void RebuildPlans()
        {
            {
                // Null on the first call from Init, so there is nothing to dispose yet.
                if (setPlan_accessory != null)
                    setPlan_accessory.Dispose();

                setPlan_accessory = new SetPLCUpdatePlan(mWeighterCsService.PLCos, mWeighterCsService.Accessory,
                    "TotalFlowSetting", "TotalFlow", "TotalProduction", "ALast", "ACurrent", "ACurrentLen", "BLast", "BCurrent", "BCurrentLen",
                    "TotalFilmWidth", "IsRimNoRecycle", "RimWidth", "ActFilmWidth",
                    "SetThickness", "TargetVelocity", "CurrentVelocity");
            }
            {
                foreach (SetPLCUpdatePlan plan in setPlan_items)
                    plan.Dispose();
                setPlan_items.Clear();

                // Creates one plan for each current item, keyed by index into Items.
                for (int i = 0; i < mWeighterCsService.Items.Count(); ++i)
                {
                    var plan = new SetPLCUpdatePlan(mWeighterCsService.PLCos, mWeighterCsService.Items[i],
                    "CurrentFlow", "CumulativeProduction", "FlowSetting", "CurrentFlow", "ScrewPDisp", "ScrewPSet", "ScrewPDisp",
                    "MixBucketWeight", "BinWeight", "MixIsOn",
                    "BucketValveIsOpen", "ScrewMotorFreq", "ScrewMotorIsOn", "ScrewIsAutoMode", "ScrewManualFreq");
                    setPlan_items.Add(plan);
                }
            }
        }

        private void button_frequency_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Window_Frequency();

            // The clicked button's Tag carries the WeighterC it belongs to.
            var weighter = ((Button)sender).Tag as WeighterC;

            dlg.FrequencySet = weighter.ScrewManualFreq;

            dlg.Owner = COMMON.GetWindow(this);
            // ShowDialog returns true only on confirmation. Cancelling or closing the dialog
            // leaves ScrewManualFreq unchanged.
            if (dlg.ShowDialog() == true)
            {
                weighter.ScrewManualFreq = (float)dlg.FrequencySet;
            }
        }

        private void button_ratio_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Window_RatioSet();
            dlg.Owner = COMMON.GetWindow(this);
            // The dialog receives the whole client. Its result is not read here.
            dlg.Init(mWeighterCsService);
            dlg.ShowDialog();
        }

        private void button_info_Click(object sender, RoutedEventArgs e)
        {
            NavigationService mNavigator1 = Application.Current.Properties[@"NavigationService"] as
                                                 System.Windows.Navigation.NavigationService;
            if (mNavigator1 != null)
            {
                Page_Menu next = new Page_Menu();
                mNavigator1.Navigate(next);
            }
        }

        private void button_clear_Click(object sender, RoutedEventArgs e)
        {
            // Sets ClearProduction on every item. The success tip is shown even when Items is
            // empty.
            foreach (var weigter in mWeighterCsService.Items)
            {
                weigter.ClearProduction = true;
            }
            Window_Tip.Show("", @"清空成功", System.TimeSpan.FromSeconds(2));
        }

        private void button_ingredient_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Window_Ingredient();

            var weighter = ((Button)sender).Tag as WeighterC;

            dlg.Init(weighter);

            dlg.Owner = COMMON.GetWindow(this);
            dlg.ShowDialog();
        }

        private void button_thickness_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Window_Thickness();

            // With no items the handler returns before the dialog is shown.
            if (mWeighterCsService.Items.Count() < 1)
                return;

            {
                // The float values are truncated to int for the dialog. For example, 12.7 becomes
                // 12, and that truncated value is what gets written back on OK.
                dlg.SetThickness = (int)mWeighterCsService.Accessory.SetThickness;
                dlg.FilmWidth = (int)mWeighterCsService.Accessory.TotalFilmWidth;
                dlg.RimWidth = (int)mWeighterCsService.Accessory.RimWidth;
                dlg.IsRimNoRecycle = mWeighterCsService.Accessory.IsRimNoRecycle;
            }
            dlg.Owner = COMMON.GetWindow(this);
            if (dlg.ShowDialog() == true)
            {
                // All four values are written back together, and only after the dialog is
                // confirmed.
                mWeighterCsService.Accessory.SetThickness = (float)dlg.SetThickness;
                mWeighterCsService.Accessory.TotalFilmWidth = (float)dlg.FilmWidth;
                mWeighterCsService.Accessory.RimWidth = (float)dlg.RimWidth;
                mWeighterCsService.Accessory.IsRimNoRecycle = dlg.IsRimNoRecycle;
                Window_Tip.Show("", @"厚度参数设置成功", System.TimeSpan.FromSeconds(2));
            }
        }

        private void button_aclear_Click(object sender, RoutedEventArgs e)
        {
            // When there are no items, nothing is set and no tip appears.
            if (mWeighterCsService.ItemsCnt > 0)
            {
                mWeighterCsService.Accessory.AClear = true;
                Window_Tip.Show("", @"清空成功", System.TimeSpan.FromSeconds(2));
            }
        }

        private void button_bclear_Click(object sender, RoutedEventArgs e)
        {
            if (mWeighterCsService.ItemsCnt > 0)
            {
                mWeighterCsService.Accessory.BClear = true;
                Window_Tip.Show("", @"清空成功", System.TimeSpan.FromSeconds(2));
            }
        }
    }
}
