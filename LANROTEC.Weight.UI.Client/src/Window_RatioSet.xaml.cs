/*
 * Shows and auto-sets flow ratios for a weighing system client. Init must run before Loaded,
 * because Loaded binds the grid and pie chart to the stored client.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.Weight.Client;
using LANROTEC.Weight.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace LANROTEC.Weight.UI.Client
{
    /// <summary>
    /// Window_RatioSet.xaml 的交互逻辑
    /// </summary>
    public partial class Window_RatioSet : WindowBigClose
    {
        private WeightSystemClient obj;
        public Window_RatioSet()
        {
            this.InitializeComponent();
        }

        public void Init(WeightSystemClient obj)
        {
            this.obj = obj;
        }
        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
        }

        private void WindowBigClose_Loaded(object sender, RoutedEventArgs e)
        {
            this.root_grid.DataContext = this.obj;
            this.piechart.ItemsSource = this.obj.Items;
        }

        private void button_autoset_Click(object sender, RoutedEventArgs e)
        {
            WeightSystemClient client = this.obj;
            // The total flow setting copies the current total flow, cut to an int.
            client.Accessory.TotalFlowSetting = (int)client.Accessory.TotalFlow;
            for (int i = 0; i < client.Items.Count(); i++)
            {
                WeighterC weighter = client.Items[i];
                // Each weigher's set screw ratio copies its displayed ratio.
                weighter.ScrewPSet = weighter.ScrewPDisp;
            }
            Window_Tip.Show("设置完成", "等待一会,设置比例就会等于当前比例", System.TimeSpan.FromSeconds(2.0));
        }
    }
}
