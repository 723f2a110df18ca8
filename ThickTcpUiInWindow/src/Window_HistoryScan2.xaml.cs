/*
 * Shows one or more scan-history files as charts in a modal window. ShowDialog stores the file
 * paths, and Window_Loaded then starts a background thread. That thread runs Load, which parses
 * every line into mDatas and sorts the records by time. It then marshals UpdateGraph onto the
 * chart's thread. UpdateGraph draws the record at Index, plus the trend, sigma, per-position and
 * distribution charts built from all records. UpdateTrend must run before UpdateSigma, because it
 * fills mTrendDatas, which UpdateSigma reads. The up and down buttons move Index and redraw only
 * the single-record chart.
 */
namespace ThickTcpUiInWindow
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Forms.DataVisualization.Charting;
    using LANROTEC.Thick.Base.Common;

    public partial class Window_HistoryScan2 : Window, INotifyPropertyChanged, IWindowHistoryReader
    {
        /// <summary>
        /// Shared chart colours; the first FromArgb argument is alpha, so grid lines and borders
        /// are drawn semi-transparent.
        /// </summary>
        private static readonly Color LineColor = Color.FromArgb(64, 64, 64, 64);
        private static readonly Color SeriesBorderColor = Color.FromArgb(180, 26, 59, 105);
        private static readonly Color BlueColor = Color.FromArgb(220, 65, 140, 240);
        private static readonly Color OrangeColor = Color.FromArgb(220, 224, 64, 10);

        private string productname;
        private DateTime timebegin;
        private DateTime timeend;
        private int tempad;
        private int samplead;
        private double comp;
        private int shift;
        private DateTime time;
        private int target;
        private int alarm;
        private int avg;
        private int autotarget;
        /// <summary>
        /// Backing field for Mix, which defaults to 6 records.
        /// </summary>
        private int mix = 6;
        private int total = 0;
        private int index = 0;
        private double yrangepercent = 1d;

        /// <summary>
        /// Files read by Load, in order. ShowDialog replaces them on each call.
        /// </summary>
        public List<string> Paths = new List<string>();
        /// <summary>
        /// Every parsed record from all files, sorted by Time after Load. Index and Total refer to
        /// positions in this list.
        /// </summary>
        private List<LanrotecData_ScanHistory> mDatas = new List<LanrotecData_ScanHistory>();
        /// <summary>
        /// One entry per record in mDatas, built by UpdateTrend and reused by UpdateSigma.
        /// </summary>
        private List<TrendData> mTrendDatas = new List<TrendData>();
        /// <summary>
        /// When true, UpdateScan colours points against the record's own average instead of its
        /// stored Target.
        /// </summary>
        public bool IsAutoTarget = false;
        /// <summary>
        /// Switches alarm limits to percent of target in UpdateScan and the summary text to
        /// percentages in UpdateScan_CalState.
        /// </summary>
        public bool IsPercent = false;
        /// <summary>
        /// Upper bound on drawn points for the time-based charts. UpdateTrend and UpdateSigma thin
        /// the data with an integer step derived from it.
        /// </summary>
        public int TotalPointCnt = 500;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Number of consecutive records, counting back from each one, that UpdateTrend averages
        /// per position. Changing it takes effect only on the next UpdateTrend call.
        /// </summary>
        public int Mix
        {
            get { return mix; }
            set
            {
                if (mix != value)
                {
                    mix = value;
                    NotifyPropertyChanged("Mix");
                }
            }
        }

        public int Total
        {
            get { return total; }
            set
            {
                if (total != value)
                {
                    total = value;
                    NotifyPropertyChanged("Total");
                }
            }
        }

        public int Index
        {
            get { return index; }
            set
            {
                if (index != value)
                {
                    index = value;
                    NotifyPropertyChanged("Index");
                }
            }
        }

        public string ProductName
        {
            get { return productname; }
            set
            {
                if (productname != value)
                {
                    productname = value;
                    NotifyPropertyChanged("ProductName");
                }
            }
        }

        public DateTime TimeBegin
        {
            get { return timebegin; }
            set
            {
                if (timebegin != value)
                {
                    timebegin = value;
                    NotifyPropertyChanged("TimeBegin");
                }
            }
        }

        public DateTime TimeEnd
        {
            get { return timeend; }
            set
            {
                if (timeend != value)
                {
                    timeend = value;
                    NotifyPropertyChanged("TimeEnd");
                }
            }
        }

        public int TempAD
        {
            get { return tempad; }
            set
            {
                if (tempad != value)
                {
                    tempad = value;
                    NotifyPropertyChanged("TempAD");
                }
            }
        }

        public int SampleAD
        {
            get { return samplead; }
            set
            {
                if (samplead != value)
                {
                    samplead = value;
                    NotifyPropertyChanged("SampleAD");
                }
            }
        }

        /// <summary>
        /// Read-only from outside; it is filled from the current record in UpdateScan.
        /// </summary>
        public double Comp
        {
            get { return comp; }
            private set
            {
                if (comp != value)
                {
                    comp = value;
                    NotifyPropertyChanged("Comp");
                }
            }
        }

        public int Shift
        {
            get { return shift; }
            set
            {
                if (shift != value)
                {
                    shift = value;
                    NotifyPropertyChanged("Shift");
                }
            }
        }

        public DateTime Time
        {
            get { return time; }
            set
            {
                if (time != value)
                {
                    time = value;
                    NotifyPropertyChanged("Time");
                }
            }
        }

        public int Target
        {
            get { return target; }
            set
            {
                if (target != value)
                {
                    target = value;
                    NotifyPropertyChanged("Target");
                }
            }
        }

        public int Alarm
        {
            get { return alarm; }
            set
            {
                if (alarm != value)
                {
                    alarm = value;
                    NotifyPropertyChanged("Alarm");
                }
            }
        }

        public int Avg
        {
            get { return avg; }
            set
            {
                if (avg != value)
                {
                    avg = value;
                    NotifyPropertyChanged("Avg");
                }
            }
        }

        public int AutoTarget
        {
            get { return autotarget; }
            set
            {
                if (autotarget != value)
                {
                    autotarget = value;
                    NotifyPropertyChanged("AutoTarget");
                }
            }
        }

        /// <summary>
        /// Has no setter, so it stays at its initial 1.
        /// </summary>
        public double YRangePercent
        {
            get { return yrangepercent; }
        }

        /// <summary>
        /// The XAML charts are empty after InitializeComponent, so each helper adds the areas and
        /// series that the Update methods later look up by name.
        /// </summary>
        public Window_HistoryScan2()
        {
            InitializeComponent();
            InitializeComponent_chart_scan();
            InitializeComponent_chart_trend();
            InitializeComponent_chart_sigma();
            InitializeComponent_chart_ud();
            InitializeComponent_chart_convolution();
        }

        /// <summary>
        /// Sets the paths and product name before the window is shown, so Window_Loaded already
        /// sees them. It returns the base ShowDialog result.
        /// </summary>
        public bool? ShowDialog(IEnumerable<string> paths, string productName)
        {
            Paths.Clear();
            Paths.AddRange(paths);
            ProductName = productName;
            return base.ShowDialog();
        }

        /// <summary>
        /// Returns a new Font instance on every call, so each axis and legend receives its own
        /// object.
        /// </summary>
        private static System.Drawing.Font CreateChartFont()
        {
            return new System.Drawing.Font("Trebuchet MS", 8.25f, System.Drawing.FontStyle.Bold);
        }

        /// <summary>
        /// Gives the X and Y axes and the border of an area the same font and grey line colour. X
        /// tick marks are drawn at the plot edge rather than next to the axis.
        /// </summary>
        private static void StyleChartArea(ChartArea area)
        {
            area.AxisX.LabelStyle.Font = CreateChartFont();
            area.AxisX.LineColor = LineColor;
            area.AxisX.MajorGrid.LineColor = LineColor;
            area.AxisX.IsMarksNextToAxis = false;
            area.AxisY.LabelStyle.Font = CreateChartFont();
            area.AxisY.LineColor = LineColor;
            area.AxisY.MajorGrid.LineColor = LineColor;
            area.BorderColor = LineColor;
            area.BorderDashStyle = ChartDashStyle.Solid;
        }

        /// <summary>
        /// Chart area positions are percentages of the chart, so full width with a given Y and
        /// height stacks areas vertically; for example, 0/50 and 50/50 split the chart into halves.
        /// </summary>
        private static void SetPosition(ChartArea area, float y, float height)
        {
            area.Position.Height = height;
            area.Position.Width = 100f;
            area.Position.X = 0f;
            area.Position.Y = y;
        }

        /// <summary>
        /// Styles a legend with a name, white background and grey border. Docking is done
        /// separately by DockLegend.
        /// </summary>
        private static void StyleLegend(Legend legend, string name, string dockedArea)
        {
            legend.Name = name;
            legend.BackColor = Color.White;
            legend.BorderColor = LineColor;
            legend.Enabled = true;
            legend.Font = CreateChartFont();
            legend.IsTextAutoFit = true;
        }

        /// <summary>
        /// Places the legend automatically inside the named area rather than in the chart margin.
        /// </summary>
        private static void DockLegend(Legend legend, string dockedArea)
        {
            legend.Position.Auto = true;
            legend.IsDockedInsideChartArea = true;
            legend.DockedToChartArea = dockedArea;
        }

        /// <summary>
        /// Common series look. X values are declared Int32 and Y values Double; callers that need
        /// double X values override XValueType afterwards.
        /// </summary>
        private static void StyleSeries(Series series, string name, string area, SeriesChartType chartType, Color color)
        {
            series.Name = name;
            series.ChartArea = area;
            series.ChartType = chartType;
            series.Color = color;
            series.BorderColor = SeriesBorderColor;
            series.BorderWidth = 2;
            series.ShadowColor = Color.Black;
            series.ShadowOffset = 2;
            series.XValueType = ChartValueType.Int32;
            series.YValueType = ChartValueType.Double;
        }

        /// <summary>
        /// Single-record chart: one column per position, coloured per point later by UpdateScan.
        /// </summary>
        private void InitializeComponent_chart_scan()
        {
            ChartArea area = new ChartArea();
            Series series = new Series();

            StyleChartArea(area);
            area.Name = "Default";
            // Puts a labelled X tick every 5 positions.
            area.AxisX.Interval = 5d;
            chart_scan.ChartAreas.Add(area);
            chart_scan.Name = "chart_scan";

            StyleSeries(series, "Series 1", "Default", SeriesChartType.Column, BlueColor);
            series.Legend = "Default";
            series.MarkerSize = 6;
            chart_scan.Series.Add(series);
            chart_scan.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Builds two stacked areas: the upper one shows the rolling trend with its ±2σ band, and
        /// the lower one shows the two AD readings. Each area has its own legend docked inside it.
        /// </summary>
        private void InitializeComponent_chart_trend()
        {
            Legend trendLegend = new Legend();
            Legend adLegend = new Legend();
            ChartArea trendArea = new ChartArea();
            ChartArea adArea = new ChartArea();
            Series trendSeries = new Series();
            Series rangeSeries = new Series();
            Series tempSeries = new Series();
            Series sampleSeries = new Series();
            Chart chart = chart_trend;
            chart.Name = "chart_trend";

            trendArea.Name = "Trend";
            StyleChartArea(trendArea);
            // The Y axes of both areas do not force zero into the range, so small variations
            // around a large mean stay visible.
            trendArea.AxisY.IsStartedFromZero = false;
            chart.ChartAreas.Add(trendArea);
            SetPosition(trendArea, 0f, 50f);

            adArea.Name = "SampleAD";
            StyleChartArea(adArea);
            adArea.AxisY.IsStartedFromZero = false;
            adArea.AxisY2.IsStartedFromZero = false;
            chart.ChartAreas.Add(adArea);
            SetPosition(adArea, 50f, 50f);
            // Aligns the lower area with the upper one so both plot regions line up horizontally.
            adArea.AlignWithChartArea = trendArea.Name;

            StyleLegend(trendLegend, "Default", trendArea.Name);
            chart.Legends.Add(trendLegend);
            DockLegend(trendLegend, trendArea.Name);

            StyleLegend(adLegend, "Default2", adArea.Name);
            chart.Legends.Add(adLegend);
            DockLegend(adLegend, adArea.Name);

            // The range series is added before the spline, so the band is drawn underneath the
            // trend line.
            StyleSeries(rangeSeries, "TrendRange", trendArea.Name, SeriesChartType.Range, OrangeColor);
            rangeSeries.Legend = trendLegend.Name;
            rangeSeries.LegendText = "纵向极差";
            chart.Series.Add(rangeSeries);

            StyleSeries(trendSeries, "Trend", trendArea.Name, SeriesChartType.Spline, BlueColor);
            trendSeries.Legend = trendLegend.Name;
            trendSeries.LegendText = "纵向趋势";
            chart.Series.Add(trendSeries);

            StyleSeries(tempSeries, "TempAD", adArea.Name, SeriesChartType.Line, OrangeColor);
            tempSeries.Legend = adLegend.Name;
            tempSeries.LegendText = "温修AD";
            // The temperature AD uses the primary Y axis and the sample AD the secondary one, so
            // each keeps its own scale.
            tempSeries.YAxisType = AxisType.Primary;
            chart.Series.Add(tempSeries);

            StyleSeries(sampleSeries, "SampleAD", adArea.Name, SeriesChartType.Line, BlueColor);
            sampleSeries.Legend = adLegend.Name;
            sampleSeries.LegendText = "样品AD";
            sampleSeries.YAxisType = AxisType.Secondary;
            chart.Series.Add(sampleSeries);

            chart.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Full-height area with a single range series holding the symmetric ±2σ band over time.
        /// </summary>
        private void InitializeComponent_chart_sigma()
        {
            ChartArea area = new ChartArea();
            Series series = new Series();
            Chart chart = chart_sigma;
            chart.Name = "chart_sigma";

            area.Name = "Sigma";
            StyleChartArea(area);
            chart.ChartAreas.Add(area);
            SetPosition(area, 0f, 100f);

            // A Range series takes two Y values per point, the upper and lower edge, as
            // UpdateSigma supplies.
            StyleSeries(series, "Sigma", area.Name, SeriesChartType.Range, OrangeColor);
            chart.Series.Add(series);
            chart.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Histogram chart filled by UpdateDistribution, with bucket values on X and ratios on Y.
        /// </summary>
        private void InitializeComponent_chart_ud()
        {
            ChartArea area = new ChartArea();
            Series series = new Series();
            Chart chart = chart_ud;
            chart.Name = "chart_ud";

            area.Name = "UD";
            StyleChartArea(area);
            chart.ChartAreas.Add(area);
            SetPosition(area, 0f, 100f);

            StyleSeries(series, "UD", area.Name, SeriesChartType.Column, OrangeColor);
            // Overrides the Int32 X type set by StyleSeries, because bucket keys are fractional
            // display values.
            series.XValueType = ChartValueType.Double;
            chart.Series.Add(series);
            chart.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Per-position statistics over all records: a ±2σ band plus the mean line drawn over it.
        /// </summary>
        private void InitializeComponent_chart_convolution()
        {
            ChartArea area = new ChartArea();
            Series convSeries = new Series();
            Series mixSeries = new Series();
            Chart chart = chart_convolution;
            chart.Name = "chart_convolution";

            area.Name = "Convolution";
            StyleChartArea(area);
            chart.ChartAreas.Add(area);
            SetPosition(area, 0f, 100f);

            StyleSeries(convSeries, "Convolution", area.Name, SeriesChartType.Range, OrangeColor);
            chart.Series.Add(convSeries);

            StyleSeries(mixSeries, "Mix", area.Name, SeriesChartType.Spline, BlueColor);
            chart.Series.Add(mixSeries);

            chart.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Runs on the background thread started by Window_Loaded. It appends to mDatas, so calling
        /// it twice would duplicate records.
        /// </summary>
        private void Load()
        {
            foreach (string path in Paths)
            {
                // Files are read as GB2312 text.
                StreamReader reader = new StreamReader(path, Encoding.GetEncoding("GB2312"));
                // The first line is kept as the header and passed to TryParse with every following
                // line, so each file may have its own column layout.
                string header = reader.ReadLine();
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    LanrotecData_ScanHistory fd = new LanrotecData_ScanHistory();
                    // Lines that fail to parse are skipped silently.
                    if (fd.TryParse(header, line))
                    {
                        mDatas.Add(fd);
                    }
                }
                reader.Close();
            }
            // Records from several files are merged into one time-ordered list, so Index 0 is the
            // earliest and the last record is the newest.
            mDatas.Sort((t1, t2) => t1.Time.CompareTo(t2.Time));
            Index = 0;
            Total = mDatas.Count;
        }

        /// <summary>
        /// Shows the record at Index. An out-of-range Index is only clamped back into range on this
        /// call; the bound properties and charts keep showing the previous record.
        /// </summary>
        private void UpdateScan()
        {
            if (Index < 0)
            {
                Index = 0;
            }
            else if (Index >= Total)
            {
                Index = Total - 1;
            }
            else
            {
                LanrotecData_ScanHistory fd = mDatas[Index];
                // Element 0 of SampleAD is shown as TempAD and element 1 as SampleAD.
                TempAD = fd.SampleAD[0];
                SampleAD = fd.SampleAD[1];
                Comp = fd.Comp;
                Shift = fd.Shift;
                Time = fd.Time;
                Target = fd.Target;
                Alarm = fd.Alarm;
                Avg = fd.Avg;
                // Redraws the columns before setting the axis range and the summary label that
                // both relate to them.
                UpdateScan(fd);
                UpdateScan_AxisY(fd);
                UpdateScan_XRange(fd);
                UpdateScan_CalState(fd);
            }
        }

        /// <summary>
        /// Binds the XAML to this window's own properties, then loads off the UI thread so large
        /// files do not freeze the window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = this;
            Thread thread = new Thread(() =>
            {
                Load();
                // With no parsed records, nothing is drawn. This also keeps UpdateGraph, which
                // calls Last, from ever running on an empty list.
                if (mDatas.Count == 0)
                    return;
                TimeBegin = mDatas.First().Time;
                TimeEnd = mDatas.Last().Time;
                // Invoke on the hosted chart control marshals UpdateGraph onto the thread that
                // owns the charts, because series may not be changed from the loader thread.
                chart_trend.Invoke(new ThreadStart(UpdateGraph));
            });
            thread.Start();
        }

        /// <summary>
        /// UpdateTrend fills mTrendDatas and must stay before UpdateSigma. The newest record
        /// supplies the target and alarm for the axis ranges.
        /// </summary>
        private void UpdateGraph()
        {
            UpdateScan();
            UpdateTrend(mDatas);
            UpdateSigma(mDatas);
            UpdateConvolution(mDatas);
            UpdateConvolution_AxisY(mDatas.Last());
            UpdateDistribution(mDatas);
            UpdateDistribution_XRange(mDatas.Last());
        }

        /// <summary>
        /// Moves to the earlier record, because mDatas is sorted oldest first.
        /// </summary>
        private void button_up_Click(object sender, RoutedEventArgs e)
        {
            Index--;
            UpdateScan();
        }

        /// <summary>
        /// Moves to the later record.
        /// </summary>
        private void button_down_Click(object sender, RoutedEventArgs e)
        {
            Index++;
            UpdateScan();
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. Each property setter calls it
        /// only on a real change.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Draws one column per value of a record and colours each one by comparing the raw value
        /// with alarm limits. Values above the upper limit are orange, values below the lower limit
        /// red, and the rest green.
        /// </summary>
        private void UpdateScan(LanrotecData_ScanHistory fd)
        {
            // Raw values are hundredths of display units; for example, 10250 is drawn as 102.5.
            double mul = 100d;
            Chart chart = chart_scan;
            Series series = chart.Series["Series 1"];
            series.Points.Clear();

            int avg = Misc.MyMath.Avg(fd.Data);
            // The local target and alarm hide the window fields of the same names; only the locals
            // are used here.
            int target = IsAutoTarget ? avg : fd.Target;
            int alarm = fd.Alarm;
            int upper, lower;
            // Absolute limits are used unless percent mode is on; a zero target also falls back to
            // them. For example, target 10000 and alarm 300 give limits 9700 to 10300.
            if (!IsPercent || target == 0)
            {
                upper = target + alarm;
                lower = target - alarm;
            }
            else
            {
                // In percent mode alarm is divided twice by 100; for example, alarm 500 gives 5 %,
                // so target 10000 yields upper 10500 and lower 9500.
                upper = (int)(target * (1d + alarm / mul / 100d));
                lower = (int)(target * (1d - alarm / mul / 100d));
                // A negative target makes the +% limit smaller than the −% limit, so they are
                // swapped to keep upper above lower.
                if (upper < lower)
                {
                    int tmp = upper;
                    upper = lower;
                    lower = tmp;
                }
            }

            for (int i = 0; i < fd.Data.Length; i++)
            {
                int value = fd.Data[i];
                // The X value is the absolute position number, starting from BoltNo1st, and it
                // matches the axis range set in UpdateScan_XRange.
                series.Points.AddXY((double)(fd.BoltNo1st + i), value / mul);
                DataPoint point = series.Points[i];
                // Invalid readings stay in the series as empty points, so the indexes of later
                // points still match i.
                if (!Misc.MyBase.ISVALIDATA(value))
                    point.IsEmpty = true;

                Color color;
                // The comparison uses the raw value, not the divided display value, because the
                // limits are raw too.
                if (value > upper)
                    color = Color.Orange;
                else if (value < lower)
                    color = Color.Red;
                else
                    color = Color.Green;

                point.MarkerColor = color;
                point.BorderColor = color;
                point.Color = color;
            }
        }

        /// <summary>
        /// Fits the X axis exactly to the record's positions, from BoltNo1st to BoltNo1st + length
        /// − 1.
        /// </summary>
        private void UpdateScan_XRange(LanrotecData_ScanHistory fd)
        {
            Chart chart = chart_scan;
            int boltNo1st = fd.BoltNo1st;
            int begin = 0;
            int end = fd.Data.Length - 1;
            // With fewer than two values the range would be empty or inverted, so a width of 10
            // positions is used instead; an empty record gives 0 to 10.
            if (begin >= end)
                end = begin + 10;
            chart.ChartAreas["Default"].AxisX.Minimum = boltNo1st + begin;
            chart.ChartAreas["Default"].AxisX.Maximum = boltNo1st + end;
        }

        /// <summary>
        /// Computes max, min, mean and 2σ over the non-empty values of the current record and shows
        /// them as one custom label spanning the whole X axis.
        /// </summary>
        private void UpdateScan_CalState(LanrotecData_ScanHistory fd)
        {
            Chart chart = chart_scan;
            int emptyvalue = Misc.MyBase.NULL_VALUE;
            double mul = 100d;
            int boltNo1st = fd.BoltNo1st;
            int begin = 0;
            int end = fd.Data.Length - 1;
            // Values equal to NULL_VALUE are excluded. The query is re-evaluated on each Count,
            // Average, Max and Min call below.
            IEnumerable<int> valid = fd.Data.Where(data => data != emptyvalue);
            string text;

            // A record with no valid values gets a placeholder text, and AutoTarget keeps its
            // previous value.
            if (valid.Count() == 0)
            {
                text = "Max:null Min:null Avg:null 2σ:null";
            }
            else
            {
                // AutoTarget stays in raw units, while the statistics below are divided by 100 for
                // display.
                AutoTarget = (int)valid.Average();
                double avg = valid.Average() / mul;
                double max = valid.Max() / mul;
                double min = valid.Min() / mul;
                double variance = 0d;
                foreach (int value in valid)
                {
                    variance += Math.Pow(avg - value / mul, 2d);
                }
                // Dividing by count − 1 gives the sample variance; σ is its square root, and 2σ is
                // shown.
                variance /= valid.Count() - 1;
                double sigma = Math.Sqrt(variance);
                // Percent mode expresses the extremes and 2σ relative to the mean; for example,
                // max 102.0 with avg 100.0 shows "+2.0%".
                if (IsPercent)
                {
                    text = "Max:+" + (max / avg * 100d - 100d).ToString("N1")
                        + "% Min:-" + (100d - min / avg * 100d).ToString("N1")
                        + "% Avg:" + avg.ToString("N1")
                        + " 2σ:" + (sigma / avg * 2d * 100d).ToString("N1") + "%";
                }
                else
                {
                    text = "Max:" + max.ToString("N1")
                        + " Min:" + min.ToString("N1")
                        + " Avg:" + avg.ToString("N1")
                        + " 2σ:" + (sigma * 2d).ToString("N1");
                }
            }

            Axis axis = chart.ChartAreas["Default"].AxisX;
            axis.CustomLabels.Clear();
            // Row 1 places the label on the second label row below the ticks, from the first to
            // the last position.
            CustomLabel label = new CustomLabel(begin + boltNo1st, end + boltNo1st, text, 1, LabelMarkStyle.LineSideMark);
            axis.CustomLabels.Add(label);
        }

        /// <summary>
        /// For every record, averages each position over that record and up to Mix − 1 preceding
        /// ones. It then reduces the smoothed profile to an average and a 2σ stored in mTrendDatas,
        /// and draws a thinned view of them.
        /// </summary>
        private void UpdateTrend(List<LanrotecData_ScanHistory> datas)
        {
            // The position count comes from the newest record; older records with fewer values
            // contribute nothing beyond their length.
            int boltCnt = datas.Last().BoltCnt;
            mTrendDatas.Clear();

            // Rebuilds the whole list on every call, because mTrendDatas is cleared first.
            for (int n = 0; n < datas.Count; n++)
            {
                int[] mixed = new int[boltCnt];
                for (int i = 0; i < mixed.Length; i++)
                {
                    int cnt = 0;
                    int sum = 0;
                    // With Mix 6, record n averages records n−5 to n. Records near the start have
                    // fewer predecessors, so record 2 averages only records 0 to 2.
                    for (int j = 0; j < Mix; j++)
                    {
                        int idx = n - j;
                        // Stops at the start of the list instead of wrapping.
                        if (idx < 0)
                            break;
                        // Shorter records are skipped for positions they do not have, so the
                        // divisor counts only the values actually added.
                        if (i < datas[idx].Data.Length)
                        {
                            int value = datas[idx].Data[i];
                            if (Misc.MyBase.ISVALIDATA(value))
                            {
                                sum += value;
                                cnt++;
                            }
                        }
                    }
                    // Integer division truncates; a position with no valid value in the window is
                    // marked NULL_VALUE.
                    if (cnt > 0)
                        mixed[i] = sum / cnt;
                    else
                        mixed[i] = Misc.MyBase.NULL_VALUE;
                }
                TrendData trend = new TrendData();
                // Sigma2 is twice the value returned by MyMath.Sigma, in raw units like Avg.
                trend.Avg = Misc.MyMath.Avg(mixed);
                trend.Sigma2 = Misc.MyMath.Sigma(mixed) * 2;
                trend.Time = datas[n].Time;
                mTrendDatas.Add(trend);
            }

            Series trendSeries = chart_trend.Series["Trend"];
            Series rangeSeries = chart_trend.Series["TrendRange"];
            trendSeries.Points.Clear();
            rangeSeries.Points.Clear();

            // Integer step thinning: 1200 records with TotalPointCnt 500 give step 2, so every
            // second entry is drawn; 400 records give step 0, which is raised to 1.
            int step = mTrendDatas.Count / TotalPointCnt;
            if (step < 1)
                step = 1;
            for (int i = 0; i < mTrendDatas.Count; i += step)
            {
                TrendData trend = mTrendDatas[i];
                trendSeries.Points.AddY(trend.Avg / 100d);
                // The band runs from Avg − 2σ to Avg + 2σ, scaled to display units like the trend
                // line.
                rangeSeries.Points.AddY((trend.Avg + trend.Sigma2) / 100d, (trend.Avg - trend.Sigma2) / 100d);
                // Points are added by Y only, so the time of each drawn record is attached as its
                // axis label.
                trendSeries.Points.Last().AxisLabel = trend.Time.ToString("HH:mm");
                // When the average is invalid, both the trend point and its band are blanked while
                // still holding their slot.
                if (!Misc.MyBase.ISVALIDATA(trend.Avg))
                {
                    trendSeries.Points.Last().IsEmpty = true;
                    rangeSeries.Points.Last().IsEmpty = true;
                }
            }
            UpdateSampleAD(datas);
        }

        /// <summary>
        /// Draws 2σ of each trend entry as a band centred on zero, using the same thinning step and
        /// labels as UpdateTrend. It reads mTrendDatas rather than datas.
        /// </summary>
        private void UpdateSigma(List<LanrotecData_ScanHistory> datas)
        {
            Series series = chart_sigma.Series["Sigma"];
            int step = mTrendDatas.Count / TotalPointCnt;
            if (step < 1)
                step = 1;
            for (int i = 0; i < mTrendDatas.Count; i += step)
            {
                TrendData trend = mTrendDatas[i];
                // The upper edge is +2σ and the lower edge −2σ, so the band's width is the spread
                // alone, independent of the level.
                series.Points.AddY(trend.Sigma2 / 100d, -trend.Sigma2 / 100d);
                series.Points.Last().AxisLabel = trend.Time.ToString("HH:mm");
                if (!Misc.MyBase.ISVALIDATA(trend.Avg))
                {
                    series.Points.Last().IsEmpty = true;
                }
            }
        }

        /// <summary>
        /// Treats each position as a column across all records and draws its mean with a ±2σ band.
        /// It shows how each position behaves over the whole loaded period.
        /// </summary>
        private void UpdateConvolution(List<LanrotecData_ScanHistory> datas)
        {
            int boltCnt = datas.Last().BoltCnt;
            // Position count comes from the newest record, as in UpdateTrend.
            ScanData[] scans = new ScanData[boltCnt];

            for (int i = 0; i < scans.Length; i++)
            {
                int[] column = new int[datas.Count];
                for (int n = 0; n < column.Length; n++)
                {
                    // Records shorter than position i fill that slot with NULL_VALUE.
                    if (i < datas[n].Data.Length)
                        column[n] = datas[n].Data[i];
                    else
                        column[n] = Misc.MyBase.NULL_VALUE;
                }
                int avg = Misc.MyMath.Avg(column);
                int sigma = Misc.MyMath.Sigma(column);
                // Avg and Sigma2 are in raw units and are scaled by 100 only when plotted.
                scans[i] = new ScanData() { Avg = avg, Sigma2 = sigma * 2 };
            }

            Series convSeries = chart_convolution.Series["Convolution"];
            Series mixSeries = chart_convolution.Series["Mix"];
            convSeries.Points.Clear();
            mixSeries.Points.Clear();

            // X numbering starts at the first record's BoltNo1st.
            int boltNo1st = datas[0].BoltNo1st;
            for (int i = 0; i < scans.Length; i++)
            {
                mixSeries.Points.AddXY((double)(boltNo1st + i), scans[i].Avg / 100d);
                convSeries.Points.AddXY(boltNo1st + i, (scans[i].Avg + scans[i].Sigma2) / 100d, (scans[i].Avg - scans[i].Sigma2) / 100d);
                // Points are added one per position in the same order, so index i addresses the
                // same position in both series.
                if (!Misc.MyBase.ISVALIDATA(scans[i].Avg))
                {
                    mixSeries.Points[i].IsEmpty = true;
                    convSeries.Points[i].IsEmpty = true;
                }
            }
        }

        /// <summary>
        /// Builds a histogram of every valid value in every record, in display units, and plots
        /// each bucket's share of the total.
        /// </summary>
        private void UpdateDistribution(List<LanrotecData_ScanHistory> datas)
        {
            List<double> values = new List<double>();
            for (int n = 0; n < datas.Count; n++)
            {
                for (int i = 0; i < datas[n].Data.Length; i++)
                {
                    int value = datas[n].Data[i];
                    if (Misc.MyBase.ISVALIDATA(value))
                    {
                        values.Add(value / 100d);
                    }
                }
            }

            Distribution distribution = new Distribution();
            // Buckets are 1 display unit wide.
            distribution.Interval = 1d;
            distribution.To(values);

            Series series = chart_ud.Series["UD"];
            series.Points.Clear();
            for (int i = 0; i < distribution.Result.Count(); i++)
            {
                KeyValuePair<double, int> item = distribution.Result.ElementAt(i);
                // Y is the fraction of values in the bucket; for example, 250 of 5000 values gives
                // 0.05.
                double ratio = (double)item.Value / (double)distribution.Total;
                series.Points.AddXY(item.Key, ratio);
            }
        }

        /// <summary>
        /// Centres the histogram's X axis on the target with four alarm widths each side; for
        /// example, target 10000 and alarm 50 give 98.0 to 102.0.
        /// </summary>
        private void UpdateDistribution_XRange(LanrotecData_ScanHistory fd)
        {
            Chart chart = chart_ud;
            // Axis limits are set in display units, matching the divided values in
            // UpdateDistribution.
            chart.ChartAreas["UD"].AxisX.Minimum = (fd.Target - fd.Alarm * 4) / 100d;
            chart.ChartAreas["UD"].AxisX.Maximum = (fd.Target + fd.Alarm * 4) / 100d;
        }

        /// <summary>
        /// One smoothed trend entry per record: Avg and Sigma2 in raw units, with Sigma2 holding
        /// twice σ.
        /// </summary>
        private class TrendData
        {
            public DateTime Time;
            public int Avg;
            public int Sigma2;
        }

        /// <summary>
        /// Per-position mean and doubled σ over all records, in raw units.
        /// </summary>
        private class ScanData
        {
            public int Avg;
            public int Sigma2;
        }
    }
}
