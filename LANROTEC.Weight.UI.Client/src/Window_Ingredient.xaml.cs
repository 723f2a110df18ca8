/*
 * Edits one weigher's ingredient settings. Init must run before the window is shown, because it
 * sets the data context and creates the update plan that the Unloaded handler disposes. The mix
 * buttons close this window and navigate to a mix-table page for the same weigher.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.OBJComponents.Client;
using LANROTEC.Weight.Client;
using LANROTEC.Weight.Common;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LANROTEC.Weight.UI.Client
{
    /// <summary>
    /// Window_Ingredient.xaml 的交互逻辑
    /// </summary>
    public partial class Window_Ingredient : WindowBigClose
    {
        private WeightSystemClient mWeighterCsService;

        private WeighterC weight;

        private SetPLCUpdatePlan setPlan;

        public Window_Ingredient()
        {
            InitializeComponent();
        }

        public void Init(WeighterC weight)
        {
            // The client is taken from the shared TDGage.Current instance, not passed in.
            mWeighterCsService = TDGage.Current.mWeighterCsService;
            this.weight = weight;
            this.grid_weighter.DataContext = weight;

            // The list holds the property names passed to the plan: three fixed names, then six
            // names per bin suffixed with the bin number. With BinCnt 3 that is 3 + 18 = 21 names,
            // for example "MixPSet_1".
            List<string> items = new List<string>();
            items.Add("MixSet");
            items.Add("MixBucketWeight");
            items.Add("CumulativeProduction");
            for (int i = 0; i < weight.BinCnt; ++i)
            {
                int bin = i + 1;
                items.Add("MixPSet_" + bin);
                items.Add("MixPDisp_" + bin);
                items.Add("MixCumPercent_" + bin);
                items.Add("MixSet_" + bin);
                items.Add("MixDisp_" + bin);
                items.Add("MixCum_" + bin);
            }

            this.setPlan = new SetPLCUpdatePlan(mWeighterCsService.PLCos, weight, items.ToArray());
        }

        private void button_clear_Click(object sender, RoutedEventArgs e)
        {
            // This only sets the flag on the weigher. Nothing else happens here.
            weight.ClearProduction = true;
        }

        private void button_mix_Click(object sender, RoutedEventArgs e)
        {
            // The NavigationService is read from the application's Properties. If it is missing,
            // nothing happens and the window stays open.
            NavigationService navigationService = Application.Current.Properties["NavigationService"] as NavigationService;
            if (null != navigationService)
            {
                // The window closes before the page opens, so the page takes the same weigher
                // object.
                this.Close();
                Page_MixTable page = new Page_MixTable();
                page.Init(weight);
                navigationService.Navigate(page);
            }
        }

        private void button_rollmix_Click(object sender, RoutedEventArgs e)
        {
            NavigationService navigationService = Application.Current.Properties["NavigationService"] as NavigationService;
            if (null != navigationService)
            {
                this.Close();
                Page_RollMixTable page = new Page_RollMixTable();
                page.Init(weight);
                navigationService.Navigate(page);
            }
        }

        private void WindowBigClose_Unloaded(object sender, RoutedEventArgs e)
        {
            // Without Init, setPlan is null and this call throws a NullReferenceException.
            setPlan.Dispose();
        }
    }
}
