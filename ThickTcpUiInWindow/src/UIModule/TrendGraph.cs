/*
 * A page showing one trend graph whose settings come from the TrendGraphParams item with the
 * page's id. Init binds the GraphRange control's layout and display properties to that item, with
 * target and alarm taken from the gage's dynamic area. It then creates a trend bulk-data client,
 * keeps BM, Mix, Len and the bolt range following the item, mirrors the client's Frame into the
 * graph's data source, and registers the client with the gage. The graph's settings request opens
 * a TrendGraphConfig dialog that saves the whole trend store.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.Thick.BulkDataModule;
using Misc;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ThickTcpUiInWindow.UIModule
{
    public partial class TrendGraph : Page
    {
        public TrendGraph()
        {
            InitializeComponent();
        }

        private TrendGraphItemParam graphparam = null;

        public void Init(int id)
        {
            // Looks up the item by id. A missing id gets default settings that are stored and
            // saved at once, so every later page with that id finds the same item.
            graphparam = TrendGraphParams.Current.Items.Find(p => p.ID == id);
            if (graphparam == null)
            {
                graphparam = new TrendGraphItemParam() { ID = id };
                TrendGraphParams.Current.Items.Add(graphparam);
                TrendGraphParams.Current.Save();
            }

            TDGage gage = Application.Current.Properties["Gage"] as TDGage;

            GraphRange graph = this.graphrange;

            graph.DataContext = graphparam;
            // These placement bindings let the saved settings position and size the graph in its
            // parent grid.
            graph.SetBinding(Grid.ColumnProperty, new Binding("Column"));
            graph.SetBinding(Grid.RowProperty, new Binding("Row"));
            graph.SetBinding(Grid.ColumnSpanProperty, new Binding("ColumnSpan"));
            graph.SetBinding(Grid.RowSpanProperty, new Binding("RowSpan"));
            graph.SetBinding(GraphRange.DataCntProperty, new Binding("Len"));

            graph.SetBinding(GraphRange.TitleProperty, new Binding("Title"));
            graph.SetBinding(GraphRange.IsAutoTargetProperty, new Binding("IsAutoTarget"));
            graph.SetBinding(GraphRange.IsPercentProperty, new Binding("IsPercent"));
            graph.SetBinding(GraphRange.YRangePercentProperty, new Binding("YRangePercent"));
            graph.SetBinding(GraphRange.TypeProperty, new Binding("Type"));
            graph.SetBinding(GraphRange.XAxisTypeProperty, new Binding("XType"));
            // Target and Alarm come from the gage's live dynamic area, not from graphparam, so
            // they follow the gage rather than the saved settings.
            graph.SetBinding(GraphRange.TargetProperty, new Binding("Target") { Source = gage.mDynAreaService.mDynArea });
            graph.SetBinding(GraphRange.AlarmProperty, new Binding("Alarm") { Source = gage.mDynAreaService.mDynArea });

            LANROTEC.Thick.BulkDataModule.BulkDataServiceClientAdv.BulkDataGraphTrend bulkdata_client = new LANROTEC.Thick.BulkDataModule.BulkDataServiceClientAdv.BulkDataGraphTrend();

            // Keeps the client's BM, Mix and Len following the matching graphparam settings.
            Misc.BindingOperations.SetBinding(graphparam, "BM", bulkdata_client, "BM", Misc.BindingOperations.BindingMode.OneWay);
            Misc.BindingOperations.SetBinding(graphparam, "Mix", bulkdata_client, "Mix", Misc.BindingOperations.BindingMode.OneWay);
            Misc.BindingOperations.SetBinding(graphparam, "Len", bulkdata_client, "Len", Misc.BindingOperations.BindingMode.OneWay);
            // FromBoltNo depends on two settings, so this callback is bound to both. With IsAll
            // true it sends MyBase.NULL_VALUE; otherwise it sends BeginNo.
            Misc.BindingOperations.SetBinding(graphparam, new string[] { "BeginNo", "IsAll" }, () =>
            {
                if (graphparam.IsAll)
                    bulkdata_client.FromBoltNo = MyBase.NULL_VALUE;
                else
                    bulkdata_client.FromBoltNo = graphparam.BeginNo;
            });
            // EndNo is passed through even when IsAll is set; only the start of the range is
            // replaced.
            Misc.BindingOperations.SetBinding(graphparam, "EndNo", bulkdata_client, "ToBoltNo", Misc.BindingOperations.BindingMode.OneWay);

            GraphRangeDataValueChanged trenddatachanged = new GraphRangeDataValueChanged();
            // The adapter keeps its own collection as the graph's DataSource and updates it from
            // Frame's change events.
            trenddatachanged.Init(bulkdata_client.Frame, graph);

            graph.SetBinding(GraphRange.Title2Property, new Binding("Info") { Source = bulkdata_client });

            // Takes the parameters from the sender's DataContext, which is graphparam here. Saving
            // writes the whole TrendGraphParams store, and the dialog is modal over the graph's
            // window.
            graph.ShowSettingDialogEvent += (sender, e) =>
                {
                    TrendGraphConfig config = new TrendGraphConfig();
                    TrendGraphItemParam param = (sender as GraphRange).DataContext as TrendGraphItemParam;
                    config.DataContext = param;
                    config.SaveEvent += (s, ea) =>
                        {
                            TrendGraphParams.Current.Save();
                        };
                    config.Owner = COMMON.GetWindow(graph);
                    config.ShowDialog();
                };

            // Adds the client to the gage's bulk-data client collection once its bindings and the
            // Frame adapter are set up.
            gage.mBulkDataClient.Add(bulkdata_client);
        }

        /// <summary>
        /// Converts each TrendDataCell reported by Frame's change events into a GraphRangeData for
        /// the graph, handling Add, Reset, Replace and Remove.
        /// </summary>
        public class GraphRangeDataValueChanged
        {
            private ObservableCollection<GraphRangeData> rangedata = new ObservableCollection<GraphRangeData>();

            public void Init(ObservableCollection<TrendDataCell> Frame, GraphRange graph)
            {
                Frame.CollectionChanged += trenddata_CollectionChanged;

                graph.DataSource = rangedata;
            }

            private void trenddata_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        {
                            foreach (TrendDataCell item in e.NewItems)
                            {
                                // InCtrl is true only for cells whose Type is FR_DATA_TYPE.MODEL.
                                rangedata.Add(new GraphRangeData()
                                {
                                    Avg = item.Avg,
                                    Sigma = item.Sigma,
                                    Time = item.Time,
                                    InCtrl = item.Type == FR_DATA_TYPE.MODEL
                                });
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // Reset empties the graph data.
                        rangedata.Clear();
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        {
                            // Replace overwrites entries from OldStartingIndex on, one per
                            // replaced item. For example, replacing two items at index 5 rewrites
                            // rangedata[5] and rangedata[6].
                            for (int i = 0; i < e.OldItems.Count; i++)
                            {
                                TrendDataCell item = (TrendDataCell)e.NewItems[i];
                                rangedata[i + e.OldStartingIndex] = new GraphRangeData()
                                {
                                    Avg = item.Avg,
                                    Sigma = item.Sigma,
                                    Time = item.Time,
                                    InCtrl = item.Type == FR_DATA_TYPE.MODEL
                                };
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        {
                            for (int i = 0; i < e.OldItems.Count; i++)
                            {
                                rangedata.RemoveAt(i + e.OldStartingIndex);
                            }
                        }
                        break;
                }
            }
        }

    }
}
