/*
 * Builds a circular scan chart for one layout slot. Init finds or creates the saved
 * ScanGraphCircularParam for an id and binds the GraphScanCircular control's title, grid placement
 * and manual-check settings to it. Bolt count and origin bolt come from the gage's RenZiJia
 * service, and target and alarm from its dynamic area. Data comes from one BulkDataGraphFrame
 * linked to the item's BM and Mix, and ScanGraphCircularConfig, opened from the chart, edits the
 * item.
 */
using LANROTEC.ControlLibrary;
using static LANROTEC.Thick.BulkDataModule.BulkDataServiceClientAdv;
using LANROTEC.UI.Module;

using Misc;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UIModule
{
    /// <summary>
    /// ScanGraphCircular.xaml 的交互逻辑
    /// </summary>
    public partial class ScanGraphCircular : UserControl
    {
        ScanGraphCircularParam graphparam;
        public ScanGraphCircular() { InitializeComponent(); }

        public void Init(int id)
        {
            // An absent id gets a default item, which is added and saved immediately.
            graphparam = ScanGraphCircularParams.Current.Items.Find(p => p.ID == id);
            //如果数据不存在
            if (graphparam == null)
            {
                graphparam = new ScanGraphCircularParam() { ID = id };

                ScanGraphCircularParams.Current.Items.Add(graphparam);
                ScanGraphCircularParams.Current.Save();
            }

            // A missing or wrongly typed "Gage" property leaves gage null, and the first member
            // access below then throws.
            TDGage gage = Application.Current.Properties["Gage"] as TDGage;
            GraphScanCircular graph = graphscan;


            //设置binding
            graph.DataContext = graphparam;
            graph.SetBinding(GraphScanCircular.TitleProperty, new Binding("Title"));
            graph.SetBinding(Grid.ColumnProperty, new Binding("Column"));
            graph.SetBinding(Grid.RowProperty, new Binding("Row"));
            graph.SetBinding(Grid.ColumnSpanProperty, new Binding("ColumnSpan"));
            graph.SetBinding(Grid.RowSpanProperty, new Binding("RowSpan"));
            graph.SetBinding(GraphScanCircular.BoltNoWithManual1stProperty, new Binding("BoltNoWithManual1st"));
            graph.SetBinding(GraphScanCircular.ManualCntProperty, new Binding("ManualCnt"));
            graph.SetBinding(GraphScanCircular.MPIsRightProperty, new Binding("MPIsRight"));
            // Bolt count and origin bolt number come from the RenZiJia service, not from the
            // per-id item, so all circular charts share them.
            graph.SetBinding(GraphScanCircular.BoltCntProperty, new Binding("NBolts") { Source = gage.mRenZiJiaService });
            graph.SetBinding(GraphScanCircular.OrgBoltNoProperty, new Binding("OrgBoltNo") { Source = gage.mRenZiJiaService });


            graph.SetBinding(GraphScanCircular.TargetProperty, new Binding("Target") { Source = gage.mDynArea });
            graph.SetBinding(GraphScanCircular.AlarmProperty, new Binding("Alarm") { Source = gage.mDynArea });



            BulkDataGraphFrame bulk;
            //设置binding
            bulk = new BulkDataGraphFrame();
            // Links the item's BM and Mix to the frame; the configuration window's BM buttons act
            // on this item.
            Misc.BindingOperations.SetBinding(graphparam, "BM", bulk, "BM");
            Misc.BindingOperations.SetBinding(graphparam, "Mix", bulk, "Mix");
            graph.SetBinding(GraphScanCircular.Title2Property, new Binding("Info") { Source = bulk });
            graph.DataSource = bulk.Frame;



            graph.ShowSettingDialogEvent += (sender, e) =>
            {
                ScanGraphCircularConfig p = new ScanGraphCircularConfig();
                p.Init((sender as GraphScanCircular).DataContext as ScanGraphCircularParam);

                p.Owner = LANROTEC.ControlLibrary.COMMON.GetWindow(graph);
                p.ShowDialog();
            };


            // The frame is registered with the gage's bulk-data client last, after its links and
            // the chart's DataSource are set.
            gage.mBulkDataClient.Add(bulk);
        }

    }
}
