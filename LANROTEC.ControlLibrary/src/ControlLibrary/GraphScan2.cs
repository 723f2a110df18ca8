using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Forms.DataVisualization.Charting;

namespace LANROTEC.ControlLibrary
{
    /// <summary>
    /// GraphScan with a second data series (DataSource2), drawn as a line over the first with the
    /// same FirstBoltNo, Multi and EmptyValue.
    /// </summary>
    public class GraphScan2 : GraphScan
    {
        private ObservableCollection<int> _datasource2;
        public ObservableCollection<int> DataSource2
        {
            get { return _datasource2; }
            set
            {
                if (_datasource2 != null)
                    _datasource2.CollectionChanged -= dataSource2_CollectionChanged;
                _datasource2 = value;
                if (_datasource2 != null)
                    _datasource2.CollectionChanged += dataSource2_CollectionChanged;
                v.UpdateData = true;
            }
        }

        void dataSource2_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            v.UpdateData = true;
        }

        protected override void InitializeComponent2()
        {
            base.InitializeComponent2();
            chart1.Series.Add(new Series("Series 2")
            {
                ChartArea = "Default",
                ChartType = SeriesChartType.Line,
                Color = System.Drawing.Color.DarkOrange,
                BorderWidth = 2
            });
        }

        /// <summary>
        /// Every rebind of the first series recomputes its statistics here, so the second series
        /// is rebound with it.
        /// </summary>
        public override void UpdateCalState()
        {
            base.UpdateCalState();
            var series2 = chart1.Series["Series 2"];
            series2.Points.Clear();
            if (DataSource2 == null)
                return;
            for (int i = 0; i < DataSource2.Count; i++)
            {
                int j = series2.Points.AddXY(FirstBoltNo + i, DataSource2[i] / (double)Multi);
                series2.Points[j].IsEmpty = DataSource2[i] == EmptyValue;
            }
        }
    }
}
