/*
 * Draws a chart inside a WPF control by hosting a Windows Forms chart. The chart has a
 * range-column series and an average series, and it is fed from an observable collection of
 * GraphRangeData rows whose integer values are divided by Multi before they are plotted. Property
 * changes and collection changes only set dirty flags on the nested Refresh helper. Its
 * DispatcherTimer fires 0.1 s later on the UI thread, rebuilds the data points, then the Y axis,
 * then the X axis, and stops itself. Type picks one of three render modes, each with its own point
 * builder, Y-axis labeller and statistics text; the statistics string is stored in CalState and
 * shown as an X-axis custom label.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Forms.DataVisualization;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Threading;

namespace LANROTEC.ControlLibrary
{
    /// <summary>
    /// GraphRange.xaml 的交互逻辑
    /// </summary>
    public partial class GraphRange : UserControl, IGraphRange, INotifyPropertyChanged
    {
        #region Dependency property
        /// <summary>
        /// Each change callback re-raises PropertyChanged under the property's own name, and
        /// GraphRange_PropertyChanged turns those names into refresh flags, so setting a property
        /// redraws nothing synchronously.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(GraphRange),
            new PropertyMetadata("Title", (d, e) =>
            {
                (d as GraphRange).NotifyPropertyChanged("Title");
            }));

        public static readonly DependencyProperty Title2Property = DependencyProperty.Register("Title2", typeof(string), typeof(GraphRange),
            new PropertyMetadata("", (d, e) =>
            {
                (d as GraphRange).NotifyPropertyChanged("Title2");
            }));

        /// <summary>
        /// Holds the statistics text written by UpdateCalState_all or UpdateCalState_avg; the
        /// default equals the text they write when there are no usable rows. Its callback raises
        /// nothing, so a change here sets no refresh flag.
        /// </summary>
        public static readonly DependencyProperty CalStateProperty = DependencyProperty.Register("CalState", typeof(string), typeof(GraphRange),
            new PropertyMetadata("Max:null Min:null Avg:null 2σ:null", (d, e) =>
            {

            }));

        /// <summary>
        /// Sentinel compared against each row's raw Avg: a row whose Avg equals it is drawn as an
        /// empty point and is skipped by the statistics and by the auto-target search.
        /// </summary>
        public static readonly DependencyProperty EmptyValueProperty = DependencyProperty.Register("EmptyValue", typeof(int), typeof(GraphRange),
            new PropertyMetadata(99999998, (d, e) =>
            {
                (d as GraphRange).NotifyPropertyChanged("EmptyValue");
            }));

        /// <summary>
        /// Divisor applied to raw Avg, Sigma, Target and AutoTarget, and to Alarm outside percent
        /// mode, so with the default 100 a raw 3000 is drawn as 30.
        /// </summary>
        public static readonly DependencyProperty MultiProperty = DependencyProperty.Register("Multi", typeof(int), typeof(GraphRange),
            new PropertyMetadata(100, (d, e) =>
            {
                (d as GraphRange).NotifyPropertyChanged("Multi");
            }));

        public static readonly DependencyProperty IsPercentProperty = DependencyProperty.Register("IsPercent", typeof(bool), typeof(GraphRange),
            new PropertyMetadata(false, (d, e) =>
             {
                 (d as GraphRange).NotifyPropertyChanged("IsPercent");
             }));

        /// <summary>
        /// When true, GetActualTargetAlarm centres the Y axis on AutoTarget, the newest non-empty
        /// Avg, instead of on Target.
        /// </summary>
        public static readonly DependencyProperty IsAutoTargetProperty = DependencyProperty.Register("IsAutoTarget", typeof(bool), typeof(GraphRange),
            new PropertyMetadata(false, (d, e) =>
            {
                (d as GraphRange).NotifyPropertyChanged("IsAutoTarget");
            }));

        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register("Type", typeof(GraphRangeType), typeof(GraphRange),
            new PropertyMetadata(GraphRangeType.Sigma2, (d, e) =>
            {
                (d as GraphRange).NotifyPropertyChanged("Type");
            }));

        public static readonly DependencyProperty XAxisTypeProperty = DependencyProperty.Register("XAxisType", typeof(GraphRangeXAxisType), typeof(GraphRange),
            new PropertyMetadata(GraphRangeXAxisType.Time, (d, e) =>
            {
                (d as GraphRange).NotifyPropertyChanged("XAxisType");
            }));

        public static readonly DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(int), typeof(GraphRange),
            new PropertyMetadata(3000, (d, e) =>
            {
                (d as GraphRange).NotifyPropertyChanged("Target");
            }));
        /// <summary>
        /// Width of one alarm band in raw units; in percent mode it is read as a fraction of
        /// Target. The inner limit sits one band from the centre and the outer limit two bands from
        /// it.
        /// </summary>
        public static readonly DependencyProperty AlarmProperty = DependencyProperty.Register("Alarm", typeof(int), typeof(GraphRange),
            new PropertyMetadata(1000, (d, e) =>
            {
                (d as GraphRange).NotifyPropertyChanged("Alarm");
            }));

        public static readonly DependencyProperty HasCtrlLineProperty = DependencyProperty.Register("HasCtrlLine", typeof(bool), typeof(GraphRange),
            new PropertyMetadata(false, (d, e) =>
            {
                (d as GraphRange).NotifyPropertyChanged("HasCtrlLine");
            }));

        public static readonly DependencyProperty CtrlLineProperty = DependencyProperty.Register("CtrlLine", typeof(int), typeof(GraphRange),
            new PropertyMetadata(1000, (d, e) =>
            {
                (d as GraphRange).NotifyPropertyChanged("CtrlLine");
            }));

        /// <summary>
        /// Multiplier on the band width: the Y half-range is the alarm band times this value, so
        /// the default 3 shows three bands on each side of the centre.
        /// </summary>
        public static readonly DependencyProperty YRangePercentProperty = DependencyProperty.Register("YRangePercent", typeof(double), typeof(GraphRange),
            new PropertyMetadata(3.0, (d, e) =>
            {
                (d as GraphRange).NotifyPropertyChanged("YRangePercent");
            }));

        /// <summary>
        /// Fixes the X axis to 0..DataCnt and sets the width of the statistics label row,
        /// independent of how many rows the source holds.
        /// </summary>
        public static readonly DependencyProperty DataCntProperty = DependencyProperty.Register("DataCnt", typeof(int), typeof(GraphRange),
            new PropertyMetadata(80, (d, e) =>
            {
                (d as GraphRange).NotifyPropertyChanged("DataCnt");
            }));
        #endregion

        #region IObject Property
        /// <summary>
        /// Raw (not yet divided) auto target recomputed by UpdateAutoTarget; a change raises
        /// "AutoTarget", which marks both the Y axis and the data dirty.
        /// </summary>
        int autotarget = 30;
        protected int AutoTarget
        {
            get
            {
                return autotarget;
            }
            set
            {
                if (autotarget != value)
                {
                    autotarget = value;
                    NotifyPropertyChanged("AutoTarget");
                }
            }
        }
        public string Title
        {
            get
            {
                return GetValue(TitleProperty) as string;
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }
        public string Title2
        {
            get
            {
                return GetValue(Title2Property) as string;
            }
            set
            {
                SetValue(Title2Property, value);
            }
        }
        public string CalState
        {
            get
            {
                return (string)GetValue(CalStateProperty);
            }
            set
            {
                SetValue(CalStateProperty, value);
            }
        }
        public int EmptyValue
        {
            get
            {
                return (int)GetValue(EmptyValueProperty);
            }
            set
            {
                SetValue(EmptyValueProperty, value);
            }
        }
        public int Multi
        {
            get
            {
                return (int)GetValue(MultiProperty);
            }
            set
            {
                SetValue(MultiProperty, value);
            }
        }
        public bool IsPercent
        {
            get
            {
                return (bool)GetValue(IsPercentProperty);
            }
            set
            {
                SetValue(IsPercentProperty, value);
            }
        }
        public bool IsAutoTarget
        {
            get
            {
                return (bool)GetValue(IsAutoTargetProperty);
            }
            set
            {
                SetValue(IsAutoTargetProperty, value);
            }
        }

        public GraphRangeType Type
        {
            get
            {
                return (GraphRangeType)GetValue(TypeProperty);
            }
            set
            {
                SetValue(TypeProperty, value);
            }
        }
        public GraphRangeXAxisType XAxisType
        {
            get
            {
                return (GraphRangeXAxisType)GetValue(XAxisTypeProperty);
            }
            set
            {
                SetValue(XAxisTypeProperty, value);
            }
        }

        public int Target
        {
            get
            {
                return (int)GetValue(TargetProperty);
            }
            set
            {
                SetValue(TargetProperty, value);
            }
        }
        public int Alarm
        {
            get
            {
                return (int)GetValue(AlarmProperty);
            }
            set
            {
                SetValue(AlarmProperty, value);
            }
        }

        public bool HasCtrlLine
        {
            get
            {
                return (bool)GetValue(HasCtrlLineProperty);
            }
            set
            {
                SetValue(HasCtrlLineProperty, value);
            }
        }
        public int CtrlLine
        {
            get
            {
                return (int)GetValue(CtrlLineProperty);
            }
            set
            {
                SetValue(CtrlLineProperty, value);
            }
        }


        public double YRangePercent
        {
            get
            {
                return (double)GetValue(YRangePercentProperty);
            }
            set
            {
                SetValue(YRangePercentProperty, value);
            }
        }
        public int DataCnt
        {
            get
            {
                return (int)GetValue(DataCntProperty);
            }
            set
            {
                SetValue(DataCntProperty, value);
            }
        }

        ObservableCollection<GraphRangeData> _datasource;
        /// <summary>
        /// Kept in a field so the very same delegate instance can be unsubscribed from the old
        /// collection when DataSource is replaced.
        /// </summary>
        private NotifyCollectionChangedEventHandler _dataSource_CollectionChanged;
        public ObservableCollection<GraphRangeData> DataSource
        {
            get
            {
                return _datasource;
            }
            // Detaches from the previous collection, attaches to the new one and marks the data
            // dirty; null is accepted, and the next refresh then shows the empty placeholder.
            set
            {
                if (_datasource != null)
                    _datasource.CollectionChanged -= _dataSource_CollectionChanged;

                _datasource = value;

                if (_datasource != null)
                    _datasource.CollectionChanged += _dataSource_CollectionChanged;
                mRefresh.UpdateData = true;
            }
        }
        #endregion

        public event EventHandler ShowSettingDialogEvent;
        bool DataSourceIsEmpty = false;
        /// <summary>
        /// Shared dirty-flag scheduler; all redraw work after construction runs from its timer
        /// tick.
        /// </summary>
        Refresh mRefresh;
        public GraphRange()
        {
            this.InitializeComponent();
            InitializeComponent2();
            // Must be assigned before DataSource can be set, because the setter subscribes this
            // field and would otherwise add a null handler.
            _dataSource_CollectionChanged = new NotifyCollectionChangedEventHandler(dataSource_CollectionChanged);
            this.PropertyChanged += new PropertyChangedEventHandler(GraphRange_PropertyChanged);
            // The Refresh constructor already starts the timer, so the first tick runs about 0.1 s
            // after construction; the X and Y flags make that tick lay out both axes even with no
            // data.
            mRefresh = new Refresh(this);
            mRefresh.UpdateX = true;
            mRefresh.UpdateY = true;

            // Until a data refresh runs, the chart shows the empty placeholder point.
            CheckDataSourceEmpty();
        }

        /// <summary>
        /// Target, band, auto-target, percent and mode changes redo both the axis and the points,
        /// because point colours and the average series' chart type depend on them. DataCnt and
        /// XAxisType only redo the X axis. Names not listed here, such as Multi and EmptyValue, set
        /// no flag.
        /// </summary>
        void GraphRange_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Target" || e.PropertyName == "Alarm" || e.PropertyName == "YRangePercent"
                || e.PropertyName == "AutoTarget" || e.PropertyName == "IsAutoTarget" || e.PropertyName == "IsPercent" || e.PropertyName == "Type")
            {
                mRefresh.UpdateY = true;
                mRefresh.UpdateData = true;
            }
            else if (e.PropertyName == "DataCnt")
            {
                mRefresh.UpdateX = true;
            }
            else if (e.PropertyName == "XAxisType")
            {
                mRefresh.UpdateX = true;
            }
        }

        /// <summary>
        /// Builds the chart area and both series in code. The names "chartArea1", "series_sigma"
        /// and "series_avg" are looked up by string throughout the class, so renaming one here
        /// means renaming every lookup.
        /// </summary>
        private void InitializeComponent2()
        {
            ChartArea chartArea = new ChartArea();
            Series series_sigma = new Series();
            Series series_avg = new Series();

            this.chart1.Name = "chart1";
            this.chart1.BackColor = System.Drawing.Color.Transparent;
            chartArea.Name = "chartArea1";
            chartArea.AxisX.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            chartArea.AxisX.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea.AxisX.MajorGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea.AxisX.IsMarksNextToAxis = false;
            chartArea.AxisX.IsLabelAutoFit = true;
            chartArea.AxisX.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.DecreaseFont;
            chartArea.AxisX.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;

            chartArea.AxisY.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            chartArea.AxisY.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea.AxisY.MajorGrid.LineColor= System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));


            chartArea.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            this.chart1.ChartAreas.Add(chartArea);

            series_sigma.Name = "series_sigma";
            series_sigma.ChartArea = chartArea.Name;
            // RangeColumn points carry two Y values, upper then lower, which is why AddXY is
            // called with two Y arguments and YValues[0] and YValues[1] are written for this
            // series.
            series_sigma.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.RangeColumn;
            series_sigma.Color = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(65)))), ((int)(((byte)(140)))), ((int)(((byte)(240)))));
            series_sigma.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(180)))), ((int)(((byte)(26)))), ((int)(((byte)(59)))), ((int)(((byte)(105)))));
            series_sigma.BorderWidth = 2;
            series_sigma.ShadowColor = System.Drawing.Color.Black;
            series_sigma.ShadowOffset = 2;
            series_sigma.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Int32;
            series_sigma.YValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Double;
            this.chart1.Series.Add(series_sigma);

            series_avg.Name = "series_avg";
            series_avg.ChartArea = chartArea.Name;
            // Spline is the default look; DataBindAll_avg switches this series to Column and
            // UpdateAxisY_all switches it back.
            series_avg.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline;
            series_avg.Color = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(65)))), ((int)(((byte)(140)))), ((int)(((byte)(240)))));
            series_avg.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(180)))), ((int)(((byte)(26)))), ((int)(((byte)(59)))), ((int)(((byte)(105)))));
            series_avg.BorderWidth = 3;
            series_avg.ShadowColor = System.Drawing.Color.Black;
            series_avg.ShadowOffset = 2;
            series_avg.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Int32;
            series_avg.YValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Double;
            this.chart1.Series.Add(series_avg);

            // Routes every chart PrePaint to the virtual Chart1_PrePaint so derived classes can
            // draw on the chart.
            chart1.PrePaint += new EventHandler<ChartPaintEventArgs>(Chart1_PrePaint);
        }

        public void UpdateCtrlLine()
        {

        }

        /// <summary>
        /// Overridable hook run before each chart paint; it does nothing here.
        /// </summary>
        protected virtual void Chart1_PrePaint(object sender, ChartPaintEventArgs e)
        {

        }

        /// <summary>
        /// Any add, remove, replace, move or reset only marks the data dirty, so a burst of changes
        /// within 0.1 s collapses into one rebuild.
        /// </summary>
        private void dataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            mRefresh.UpdateData = true;
        }

        private void DataBindAll()
        {
            CheckDataSourceEmpty();
            // AutoTarget must be current before points are coloured, because GetActualTargetAlarm
            // reads it while each point is built.
            UpdateAutoTarget();
            switch (Type)
            {
                case GraphRangeType.All:
                    DataBindAll_all();
                    break;
                case GraphRangeType.Avg:
                    DataBindAll_avg();
                    break;
                case GraphRangeType.Sigma2:
                    DataBindAll_2sigma();
                    break;
            }
            // Runs after the bind because it labels the points just created and re-applies or
            // clears the statistics label row for the current mode.
            UpdateXType();
        }

        /// <summary>
        /// All and Avg show the statistics text as an X-axis label row; Sigma2 clears that row.
        /// </summary>
        private void UpdateDataCalRange()
        {
            switch (Type)
            {
                case GraphRangeType.All:
                    UpdateDataCalRange_avg();
                    break;
                case GraphRangeType.Avg:
                    UpdateDataCalRange_avg();
                    break;
                case GraphRangeType.Sigma2:
                    UpdateDataCalRange_2sigma();
                    break;
            }
        }

        protected void CheckDataSourceEmpty()
        {
            // With no rows, both series are emptied and series_sigma gets one placeholder point at
            // x 0 with upper 10 and lower -10, flagged IsEmpty so the chart treats it as an empty
            // point.
            if (this.DataSource == null || this.DataSource.Count() == 0)
            {
                this.chart1.Series["series_avg"].Points.Clear();
                this.chart1.Series["series_sigma"].Points.Clear();
                chart1.Series["series_sigma"].Points.AddXY(0, 10, -10);
                chart1.Series["series_sigma"].Points[0].IsEmpty = true;
                DataSourceIsEmpty = true;
            }
            else
            {
                DataSourceIsEmpty = false;
            }
        }

        /// <summary>
        /// Raises ShowSettingDialogEvent with this control as sender; nothing happens when no
        /// handler is attached.
        /// </summary>
        public void Button_Click(object sender, RoutedEventArgs e)
        {
            if (ShowSettingDialogEvent != null)
                ShowSettingDialogEvent(this, new EventArgs());
        }

        private void UpdateXRange()
        {
            this.chart1.ChartAreas["chartArea1"].AxisX.Minimum = 0;
            // The range is fixed by DataCnt rather than the row count; with the default 80, a row
            // at index 90 lies beyond the right edge.
            this.chart1.ChartAreas["chartArea1"].AxisX.Maximum = DataCnt;
        }

        private void UpdateXType()
        {
            UpdateDataCalRange();
            if (DataSource == null) return;
            switch (XAxisType)
            {
                case GraphRangeXAxisType.Index:
                    // Each index is checked against the point count because in Avg mode
                    // series_sigma has no points and in Sigma2 mode series_avg has none.
                    for (int index = 0; index < DataSource.Count(); index++)
                    {
                        if (index < this.chart1.Series["series_sigma"].Points.Count)
                        {
                            var p = this.chart1.Series["series_sigma"].Points[index];
                            // A null AxisLabel leaves the chart to show the numeric X value, which
                            // is the row index.
                            p.AxisLabel = null;
                        }
                        if (index < this.chart1.Series["series_avg"].Points.Count)
                        {
                            var p = this.chart1.Series["series_avg"].Points[index];
                            p.AxisLabel = null;
                        }
                    }
                    break;
                case GraphRangeXAxisType.Time:
                    for (int index = 0; index < DataSource.Count(); index++)
                    {
                        if (index < this.chart1.Series["series_sigma"].Points.Count)
                        {
                            var p = this.chart1.Series["series_sigma"].Points[index];
                            // Labels the point with the row's Time in 24-hour hours and minutes,
                            // e.g. "14:05".
                            p.AxisLabel = (DataSource[index]).Time.ToString("HH:mm");
                        }
                        if (index < this.chart1.Series["series_avg"].Points.Count)
                        {
                            var p = this.chart1.Series["series_avg"].Points[index];
                            p.AxisLabel = (DataSource[index]).Time.ToString("HH:mm");
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Walks the rows from newest to oldest and takes the first Avg that is not EmptyValue,
        /// falling back to Target. Example: Avgs [3050, 3100, 99999998] with the default EmptyValue
        /// give AutoTarget 3100.
        /// </summary>
        private void UpdateAutoTarget()
        {
            AutoTarget = Target;
            if (DataSource != null)
            {
                for (int i = 0; i < DataSource.Count(); ++i)
                {
                    if (DataSource[DataSource.Count() - 1 - i].Avg != EmptyValue)
                    {
                        AutoTarget = DataSource[DataSource.Count() - 1 - i].Avg;
                        break;
                    }
                }
            }
        }

        private void UpdateAxisY()
        {
            switch (Type)
            {
                case GraphRangeType.Sigma2:
                    UpdateAxisY_2sigma();
                    break;
                case GraphRangeType.All:
                    UpdateAxisY_all();
                    break;
                case GraphRangeType.Avg:
                    UpdateAxisY_avg();
                    break;
            }
        }

        /// <summary>
        /// Places text s at value p by giving the label a from/to span centred on p; the span
        /// equals the full axis height.
        /// </summary>
        protected void SetCustomLabel(Axis axisY, double p, string s, GridTickTypes gt, System.Drawing.Color c)
        {
            double m = Multi;
            double range = axisY.Maximum - axisY.Minimum;
            double max = p + range / 2;
            double min = p - range / 2;
            CustomLabel cl = axisY.CustomLabels.Add(max, min, s);
            cl.GridTicks = gt;
            cl.ForeColor = c;
        }

        /// <summary>
        /// Same centring as SetCustomLabel. The text is p with one decimal, plus "%" in percent
        /// mode, prefixed by message when one is given. Because "N1" is culture-formatted, large
        /// values may get group separators.
        /// </summary>
        protected virtual void SetCustomLabel_2sigma(Axis axisY, double p, GridTickTypes gt, System.Drawing.Color c, Boolean ispercent, string message)
        {
            double m = Multi;
            double range = axisY.Maximum - axisY.Minimum;
            double max = p + range / 2;
            double min = p - range / 2;
            CustomLabel cl;

            string label;
            if (!ispercent)
            {
                label = p.ToString("N1");
            }
            else
            {
                label = p.ToString("N1") + "%";
            }
            if (!string.IsNullOrEmpty(message))
                label = message + " " + label;
            cl = axisY.CustomLabels.Add(max, min, label);
            cl.GridTicks = gt;
            cl.ForeColor = c;
        }

        /// <summary>
        /// Y axis for Sigma2 mode, symmetric around zero. Example: Alarm 1000 and Multi 100 give
        /// sigma 10 and, with YRangePercent 3, yrange 30. In percent mode with Target 3000, sigma
        /// is 33.3 and yrange 100.
        /// </summary>
        protected virtual void UpdateAxisY_2sigma()
        {
            int m = Multi;
            double sigma;
            double yrange;
            
            if(IsPercent && Target != 0)
            {
                sigma = ((double)100 * Alarm / Target);
                yrange = sigma * YRangePercent;
            }
            else
            {
                sigma = (double)Alarm / m;
                yrange = sigma * YRangePercent;
            }
            // Floor on the scale: if either value is too small, both are reset together so the
            // axis never collapses, e.g. Alarm 5 with Multi 100 gives 0.05, which becomes 0.1 and
            // 0.3.
            if (sigma < 0.1 || yrange < 0.3)
            {
                sigma = 0.1;
                yrange = 0.3;
            }

            Axis axisY = this.chart1.ChartAreas["chartArea1"].AxisY;
            axisY.Crossing = 0;
            axisY.Minimum = -yrange;
            axisY.Maximum = yrange;

            axisY.CustomLabels.Clear();
            SetCustomLabel_2sigma(axisY, sigma, GridTickTypes.All, System.Drawing.Color.DarkGoldenrod,IsPercent,null);
            SetCustomLabel_2sigma(axisY, -sigma, GridTickTypes.All, System.Drawing.Color.DarkGoldenrod, IsPercent, null);
            SetCustomLabel_2sigma(axisY, sigma * 2, GridTickTypes.All, System.Drawing.Color.Red, IsPercent, null);
            SetCustomLabel_2sigma(axisY, -sigma * 2, GridTickTypes.All, System.Drawing.Color.Red, IsPercent, null);
            // Edge values get a tick-mark-only label unless an edge already coincides with a band
            // line, which would print the same value twice.
            if (yrange != sigma && yrange != sigma * 2)
            {
                SetCustomLabel_2sigma(axisY, axisY.Minimum, GridTickTypes.TickMark, System.Drawing.Color.Black, IsPercent, null);
                SetCustomLabel_2sigma(axisY, axisY.Maximum, GridTickTypes.TickMark, System.Drawing.Color.Black, IsPercent, null);
            }
            // When the range does not reach the first band line, two extra gridlines are added at
            // plus and minus half the range (midpoint 0, quarter of the 2×yrange span).
            if (yrange <= sigma)
            {
                SetCustomLabel_2sigma(axisY, (axisY.Maximum + axisY.Minimum) / 2 - (axisY.Maximum - axisY.Minimum) / 4, GridTickTypes.All, System.Drawing.Color.Black, IsPercent, null);
                SetCustomLabel_2sigma(axisY, (axisY.Maximum + axisY.Minimum) / 2 + (axisY.Maximum - axisY.Minimum) / 4, GridTickTypes.All, System.Drawing.Color.Black, IsPercent, null);
            }
        }

        /// <summary>
        /// Builds or updates one range bar of height ±2σ around zero and colours it by comparing 2σ
        /// with the alarm band.
        /// </summary>
        protected virtual void UpdateOnePoint_2sigma(int index)
        {
            int m = Multi;
            int emptyvalue = EmptyValue;
            DataPoint p;
            // The bar half-height is two sigmas, e.g. raw Sigma 600 with Multi 100 gives 12.
            double sigma = (2 * (double)DataSource[index].Sigma) / m;
            double avg = (double)DataSource[index].Avg / m;
            if (IsPercent)
            {
                if (avg <= 0)
                {
                    sigma = 0;
                }
                else
                {
                    // In percent mode 2σ becomes a percentage of the row's average, e.g. 12
                    // against avg 30 gives 40; a non-positive average yields 0.
                    sigma = sigma / avg * 100;  //將sigma轉換成%
                }
            }
            // New indices are appended; existing points are rewritten in place, which applies when
            // points were not cleared before this call.
            if (index >= this.chart1.Series["series_sigma"].Points.Count)
            {
                chart1.Series["series_sigma"].Points.AddXY(index, sigma, -sigma);
                p = this.chart1.Series["series_sigma"].Points[index];
            }
            else
            {
                p = this.chart1.Series["series_sigma"].Points[index];
                p.YValues[0] = sigma;
                p.YValues[1] = -sigma;
                p.XValue = index;
            }
            // A row whose Avg is the sentinel keeps its point but is flagged empty and keeps its
            // previous colour.
            if (DataSource[index].Avg == emptyvalue)
            {
                p.IsEmpty = true;
            }
            else
            {
                p.IsEmpty = false;
                double alarm;
                if (IsPercent)
                    alarm = 100 * (double)Alarm / Target;
                else
                    alarm = (double)Alarm / m;
                double alarm2 = alarm * 2;
                System.Drawing.Color c;
                // Example: alarm 10, so 2σ above 20 is red, above 10 up to 20 is orange, and 10 or
                // below is green; a 2σ of 12 is orange.
                if (sigma > alarm2) c = System.Drawing.Color.Red;
                else if (sigma > alarm) c = System.Drawing.Color.Orange;
                else c = System.Drawing.Color.Green;
                p.BorderColor = c;
                p.Color = c;
            }
        }

        /// <summary>
        /// Clears series_avg too, so Sigma2 mode shows bars only, then puts the placeholder back if
        /// there are no rows.
        /// </summary>
        private void DataBindAll_2sigma()
        {
            this.chart1.Series["series_avg"].Points.Clear();
            this.chart1.Series["series_sigma"].Points.Clear();
            if (DataSource != null)
            {
                for (int index = 0; index < DataSource.Count(); index++)
                {
                    UpdateOnePoint_2sigma(index);
                }
            }
            CheckDataSourceEmpty();
        }

        /// <summary>
        /// Sigma2 mode shows no statistics row under the X axis.
        /// </summary>
        private void UpdateDataCalRange_2sigma()
        {
            var axis = this.chart1.ChartAreas["chartArea1"].AxisX;
            axis.CustomLabels.Clear();
        }
        private void UpdateAxisY_all()
        {
                // Restores the line look that Avg mode replaced with columns, then reuses the
                // Avg-mode axis, since both modes centre on the target.
                chart1.Series["series_avg"].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Spline;
            UpdateAxisY_avg();
        }
        /// <summary>
        /// Builds one band from avg-2σ to avg+2σ plus one average point, and colours the band by
        /// where either end falls relative to the target's limits.
        /// </summary>
        protected virtual void UpdateOnePoint_all(int index)
        {
            int m = Multi;
            int emptyvalue = EmptyValue;
            DataPoint p1, p2;
            double sigma = (2 * (double)DataSource[index].Sigma) / m;
            double avg = (double)DataSource[index].Avg / m;
            if (index >= this.chart1.Series["series_sigma"].Points.Count)
            {
                chart1.Series["series_sigma"].Points.AddXY(index, avg + sigma, avg - sigma);
                p1 = this.chart1.Series["series_sigma"].Points[index];
                chart1.Series["series_avg"].Points.AddXY(index, avg);
                p2 = this.chart1.Series["series_avg"].Points[index];
            }
            else
            {
                p1 = this.chart1.Series["series_sigma"].Points[index];
                p1.YValues[0] = avg + sigma;
                p1.YValues[1] = avg - sigma;
                p1.XValue = index;
                p2 = this.chart1.Series["series_avg"].Points[index];
                p2.YValues[0] = avg;
                p2.XValue = index;
            }
            if (DataSource[index].Avg == emptyvalue)
            {
                p1.IsEmpty = true;
                p2.IsEmpty = true;
            }
            else
            {
                p1.IsEmpty = false;
                double target, alarm, yrange;
                bool ispercent;
                // The limits depend only on properties, not on the row, so every point in one bind
                // gets the same values.
                GetActualTargetAlarm(out target, out alarm, out yrange, out ispercent);
                double range = alarm;
                double ctrlrange = alarm * 2;
                System.Drawing.Color c;
                // Red if either end is more than two bands from target, otherwise orange if more
                // than one band. Example: target 30, alarm 10, avg 35, 2σ 8 gives ends 43 and 27;
                // 43 exceeds 40, so the band is orange.
                if (avg + sigma > target + ctrlrange || avg + sigma < target - ctrlrange)
                {
                    c = System.Drawing.Color.Red;
                }
                else if (avg - sigma > target + ctrlrange || avg - sigma < target - ctrlrange)
                {
                    c = System.Drawing.Color.Red;
                }
                else if (avg + sigma > target + range || avg + sigma < target - range)
                {
                    c = System.Drawing.Color.Orange;
                }
                else if (avg - sigma > target + range || avg - sigma < target - range)
                {
                    c = System.Drawing.Color.Orange;
                }
                else
                {
                    c = System.Drawing.Color.Green;
                }
                p1.BorderColor = c;
                p1.Color = c;

                // Average points are reset to the series' own colours, so only the band carries
                // the alarm colour.
                p2.Color=(System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(65)))), ((int)(((byte)(140)))), ((int)(((byte)(240))))));
                p2.BorderColor = (System.Drawing.Color.FromArgb(((int)(((byte)(180)))), ((int)(((byte)(26)))), ((int)(((byte)(59)))), ((int)(((byte)(105))))));
            }
        }

        /// <summary>
        /// Rebuilds both series for All mode, then refreshes the statistics text and its label row.
        /// </summary>
        private void DataBindAll_all()
        {
            this.chart1.Series["series_avg"].Points.Clear();
            this.chart1.Series["series_sigma"].Points.Clear();
            if (DataSource != null)
            {
                for (int index = 0; index < DataSource.Count(); index++)
                {
                    UpdateOnePoint_all(index);
                }
            }
            CheckDataSourceEmpty();
            UpdateCalState_all();
        }

        /// <summary>
        /// Statistics over the pooled band ends, upper and lower, of every non-empty row. Example:
        /// Avg 3000, Sigma 100, Multi 100 gives values 32 and 28, so avg 30, max 32, min 28, sample
        /// variance 8, and the text "Max:32.0 Min:28.0 Avg:30.0 2σ:5.7".
        /// </summary>
        private void UpdateCalState_all()
        {
            int empty = EmptyValue;
            double m = Multi;
            string calstr;
            if (DataSource == null)
            {
                calstr = "Max:null Min:null Avg:null 2σ:null";
            }
            else
            {
                var maxs = DataSource.Where(data => data.Avg != empty).Select(data => data.Avg + data.Sigma * 2);
                var mins = DataSource.Where(data => data.Avg != empty).Select(data => data.Avg - data.Sigma * 2);
                List<int> all = new List<int>();
                all.AddRange(maxs);
                all.AddRange(mins);
                if (all.Count() == 0)
                {
                    calstr = "Max:null Min:null Avg:null 2σ:null";
                }
                else
                {
                    double avg = all.Average() / m;
                    double max = all.Max() / m;
                    double min = all.Min() / m;
                    double variance = 0;
                    foreach (int i in all)
                        variance += Math.Pow((avg - (double)i / m), 2);
                    // Sample variance, dividing by count minus one; in this mode the pool always
                    // holds two entries per row.
                    variance = variance / (all.Count() - 1);
                    double sigma = Math.Sqrt(variance);
                    // Percent form shows max and min as offsets from the average and 2σ as a share
                    // of it; the example above gives "Max:+6.7% Min:-6.7% Avg:30.0 2σ:18.9%".
                    if (IsPercent)
                    {
                        calstr = "Max:+" + (max / avg * 100 - 100).ToString("N1") + "% " +
                        "Min:-" + ((double)100 - (min / avg * 100)).ToString("N1") + "% " +
                        "Avg:" + (avg).ToString("N1")
                        + " 2σ:" + ((sigma / avg * 2) * 100).ToString("N1") + "%";
                    }
                    else
                    {
                        calstr = "Max:" + max.ToString("N1") + " " +
                        "Min:" + min.ToString("N1") + " " +
                        "Avg:" + (avg).ToString("N1") + " 2σ:" + (sigma * 2).ToString("N1");
                    }
                }
            }
            CalState = calstr;
            // Writes the new CalState into the X-axis label row right away instead of waiting for
            // UpdateXType.
            UpdateDataCalRange_avg();
        }

        /// <summary>
        /// Like SetCustomLabel_2sigma, but in percent mode the text is the offset from the axis
        /// midpoint as a percentage of that midpoint. Example: midpoint 30 and p 40 give "33.3%",
        /// and p 0 gives "-100.0%".
        /// </summary>
        protected void SetCustomLabel(Axis axisY, double p, GridTickTypes gt, System.Drawing.Color c, bool ispercent,string message)
        {
            double m = Multi;
            double range = axisY.Maximum - axisY.Minimum;
            double max = p + range / 2;
            double min = p - range / 2;
            double crossing = (axisY.Maximum + axisY.Minimum) / 2;
            CustomLabel cl;
            string label;
            if (!ispercent)
            {
                label = p.ToString("N1");
            }
            else
            {
                // The midpoint itself is shown as its plain value, since its offset would be 0%.
                if (crossing == p)
                {
                    label = p.ToString("N1");
                }
                else
                {
                    label = ((p - crossing) / crossing * 100).ToString("N1") + "%";
                }
            }
            if (!string.IsNullOrEmpty(message))
                label = message + " " + label;
            cl = axisY.CustomLabels.Add(max, min, label);
            cl.GridTicks = gt;
            cl.ForeColor = c;
        }

        /// <summary>
        /// Resolves the centre, band width and half-range shared by the Avg and All modes. The
        /// target is AutoTarget or Target divided by Multi.
        /// </summary>
        private void GetActualTargetAlarm(out double target, out double alarm, out double yrange, out bool ispercent)
        {
            int m = Multi;
            if (IsAutoTarget) target = (double)AutoTarget / m;
            else target = (double)Target / m;
            ispercent = IsPercent;
            // Percent mode is dropped unless Target is positive, Alarm is non-negative and the
            // resolved target is positive; this keeps the Alarm/Target division and the percent
            // labels meaningful.
            if (!((ispercent && Target > 0) && Alarm >= 0)||target<=0)
                ispercent = false;
            if (ispercent)
            {
                // In percent mode the band is Alarm as a fraction of Target applied to the actual
                // target. Example: auto target 31, Alarm 1000, Target 3000 give a band of 10.33.
                alarm = target * (double)Alarm / Target;
                yrange = alarm * YRangePercent;
            }
            else
            {
                alarm = (double)Alarm / m;
                yrange = alarm * YRangePercent;
            }
            // Same floor as the Sigma2 axis: both values are reset together if either is too
            // small.
            if (alarm < 0.1 || yrange < 0.3)
            {
                alarm = 0.1;
                yrange = 0.3;
            }
        }

        /// <summary>
        /// Y axis centred on the target. Example: Target 3000, Alarm 1000, Multi 100, YRangePercent
        /// 3 give an axis from 0 to 60 with lines at 30, 20/40 and 10/50, and edge ticks at 0 and
        /// 60.
        /// </summary>
        protected virtual void UpdateAxisY_avg()
        {
            double alarm, target, yrange;
            bool ispercent;
            GetActualTargetAlarm(out target, out alarm, out yrange, out ispercent);

            Axis axisY = this.chart1.ChartAreas["chartArea1"].AxisY;
            axisY.Crossing = target;
            axisY.Minimum = target - yrange;
            axisY.Maximum = target + yrange;

            axisY.CustomLabels.Clear();
            // The centre label is always shown as a plain value; percent text would only read as
            // an offset of zero.
            SetCustomLabel(axisY, target, GridTickTypes.All, System.Drawing.Color.Green, false, null);
            SetCustomLabel(axisY, target + alarm, GridTickTypes.All, System.Drawing.Color.DarkGoldenrod, ispercent,null);
            SetCustomLabel(axisY, target - alarm, GridTickTypes.All, System.Drawing.Color.DarkGoldenrod, ispercent,null);
            SetCustomLabel(axisY, target + alarm * 2, GridTickTypes.All, System.Drawing.Color.Red, ispercent,null);
            SetCustomLabel(axisY, target - alarm * 2, GridTickTypes.All, System.Drawing.Color.Red, ispercent,null);
            // Edge labels are skipped when an edge already holds a band line.
            if (yrange != alarm && yrange != alarm * 2)
            {
                SetCustomLabel(axisY, axisY.Minimum, GridTickTypes.TickMark, System.Drawing.Color.Black, ispercent,null);
                SetCustomLabel(axisY, axisY.Maximum, GridTickTypes.TickMark, System.Drawing.Color.Black, ispercent,null);
            }
            // When the range does not reach the first band, gridlines are added halfway between
            // the target and each edge.
            if (yrange <= alarm)
            {
                SetCustomLabel(axisY, target - yrange / 2, GridTickTypes.All, System.Drawing.Color.Black, ispercent, null);
                SetCustomLabel(axisY, target + yrange / 2, GridTickTypes.All, System.Drawing.Color.Black, ispercent, null);
            }
        }

        /// <summary>
        /// Builds or updates one average point and colours it by its distance from the target.
        /// </summary>
        protected virtual void UpdateOnePoint_avg(int index)
        {
            int m = Multi;
            int emptyvalue = EmptyValue;
            DataPoint p;
            double avg = (double)DataSource[index].Avg / m;
            if (index >= this.chart1.Series["series_avg"].Points.Count)
            {
                chart1.Series["series_avg"].Points.AddXY(index, avg);
                p = this.chart1.Series["series_avg"].Points[index];
            }
            else
            {
                p = this.chart1.Series["series_avg"].Points[index];
                p.YValues[0] = avg;
                p.XValue = index;
            }
            if (DataSource[index].Avg == emptyvalue)
            {
                p.IsEmpty = true;
            }
            else
            {
                p.IsEmpty = false;
                double target, alarm, yrange;
                bool ispercent;
                GetActualTargetAlarm(out target, out alarm, out yrange, out ispercent);
                double range = alarm;
                double ctrlrange = alarm * 2;
                System.Drawing.Color c;
                // Example: target 30, alarm 10: an average of 52 is red, 38 is orange and 33 is
                // green.
                if (avg > target + ctrlrange || avg < target - ctrlrange)
                {
                    c = System.Drawing.Color.Red;
                }
                else if (avg > target + range || avg < target - range)
                {
                    c = System.Drawing.Color.Orange;
                }
                else
                {
                    c = System.Drawing.Color.Green;
                }
                p.BorderColor = c;
                p.Color = c;
            }
        }

        private void DataBindAll_avg()
        {            
            // Avg mode draws averages as columns; UpdateAxisY_all restores the line when the mode
            // changes to All.
            chart1.Series["series_avg"].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Column;
            this.chart1.Series["series_avg"].Points.Clear();
            this.chart1.Series["series_sigma"].Points.Clear();
            if (DataSource != null)
            {
                for (int index = 0; index < DataSource.Count(); index++)
                {
                    UpdateOnePoint_avg(index);
                }
            }
            CheckDataSourceEmpty();
            UpdateCalState_avg();
        }

        /// <summary>
        /// Statistics over the averages of non-empty rows. Example: Avgs 2900 and 3100 with Multi
        /// 100 give avg 30, max 31, min 29, sample variance 2, and 2σ shown as 2.8.
        /// </summary>
        private void UpdateCalState_avg()
        {
            int empty = EmptyValue;
            double m = Multi;
            string calstr;
            if (DataSource == null)
            {
                calstr = "Max:null Min:null Avg:null 2σ:null";
            }
            else
            {
                var all = DataSource.Where(data => data.Avg != empty).Select(data => data.Avg);
                if (all.Count() == 0)
                {
                    calstr = "Max:null Min:null Avg:null 2σ:null";
                }
                else
                {
                    double avg = all.Average() / m;
                    double max = all.Max() / m;
                    double min = all.Min() / m;
                    double variance = 0;
                    foreach (int i in all)
                        variance += Math.Pow((avg - (double)i / m), 2);
                    variance = variance / (all.Count() - 1);
                    double sigma = Math.Sqrt(variance);
                    if (IsPercent)
                    {
                        calstr = "Max:+" + (max / avg * 100 - 100).ToString("N1") + "% " +
                        "Min:-" + ((double)100 - (min / avg * 100)).ToString("N1") + "% " +
                        "Avg:" + (avg).ToString("N1")
                        + " 2σ:" + ((sigma / avg * 2) * 100).ToString("N1") + "%";
                    }
                    else
                    {
                        calstr = "Max:" + max.ToString("N1") + " " +
                        "Min:" + min.ToString("N1") + " " +
                        "Avg:" + (avg).ToString("N1") + " " +
                        "2σ:" + (sigma * 2).ToString("N1");
                    }
                }
            }
            CalState = calstr;
            UpdateDataCalRange_avg();
        }

        private void UpdateDataCalRange_avg()
        {
            var axis = this.chart1.ChartAreas["chartArea1"].AxisX;
            axis.CustomLabels.Clear();
            // One label spanning the whole X range on label row 1, below the ordinary axis labels,
            // showing the CalState text with a line side mark.
            axis.CustomLabels.Add(new CustomLabel(0, DataCnt, CalState, 1, LabelMarkStyle.LineSideMark));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Coalesces refresh requests: setting any flag to true starts the timer if it is stopped,
        /// and one tick later all pending work runs together on the dispatcher thread.
        /// </summary>
        class Refresh
        {
            DispatcherTimer timer;
            /// <summary>
            /// Delay between the first request and the rebuild; requests made in the meantime share
            /// that rebuild.
            /// </summary>
            TimeSpan REFRESH_RATE = TimeSpan.FromSeconds(.1);
            bool updatedata_flag = false;
            bool updatey_flag = false;
            bool updatex_flag = false;
            bool updatecalx_flag = false;
            public Refresh(GraphRange graph)
            {
                timer = new DispatcherTimer();
                timer.Tick += delegate
                {
                    if (UpdateData)
                    {
                        // Each flag is cleared before its work runs. The Y step follows the data
                        // step, so an AutoTarget change raised while the data is bound is picked
                        // up by the Y step in the same tick.
                        UpdateData = false;
                        graph.UpdateAutoTarget();
                        graph.DataBindAll();
                    }
                    if (UpdateY)
                    {
                        UpdateY = false;
                        graph.UpdateAxisY();
                    }
                    if (UpdateX)
                    {
                        UpdateX = false;
                        graph.UpdateXRange();
                        graph.UpdateXType();
                    }
                    // The timer runs once per burst; it is restarted only by a setter seeing it
                    // stopped.
                    timer.Stop();
                };
                timer.Interval = REFRESH_RATE;
                timer.Start();
            }
            public bool UpdateData
            {
                get
                {
                    return updatedata_flag;
                }
                set
                {
                    updatedata_flag = value;
                    // While a tick is running the timer is still enabled, so a flag set during the
                    // tick does not restart it.
                    if (value)
                        if (!timer.IsEnabled)
                            timer.Start();
                }
            }
            public bool UpdateY
            {
                get
                {
                    return updatey_flag;
                }
                set
                {
                    updatey_flag = value;
                    if (value)
                        if (!timer.IsEnabled)
                            timer.Start();
                }
            }
            public bool UpdateX
            {
                get
                {
                    return updatex_flag;
                }
                set
                {
                    updatex_flag = value;
                    if (value)
                        if (!timer.IsEnabled)
                            timer.Start();
                }
            }
            public bool UpdateCalX
            {
                get
                {
                    return updatecalx_flag;
                }
                set
                {
                    updatecalx_flag = value;
                    if (value)
                        if (!timer.IsEnabled)
                            timer.Start();
                }
            }
        }
    }
}
