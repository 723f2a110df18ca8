/*
 * Builds one scan chart page: Init finds or creates the saved settings item for an id, then binds
 * the GraphScan control to three sources. Per-graph values such as title, grid position and
 * percent options come from that item, options shared by every scan graph come from
 * ScanGraphParams.Current, and bolt positions, target, alarm and warning state come from the gage
 * services in application properties. A BulkDataGraphFrame is then bound to the item's BM and Mix,
 * used as the chart's data source and registered with the bulk data client.
 */
namespace ThickTcpUiInWindow.UIModule
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms.DataVisualization.Charting;
    using LANROTEC.ControlLibrary;
    using static LANROTEC.Thick.BulkDataModule.BulkDataServiceClientAdv;
    using System.Windows.Data;
    using LANROTEC.Thick.BulkDataModule;
    using Misc;
    using ThickTcpUiInWindow.Converter;

    /// <summary>
    /// ScanGraph.xaml 的交互逻辑
    /// </summary>
    public partial class ScanGraph : Page
    {
        /// <summary>
        /// Set by Init and used as the DataContext for the graph; stays null until Init runs.
        /// </summary>
        ScanGraphItemParam graphparam;

        public ScanGraph()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A new id gets a default settings item that is added and saved at once, so later pages
        /// find it.
        /// </summary>
        public void Init(int id)
        {
            // Find returns the first item whose ID matches, or null when the id has never been
            // saved.
            this.graphparam = ScanGraphParams.Current.Items.Find(p => p.ID == id);
            if (this.graphparam == null)
            {
                this.graphparam = new ScanGraphItemParam() { ID = id };
                ScanGraphParams.Current.Items.Add(this.graphparam);
                ScanGraphParams.Current.Save();
            }

            //连接控件  注册事件
            TDGage mGage = Application.Current.Properties["Gage"] as TDGage;

            GraphScan graph = this.graphscan;

            //绑定图表类型的属性
            Misc.BindingOperations.SetBinding(this.graphparam, "ChartType", new Action(() =>
            {
                // Only the exact string "Line" selects a line chart; any other value, including
                // null, gives a column chart.
                if (graphparam.ChartType == "Line")
                    graph.ChartType = SeriesChartType.Line;
                else
                    graph.ChartType = SeriesChartType.Column;
            }));

            //设置DataContext为ScanGraphItemParam类
            graph.DataContext = graphparam;
            graph.SetBinding(GraphScan.TitleProperty, new Binding("Title"));
            graph.SetBinding(System.Windows.Controls.Grid.ColumnProperty, new Binding("Column"));
            graph.SetBinding(System.Windows.Controls.Grid.RowProperty, new Binding("Row"));
            graph.SetBinding(System.Windows.Controls.Grid.ColumnSpanProperty, new Binding("ColumnSpan"));
            graph.SetBinding(System.Windows.Controls.Grid.RowSpanProperty, new Binding("RowSpan"));
            graph.SetBinding(GraphScan.IsAutoTargetProperty, new Binding("IsAutoTarget"));
            graph.SetBinding(GraphScan.IsPercentProperty, new Binding("IsPercent"));
            graph.SetBinding(GraphScan.YRangePercentProperty, new Binding("YRangePercent"));

            //以下是公用
            graph.SetBinding(GraphScan.IsReversedProperty, new Binding("IsReversed") { Source = ScanGraphParams.Current });
            graph.SetBinding(GraphScan.LeftRightIsVisableProperty, new Binding("LRIsVisable") { Source = ScanGraphParams.Current });
            graph.SetBinding(GraphScan.LeftRightIsReversedProperty, new Binding("LRIsReversed") { Source = ScanGraphParams.Current });
            
            // The control line is drawn only while the warning service reports Enable.
            graph.SetBinding(GraphScan.HasCtrlLineProperty, new Binding("Enable") { Source = mGage.mScanWarningService });
            // Control line is Alarm times AlarmLine; see CtrlLineConverter.
            Binding t1 = new Binding("Alarm") { Source = mGage.mDynAreaService.mDynArea };
            Binding t2 = new Binding("AlarmLine") { Source = mGage.mScanWarningService};
            MultiBinding t5 = new MultiBinding() { Mode = BindingMode.OneWay, Converter=new CtrlLineConverter() };
            t5.Bindings.Add(t1); t5.Bindings.Add(t2);
            graph.SetBinding(GraphScan.CtrlLineProperty, t5);
            
            // FirstBoltNo is bound directly as well as being fed to each converter below, so the
            // graph and the index conversions share the same origin.
            graph.SetBinding(GraphScan.FirstBoltNoProperty, new Binding("FirstBoltNo") { Source = mGage.mDynAreaService.mDynArea });
            Binding t6 = new Binding("FirstBoltNo") { Source = mGage.mDynAreaService.mDynArea };
            Binding t7 = new Binding("DataBoltNoBegin") { Source = mGage.mDynAreaService.mDynArea };
            Binding t8 = new Binding("DataBoltNoEnd") { Source = mGage.mDynAreaService.mDynArea };
            Binding t9 = new Binding("ScanBoltNoBegin") { Source = mGage.mDynAreaService.mDynArea };
            Binding t10 = new Binding("ScanBoltNoEnd") { Source = mGage.mDynAreaService.mDynArea };
            // Bolt numbers are turned into indexes relative to FirstBoltNo, so t6 is always the
            // first binding.
            MultiBinding t11 = new MultiBinding() { Mode = BindingMode.OneWay, Converter=new BoltNo2BoltIndexConverter() };
            t11.Bindings.Add(t6); t11.Bindings.Add(t7);
            graph.SetBinding(GraphScan.DataFirstProperty, t11);
            MultiBinding t12 = new MultiBinding() { Mode = BindingMode.OneWay, Converter = new BoltNo2BoltIndexConverter() };
            t12.Bindings.Add(t6); t12.Bindings.Add(t8);
            graph.SetBinding(GraphScan.DataLastProperty, t12);
            MultiBinding t13 = new MultiBinding() { Mode = BindingMode.OneWay, Converter = new BoltNo2BoltIndexConverter() };
            t13.Bindings.Add(t6); t13.Bindings.Add(t9);
            graph.SetBinding(GraphScan.FirstIndexProperty, t13);
            MultiBinding t14 = new MultiBinding() { Mode = BindingMode.OneWay, Converter = new BoltNo2BoltIndexConverter() };
            t14.Bindings.Add(t6); t14.Bindings.Add(t10);
            graph.SetBinding(GraphScan.LastIndexProperty, t14);
            graph.SetBinding(GraphScan.TargetProperty, new Binding("Target") { Source = mGage.mDynAreaService.mDynArea });
            graph.SetBinding(GraphScan.AlarmProperty, new Binding("Alarm") { Source = mGage.mDynAreaService.mDynArea });
           
            // Each Init call creates its own frame, so calling Init twice on one page would
            // register a second frame with the client.
            LANROTEC.Thick.BulkDataModule.BulkDataServiceClientAdv.BulkDataGraphFrame bm = new BulkDataGraphFrame();
            // BM and Mix flow from the saved item into the frame, choosing which data it shows.
            Misc.BindingOperations.SetBinding(graphparam, "BM", bm, "BM");
            Misc.BindingOperations.SetBinding(graphparam, "Mix", bm, "Mix");
            // Title2 shows the frame's Info text, and IsValid is derived from the frame's Type
            // through IsValidConverter.
            graph.SetBinding(GraphScan.Title2Property, new Binding("Info") { Source = bm });
            graph.SetBinding(GraphScan.IsValidProperty, new Binding("Type") { Source = bm, Converter = new IsValidConverter() });

            // The graph reads frame data that the client fills once bm is added below.
            graph.DataSource = bm.Frame;
            // The dialog edits the same item the graph is bound to, so changes show immediately.
            graph.ShowSettingDialogEvent += new EventHandler((sender, e) =>
            {
                ScanGraphConfig mGraphConifg = new ScanGraphConfig();
                // The sender's DataContext is the graphparam item set above, so the dialog edits
                // that same item.
                mGraphConifg.Init((sender as GraphScan).DataContext as ScanGraphItemParam);
                // Owning the dialog to the graph's window keeps it on top of that window;
                // ShowDialog blocks until it closes.
                mGraphConifg.Owner = COMMON.GetWindow(graph);
                mGraphConifg.ShowDialog();
            });
            mGage.mBulkDataClient.Add(bm);
        }
    }
}
