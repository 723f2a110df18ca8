/*
 * Builds a scan chart for one layout slot. Init finds or creates the saved ScanGraphItemParam for
 * an id and binds the GraphScan2 control's appearance to it. The chart's bolt ranges, target and
 * alarm come from the gage's dynamic area. Its data comes from two BulkDataGraphFrame objects
 * registered with the gage's bulk-data client: the first follows the item's BM and Mix, and the
 * second is fixed. Init must be called once after construction, because every binding and data
 * source is set there.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.Thick.BulkDataModule;
using static LANROTEC.Thick.BulkDataModule.BulkDataServiceClientAdv;
using ThickTcpUiInWindow.Converter;
using ThickTcpUiInWindow.UIModule;
using LANROTEC.UI.Module;

using Misc;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UIModule
{
    /// <summary>
    /// ScanGraph2.xaml 的交互逻辑
    /// </summary>
    public partial class ScanGraph2 : UserControl
    {
        /// <summary>
        /// Settings item for this id. Init sets it, and it is also the chart's DataContext, so
        /// every Binding without an explicit Source reads from it.
        /// </summary>
        ScanGraphItemParam graphparam;
        public ScanGraph2() { InitializeComponent(); }

        public void Init(int id)
        {
            // A missing item is created with default values and saved at once, so the layout file
            // gets an entry for every id that has been initialised.
            graphparam = ScanGraphParams.Current.Items.Find(p => p.ID == id);
            //如果数据不存在
            if (graphparam == null)
            {
                graphparam = new ScanGraphItemParam() { ID = id };

                ScanGraphParams.Current.Items.Add(graphparam);
                ScanGraphParams.Current.Save();
            }

            // Init needs the application property "Gage" to hold a TDGage. Otherwise gage is null
            // and the first member access below throws NullReferenceException.
            TDGage gage = Application.Current.Properties["Gage"] as TDGage;
            GraphScan2 graph = graphscan;
            // 设置图表类型
            Misc.BindingOperations.SetBinding(graphparam, "ChartType", () =>
            {
                // Only the exact string "Line" gives a line chart; any other value, including
                // null, falls back to columns.
                if (graphparam.ChartType == "Line")
                    graph.ChartType = System.Windows.Forms.DataVisualization.Charting.
                        SeriesChartType.Line;
                else
                    graph.ChartType = System.Windows.Forms.DataVisualization.Charting.
                        SeriesChartType.Column;
            });

            //设置binding
            graph.DataContext = graphparam;
            graph.SetBinding(GraphScan2.TitleProperty, new Binding("Title"));
            graph.SetBinding(Grid.ColumnProperty, new Binding("Column"));
            graph.SetBinding(Grid.RowProperty, new Binding("Row"));
            graph.SetBinding(Grid.ColumnSpanProperty, new Binding("ColumnSpan"));
            graph.SetBinding(Grid.RowSpanProperty, new Binding("RowSpan"));

            graph.SetBinding(GraphScan2.IsAutoTargetProperty, new Binding("IsAutoTarget"));
            graph.SetBinding(GraphScan2.IsPercentProperty, new Binding("IsPercent"));
            graph.SetBinding(GraphScan2.YRangePercentProperty, new Binding("YRangePercent"));
            // These three settings come from the shared ScanGraphParams.Current rather than from
            // this item, so they apply to every scan chart at once.
            graph.SetBinding(GraphScan2.IsReversedProperty, new Binding("IsReversed") { Source = ScanGraphParams.Current });
            graph.SetBinding(GraphScan2.LeftRightIsVisableProperty, new Binding("LRIsVisable") { Source = ScanGraphParams.Current });
            graph.SetBinding(GraphScan2.LeftRightIsReversedProperty, new Binding("LRIsReversed") { Source = ScanGraphParams.Current });
            graph.HasCtrlLine = false;
            //binding to DynArea
            graph.SetBinding(GraphScan2.FirstBoltNoProperty, new Binding("FirstBoltNo") { Source = gage.mDynAreaService.mDynArea });
            // Each MultiBinding passes FirstBoltNo together with one other bolt number to
            // BoltNo2BoltIndexConverter, giving a chart index. The same pattern repeats for the
            // data range begin and end and the scan range begin and end.
            MultiBinding mb = new MultiBinding() { Mode = BindingMode.OneWay, Converter = new BoltNo2BoltIndexConverter() };
            mb.Bindings.Add(new Binding("FirstBoltNo") { Source = gage.mDynAreaService.mDynArea });
            mb.Bindings.Add(new Binding("DataBoltNoBegin") { Source = gage.mDynAreaService.mDynArea });
            graph.SetBinding(GraphScan2.DataFirstProperty, mb);
            mb = new MultiBinding() { Mode = BindingMode.OneWay, Converter = new BoltNo2BoltIndexConverter() };
            mb.Bindings.Add(new Binding("FirstBoltNo") { Source = gage.mDynAreaService.mDynArea });
            mb.Bindings.Add(new Binding("DataBoltNoEnd") { Source = gage.mDynAreaService.mDynArea });
            graph.SetBinding(GraphScan2.DataLastProperty, mb);
            mb = new MultiBinding() { Mode = BindingMode.OneWay, Converter = new BoltNo2BoltIndexConverter() };
            mb.Bindings.Add(new Binding("FirstBoltNo") { Source = gage.mDynAreaService.mDynArea });
            mb.Bindings.Add(new Binding("ScanBoltNoBegin") { Source = gage.mDynAreaService.mDynArea });
            graph.SetBinding(GraphScan2.FirstIndexProperty, mb);
            mb = new MultiBinding() { Mode = BindingMode.OneWay, Converter = new BoltNo2BoltIndexConverter() };
            mb.Bindings.Add(new Binding("FirstBoltNo") { Source = gage.mDynAreaService.mDynArea });
            mb.Bindings.Add(new Binding("ScanBoltNoEnd") { Source = gage.mDynAreaService.mDynArea });
            graph.SetBinding(GraphScan2.LastIndexProperty, mb);
            graph.SetBinding(GraphScan2.TargetProperty, new Binding("Target") { Source = gage.mDynAreaService.mDynArea });
            graph.SetBinding(GraphScan2.AlarmProperty, new Binding("Alarm") { Source = gage.mDynAreaService.mDynArea });


            BulkDataGraphFrame bulk;
            //设置binding
            bulk = new BulkDataGraphFrame();
            //bind bm.mix to bulk
            Misc.BindingOperations.SetBinding(graphparam, "BM", bulk, "BM");
            Misc.BindingOperations.SetBinding(graphparam, "Mix", bulk, "Mix");
            graph.SetBinding(GraphScan2.Title2Property, new Binding("Info") { Source = bulk });
            // IsValid is derived from the frame's Type, converted with FR_DATA_TYPE.FRT_SCAN as
            // the converter parameter.
            graph.SetBinding(GraphScan2.IsValidProperty, new Binding("Type") { Source = bulk, Converter = new Equals2BoolConverter(), ConverterParameter = FR_DATA_TYPE.FRT_SCAN });
            graph.DataSource = bulk.Frame;




            BulkDataGraphFrame bulk2;


            // The second frame has fixed BM 0 and Mix 1 and is not linked to the item, so the
            // settings dialog never changes it.
            bulk2 = new BulkDataGraphFrame();
            bulk2.BM = 0;
            bulk2.Mix = 1;
            graph.DataSource2 = bulk2.Frame;

            // The dialog edits the same item object that the chart is bound to, so changes reach
            // the chart through the bindings; its owner is the window that contains the chart.
            graph.ShowSettingDialogEvent += (sender, e) =>
            {
                ScanGraphConfig p = new ScanGraphConfig();
                p.Init((sender as GraphScan2).DataContext as ScanGraphItemParam);

                p.Owner = LANROTEC.ControlLibrary.COMMON.GetWindow(graph);
                p.ShowDialog();
            };


            // Both frames are registered with the shared bulk-data client only after all their
            // links and the chart's data sources are in place.
            gage.mBulkDataClient.Add(bulk);
            gage.mBulkDataClient.Add(bulk2);
        }

    }
}
