/*
 * Hosts a WinForms chart inside a WPF control. For each item of DataSource it plots an average
 * spline and a vertical band of Avg ± 2·Sigma, coloured against a warning limit (±alarm) and an
 * error limit (±2·alarm) around a target. Raw integer values are divided by Multi, and items whose
 * Avg or Sigma equals EmptyValue are drawn as gaps. Property changes raise PropertyChanged, which
 * the control handles itself by setting flags on a Refresh helper; a DispatcherTimer then runs the
 * matching rebuild of the data, Y axis, X range or statistics label once per burst of changes.
 * Statistics over the band edges go into CalState, which is shown as an X-axis label over
 * DataFirst..DataLast, and optional control lines are painted during PrePaint.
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
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Threading;

namespace LANROTEC.ControlLibrary
{
    public partial class GraphScan4 : UserControl, INotifyPropertyChanged
    {
        #region properties
        /// <summary>
        /// Title, Title2 and IsValid have no metadata callback, so PropertyChanged is raised only
        /// when they are set through the CLR setter. A binding writes through SetValue and skips
        /// that setter. grid_title uses this control as its DataContext.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(GraphScan4), new PropertyMetadata("Title"));
        public string Title
        {
            get { return (this.GetValue(TitleProperty) as string); }
            set { if (value != this.Title) { this.SetValue(TitleProperty, value); this.NotifyPropertyChanged("Title"); } }
        }
        public static readonly DependencyProperty Title2Property = DependencyProperty.Register("Title2", typeof(string), typeof(GraphScan4), new PropertyMetadata(""));
        public string Title2
        {
            get { return (this.GetValue(Title2Property) as string); }
            set { if (value != this.Title2) { this.SetValue(Title2Property, value); this.NotifyPropertyChanged("Title2"); } }
        }

        public static readonly DependencyProperty IsValidProperty = DependencyProperty.Register("IsValid", typeof(bool), typeof(GraphScan4), new PropertyMetadata(true));
        public bool IsValid
        {
            get { return (bool)this.GetValue(IsValidProperty); }
            set { if (value != this.IsValid) { this.SetValue(IsValidProperty, value); this.NotifyPropertyChanged("IsValid"); } }
        }

        /// <summary>
        /// Text written by UpdateCalState_all and placed on the X axis by UpdateDataCalRange. The
        /// setter raises no PropertyChanged, so writing it queues no refresh.
        /// </summary>
        public static readonly DependencyProperty CalStateProperty = DependencyProperty.Register("CalState", typeof(string), typeof(GraphScan4), new PropertyMetadata("Max:null Min:null Avg:null 2σ:null", (d, e) => { }));
        public string CalState
        {
            get { return (string)this.GetValue(CalStateProperty); }
            set { this.SetValue(CalStateProperty, value); }
        }

        /// <summary>
        /// Sentinel raw value: a DataSource item whose Avg or Sigma equals it is treated as having
        /// no data. Its band and average become NaN, and it is left out of the statistics.
        /// </summary>
        public static readonly DependencyProperty EmptyValueProperty = DependencyProperty.Register("EmptyValue", typeof(int), typeof(GraphScan4), new PropertyMetadata(99999998, (d, e) => { }));
        public int EmptyValue
        {
            get { return (int)this.GetValue(EmptyValueProperty); }
            set { this.SetValue(EmptyValueProperty, value); }
        }

        /// <summary>
        /// Divisor that turns raw integer values into displayed units. With the default 100, a raw
        /// Avg of 3050 plots as 30.5. Target, Alarm and CtrlLine are divided by it too.
        /// </summary>
        public static readonly DependencyProperty MultiProperty = DependencyProperty.Register("Multi", typeof(int), typeof(GraphScan4), new PropertyMetadata(100, (d, e) => { }));
        public int Multi
        {
            get { return (int)this.GetValue(MultiProperty); }
            set { this.SetValue(MultiProperty, value); }
        }

        /// <summary>
        /// Raw target value, divided by Multi before use. The metadata callback raises
        /// PropertyChanged, so any change, including one from a binding, queues a Y-axis and data
        /// refresh.
        /// </summary>
        public static readonly DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(int), typeof(GraphScan4), new PropertyMetadata(3000, (d, e) => { (d as GraphScan4).NotifyPropertyChanged("Target"); }));
        public int Target
        {
            get { return (int)this.GetValue(TargetProperty); }
            set { this.SetValue(TargetProperty, value); }
        }
        /// <summary>
        /// Plain field, not a dependency property. GetActualTargetAlarm uses it in place of Target
        /// while IsAutoTarget is true. SetDefault seeds it with Target.
        /// </summary>
        private int autotarget = 0;
        public int AutoTarget
        {
            get { return autotarget; }
            set { if (autotarget != value) { autotarget = value; NotifyPropertyChanged("AutoTarget"); } }
        }
        public static readonly DependencyProperty IsAutoTargetProperty = DependencyProperty.Register("IsAutoTarget", typeof(bool), typeof(GraphScan4), new PropertyMetadata(false, (d, e) => { (d as GraphScan4).NotifyPropertyChanged("IsAutoTarget"); }));
        public bool IsAutoTarget
        {
            get { return (bool)this.GetValue(IsAutoTargetProperty); }
            set { this.SetValue(IsAutoTargetProperty, value); }
        }

        /// <summary>
        /// Handled at once in GraphScan_PropertyChanged, which copies the value straight to
        /// AxisX.IsReversed without waiting for the timer.
        /// </summary>
        public static readonly DependencyProperty IsReversedProperty = DependencyProperty.Register("IsReversed", typeof(bool), typeof(GraphScan4), new PropertyMetadata(false, (d, e) => { (d as GraphScan4).NotifyPropertyChanged("IsReversed"); }));
        public bool IsReversed
        {
            get { return (bool)this.GetValue(IsReversedProperty); }
            set { this.SetValue(IsReversedProperty, value); }
        }
        public static readonly DependencyProperty LeftRightIsReversedProperty = DependencyProperty.Register("LeftRightIsReversed", typeof(bool), typeof(GraphScan4), new PropertyMetadata(false, (d, e) => { (d as GraphScan4).NotifyPropertyChanged("LeftRightIsReversed"); }));
        public bool LeftRightIsReversed
        {
            get { return (bool)this.GetValue(LeftRightIsReversedProperty); }
            set { this.SetValue(LeftRightIsReversedProperty, value); }
        }
        public static readonly DependencyProperty LeftRightIsVisableProperty = DependencyProperty.Register("LeftRightIsVisable", typeof(bool), typeof(GraphScan4), new PropertyMetadata(false, (d, e) => { (d as GraphScan4).NotifyPropertyChanged("LeftRightIsVisable"); }));
        public bool LeftRightIsVisable
        {
            get { return (bool)this.GetValue(LeftRightIsVisableProperty); }
            set { this.SetValue(LeftRightIsVisableProperty, value); }
        }
        /// <summary>
        /// Requests percent mode. GetActualTargetAlarm may turn it off (see there). While it is on,
        /// the alarm scales with the effective target and the alarm labels show deviation in
        /// percent.
        /// </summary>
        public static readonly DependencyProperty IsPercentProperty = DependencyProperty.Register("IsPercent", typeof(bool), typeof(GraphScan4), new PropertyMetadata(false, (d, e) => { (d as GraphScan4).NotifyPropertyChanged("IsPercent"); }));
        public bool IsPercent
        {
            get { return (bool)this.GetValue(IsPercentProperty); }
            set { this.SetValue(IsPercentProperty, value); }
        }
        /// <summary>
        /// Raw alarm offset. After scaling, ±alarm around the target is the warning limit and
        /// ±2·alarm is the error limit, for both the axis labels and the band colours.
        /// </summary>
        public static readonly DependencyProperty AlarmProperty = DependencyProperty.Register("Alarm", typeof(int), typeof(GraphScan4), new PropertyMetadata(1000, (d, e) => { (d as GraphScan4).NotifyPropertyChanged("Alarm"); }));
        public int Alarm
        {
            get { return (int)this.GetValue(AlarmProperty); }
            set { this.SetValue(AlarmProperty, value); }
        }
        /// <summary>
        /// Factor rather than a percentage: the Y axis half-height is alarm × YRangePercent. With
        /// the defaults (alarm 10, factor 3) the axis spans target ± 30.
        /// </summary>
        public static readonly DependencyProperty YRangePercentProperty = DependencyProperty.Register("YRangePercent", typeof(double), typeof(GraphScan4), new PropertyMetadata(3.0, (d, e) => { (d as GraphScan4).NotifyPropertyChanged("YRangePercent"); }));
        public double YRangePercent
        {
            get { return (double)this.GetValue(YRangePercentProperty); }
            set { this.SetValue(YRangePercentProperty, value); }
        }
        /// <summary>
        /// When true, Chart1_PrePaint draws two pink lines at (Target ± CtrlLine) / Multi. A change
        /// to either property only repaints the chart through UpdateCtrlLine.
        /// </summary>
        public static readonly DependencyProperty HasCtrlLineProperty = DependencyProperty.Register("HasCtrlLine", typeof(bool), typeof(GraphScan4), new PropertyMetadata(false, (d, e) => { (d as GraphScan4).NotifyPropertyChanged("HasCtrlLine"); }));
        public bool HasCtrlLine
        {
            get { return (bool)this.GetValue(HasCtrlLineProperty); }
            set { this.SetValue(HasCtrlLineProperty, value); }
        }
        public static readonly DependencyProperty CtrlLineProperty = DependencyProperty.Register("CtrlLine", typeof(int), typeof(GraphScan4), new PropertyMetadata(1000, (d, e) => { (d as GraphScan4).NotifyPropertyChanged("CtrlLine"); }));
        public int CtrlLine
        {
            get { return (int)this.GetValue(CtrlLineProperty); }
            set { this.SetValue(CtrlLineProperty, value); }
        }
        /// <summary>
        /// Offset added to every data index to form X values. Index 0 with FirstBoltNo 1 is plotted
        /// at X = 1, and the visible range and the statistics label shift by the same amount.
        /// </summary>
        public static readonly DependencyProperty FirstBoltNoProperty = DependencyProperty.Register("FirstBoltNo", typeof(int), typeof(GraphScan4), new PropertyMetadata(0, (d, e) => { (d as GraphScan4).NotifyPropertyChanged("FirstBoltNo"); }));
        public int FirstBoltNo
        {
            get { return (int)this.GetValue(FirstBoltNoProperty); }
            set { this.SetValue(FirstBoltNoProperty, value); }
        }
        /// <summary>
        /// FirstIndex and LastIndex give the visible X range in index units before the FirstBoltNo
        /// offset. UpdateXRange orders them and widens an equal pair.
        /// </summary>
        public static readonly DependencyProperty FirstIndexProperty = DependencyProperty.Register("FirstIndex", typeof(int), typeof(GraphScan4), new PropertyMetadata(0, (d, e) => { (d as GraphScan4).NotifyPropertyChanged("FirstIndex"); }));
        public int FirstIndex
        {
            get { return (int)this.GetValue(FirstIndexProperty); }
            set { this.SetValue(FirstIndexProperty, value); }
        }
        public static readonly DependencyProperty LastIndexProperty = DependencyProperty.Register("LastIndex", typeof(int), typeof(GraphScan4), new PropertyMetadata(49, (d, e) => { (d as GraphScan4).NotifyPropertyChanged("LastIndex"); }));
        public int LastIndex
        {
            get { return (int)this.GetValue(LastIndexProperty); }
            set { this.SetValue(LastIndexProperty, value); }
        }
        /// <summary>
        /// DataFirst and DataLast give the index span that the CalState label covers below the X
        /// axis. They do not limit which items the statistics use.
        /// </summary>
        public static readonly DependencyProperty DataFirstProperty = DependencyProperty.Register("DataFirst", typeof(int), typeof(GraphScan4), new PropertyMetadata(0, (d, e) => { (d as GraphScan4).NotifyPropertyChanged("DataFirst"); }));
        public int DataFirst
        {
            get { return (int)this.GetValue(DataFirstProperty); }
            set { this.SetValue(DataFirstProperty, value); }
        }
        public static readonly DependencyProperty DataLastProperty = DependencyProperty.Register("DataLast", typeof(int), typeof(GraphScan4), new PropertyMetadata(49, (d, e) => { (d as GraphScan4).NotifyPropertyChanged("DataLast"); }));
        public int DataLast
        {
            get { return (int)this.GetValue(DataLastProperty); }
            set { this.SetValue(DataLastProperty, value); }
        }
        /// <summary>
        /// Scale from X value to the millimetre label on each average point. Set through the CLR
        /// setter, it raises PropertyChanged twice, once explicitly and once from the callback.
        /// Both just set the data flag, so the timer merges them.
        /// </summary>
        public static readonly DependencyProperty MmOfBoltProperty = DependencyProperty.Register("MmOfBolt", typeof(double), typeof(GraphScan4), new PropertyMetadata((double)10, (d, e) => { (d as GraphScan4).NotifyPropertyChanged("MmOfBolt"); }));
        public double MmOfBolt
        {
            get { return (double)this.GetValue(MmOfBoltProperty); }
            set { if (value != this.MmOfBolt) { this.SetValue(MmOfBoltProperty, value); this.NotifyPropertyChanged("MmOfBolt"); } }
        }


        /// <summary>
        /// Spacing of X-axis intervals. UpdateXRange also uses it to align marks to its multiples.
        /// </summary>
        public static readonly DependencyProperty XIntervalProperty = DependencyProperty.Register("XInterval", typeof(int), typeof(GraphScan4), new PropertyMetadata(5, (d, e) => { (d as GraphScan4).NotifyPropertyChanged("XInterval"); }));
        public int XInterval
        {
            get { return (int)this.GetValue(XIntervalProperty); }
            set { if (value != this.XInterval) { this.SetValue(XIntervalProperty, value); this.NotifyPropertyChanged("XInterval"); } }
        }

        /// <summary>
        /// Backing collection. The setter moves the CollectionChanged subscription from the old
        /// collection to the new one, so edits to a replaced collection no longer trigger redraws.
        /// </summary>
        private ObservableCollection<GraphScan4Data> _datasource;
        /// <summary>
        /// 获取或设置图上数据点的集合
        /// </summary>
        public virtual ObservableCollection<GraphScan4Data> DataSource
        {
            get { return _datasource; }
            set
            {
                if (_datasource != null)
                    _datasource.CollectionChanged -= new NotifyCollectionChangedEventHandler(dataSource_CollectionChanged);
                _datasource = value;
                if (_datasource != null)
                    _datasource.CollectionChanged += new NotifyCollectionChangedEventHandler(dataSource_CollectionChanged);

                // A new collection needs a full rebuild. mRefresh must already exist, which the
                // constructor ensures before any outside code can set this property.
                mRefresh.UpdateData = true;
            }
        }


        #endregion

        /// <summary>
        /// Refresh helper that collects redraw requests and runs them on its timer. Created in the
        /// constructor before SetDefault, because the property handler writes to it.
        /// </summary>
        protected Refresh mRefresh;
        /// <summary>
        /// Set by CheckDataSourceEmpty whenever the data is rebuilt.
        /// </summary>
        private bool DataSourceIsEmpty = false;

        public event EventHandler ShowSettingDialogEvent;
        public event EventHandler TitleClickEvent;
        /// <summary>
        /// Order matters here. InitializeComponent2 must create the chart area and both named
        /// series before any refresh runs, and mRefresh must exist before SetDefault raises the
        /// notifications that the handler turns into refresh flags.
        /// </summary>
        public GraphScan4()
        {
            this.InitializeComponent();
            this.InitializeComponent2();

            this.grid_title.DataContext = this;
            PropertyChanged += new PropertyChangedEventHandler(GraphScan_PropertyChanged);
            mRefresh = new Refresh(this);
            //初始化属性
            SetDefault();
        }

        #region 响应属性更新reflash
        /// <summary>
        /// Central dispatcher for property changes. Most changes only set Refresh flags, so several
        /// changes in quick succession lead to one rebuild. Target, Alarm, YRangePercent,
        /// IsAutoTarget, IsPercent and AutoTarget redo the Y axis and the point colours.
        /// FirstBoltNo shifts every X value, so it redoes the data, the range and the label.
        /// IsReversed and the control-line properties act at once.
        /// </summary>
        private void GraphScan_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Target" || e.PropertyName == "Alarm" ||
                e.PropertyName == "YRangePercent" || e.PropertyName == "IsAutoTarget" ||
                e.PropertyName == "IsPercent" || e.PropertyName == "AutoTarget")
            {
                mRefresh.UpdateY = true; mRefresh.UpdateData = true;
            }
            else if (e.PropertyName == "FirstBoltNo")
            {
                mRefresh.UpdateCalX = true; mRefresh.UpdateX = true; mRefresh.UpdateData = true;
            }
            else if (e.PropertyName == "FirstIndex" || e.PropertyName == "LastIndex")
            {
                mRefresh.UpdateX = true;
            }
            else if (e.PropertyName == "DataFirst" || e.PropertyName == "DataLast")
            {
                mRefresh.UpdateCalX = true;
            }
            else if (e.PropertyName == "IsReversed")
            {
                this.chart1.ChartAreas[0].AxisX.IsReversed = this.IsReversed;
            }
            else if (e.PropertyName == "HasCtrlLine" || e.PropertyName == "CtrlLine")
            {
                UpdateCtrlLine();
            }
            // A separate if chain, checked independently of the branches above. MmOfBolt changes
            // the millimetre labels built during the data rebuild, and XInterval changes the axis
            // spacing.
            if (e.PropertyName == "MmOfBolt")
            {
                mRefresh.UpdateData = true;
            }
            else if (e.PropertyName == "XInterval")
            {
                mRefresh.UpdateX = true;
            }
        }

        /// <summary>
        /// Raises notifications for the main layout properties so that the first timer tick sets up
        /// the axes and data. Through the handler, Target queues Y and data, FirstBoltNo queues X,
        /// the label range and data, and the index properties queue X and the label range. Copying
        /// Target into AutoTarget (0 at start) also raises AutoTarget.
        /// </summary>
        public void SetDefault()
        {
            NotifyPropertyChanged("Target");
            NotifyPropertyChanged("TAlarm");
            NotifyPropertyChanged("YRangePercent");
            NotifyPropertyChanged("ChartType");
            NotifyPropertyChanged("FirstBoltNo");
            NotifyPropertyChanged("FirstIndex");
            NotifyPropertyChanged("LastIndex");
            NotifyPropertyChanged("DataFirst");
            NotifyPropertyChanged("DataLast");
            AutoTarget = Target;
        }
        #endregion

        #region init
        /// <summary>
        /// Builds the single chart area and the two series by code. Other methods find them as
        /// ChartAreas[0] and by the names "series_sigma" and "series_avg", so renaming or
        /// reordering them breaks those lookups.
        /// </summary>
        private void InitializeComponent2()
        {
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            this.chart1.Name = "chart1";
            this.chart1.BackColor = System.Drawing.Color.Transparent;

            chartArea.Name = "chartArea1";
            //x
            chartArea.AxisX.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            // Colour with alpha 64, a translucent grey for the axis line, the grid and the border.
            chartArea.AxisX.LineColor = Color.FromArgb(64, 64, 64, 64);
            chartArea.AxisX.MajorGrid.LineColor = Color.FromArgb(64, 64, 64, 64);
            chartArea.AxisX.IsMarksNextToAxis = false;

            chartArea.AxisX.IsLabelAutoFit = true;
            chartArea.AxisX.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont;
            chartArea.AxisX.IntervalAutoMode = IntervalAutoMode.VariableCount;

            //y
            chartArea.AxisY.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            chartArea.AxisY.LineColor = Color.FromArgb(64, 64, 64, 64);
            chartArea.AxisY.MajorGrid.LineColor = Color.FromArgb(64, 64, 64, 64);

            chartArea.BorderColor = Color.FromArgb(64, 64, 64, 64);
            chartArea.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            this.chart1.ChartAreas.Add(chartArea);



            // 垂直范围曲线.
            System.Windows.Forms.DataVisualization.Charting.Series series_sigma = new Series();
            series_sigma.Name = "series_sigma";
            series_sigma.ChartArea = chartArea.Name;
            // Range series: each point carries two Y values, upper then lower, and is drawn as a
            // vertical band per X value.
            series_sigma.ChartType = SeriesChartType.Range;
            series_sigma.Color = Color.FromArgb(220, 65, 140, 240);
            series_sigma.BorderColor = Color.FromArgb(180, 26, 59, 105);
            series_sigma.BorderWidth = 2;
            series_sigma.XValueType = ChartValueType.Int32;
            series_sigma.YValueType = ChartValueType.Double;
            this.chart1.Series.Add(series_sigma);
            //平均值曲线
            System.Windows.Forms.DataVisualization.Charting.Series series_avg = new Series();
            series_avg.Name = "series_avg";
            series_avg.ChartArea = chartArea.Name;
            series_avg.ChartType = SeriesChartType.Spline;
            series_avg.Color = Color.FromArgb(220, 65, 140, 240);
            series_avg.BorderColor = Color.FromArgb(180, 26, 59, 105);
            series_avg.BorderWidth = 3;
            series_avg.ShadowColor = Color.Black;
            series_avg.ShadowOffset = 2;
            series_avg.XValueType = ChartValueType.Int32;
            series_avg.YValueType = ChartValueType.Double;
            this.chart1.Series.Add(series_avg);


            // The control lines are drawn by hand on every paint rather than being stored as
            // series.
            this.chart1.PrePaint += Chart1_PrePaint;
        }
        /// <summary>
        /// Adds a Y-axis custom label centred on p. The label spans p ± half the axis range, so its
        /// text sits at p. With an axis of 25.5..34.5 and p = 31.5, it spans 27..36. In percent
        /// mode the text is the deviation from the axis midpoint, which UpdateAxisY makes equal to
        /// the target: with mid 30 and p 31.5 the text is "5.0%", and with p 28.5 it is "-5.0%". A
        /// p equal to mid shows its plain value.
        /// </summary>
        protected virtual void SetCustomLabel(Axis axisY, double p, GridTickTypes gt, Color c, bool ispercent, string message)
        {
            double range = axisY.Maximum - axisY.Minimum;
            double max = p + range / 2;
            double min = p - range / 2;

            double mid = (axisY.Maximum + axisY.Minimum) / 2;

            CustomLabel c1;
            string str1;
            if (!ispercent)
            {
                str1 = p.ToString("N1");
            }
            else
            {
                if (mid == p)
                {
                    str1 = p.ToString("N1");
                }
                else
                {
                    str1 = ((p - mid) / mid * 100).ToString("N1") + "%";
                }
            }
            // A non-empty message is put in front of the number, separated by a space. All callers
            // in this file pass null.
            if (!string.IsNullOrEmpty(message)) str1 = message + " " + str1;
            c1 = axisY.CustomLabels.Add(max, min, str1);
            c1.GridTicks = gt;
            c1.ForeColor = c;
        }
        //获取正确的target值和alarm值
        protected void GetActualTargetAlarm(out double target, out double alarm, out double yrange, out bool ispercent)
        {
            double multi = Multi;
            if (IsAutoTarget) target = AutoTarget / multi;
            else target = Target / multi;
            ispercent = IsPercent;
            if (ispercent && Target <= 0 || Alarm < 0 || target <= 0)
                ispercent = false;
            if (ispercent)
            {
                // Keeps the alarm at the same fraction of the target as Alarm/Target. With Target
                // 3000, Alarm 1000, Multi 100 and AutoTarget 4500 in auto mode, target = 45 and
                // alarm = 15. Without auto mode, target = 30 and alarm = 10, the same as the
                // absolute branch.
                alarm = target * Alarm / Target;
            }
            else
            {
                alarm = Alarm / multi;
            }
            // Example: alarm 10 with YRangePercent 3 gives yrange 30. If the alarm falls below 0.1
            // or the range below 0.3, both are reset to 0.1 and 0.3 so the axis never collapses to
            // zero height.
            yrange = alarm * YRangePercent;
            if (alarm < 0.1 || yrange < 0.3)
            {
                alarm = 0.1;
                yrange = 0.3;
            }
        }
        //根据Target， Alarm， YRangePercent属性更新y轴
        public virtual void UpdateAxisY()
        {
            double Alarm, YRange, Target;
            bool isPercent;
            GetActualTargetAlarm(out Target, out Alarm, out YRange, out isPercent);

            Axis axisY = this.chart1.ChartAreas[0].AxisY;
            // Sets where the X axis crosses the Y axis, placing it at the target value.
            axisY.Crossing = Target;
            axisY.Minimum = Target - YRange;
            axisY.Maximum = Target + YRange;
            // Labels are rebuilt from scratch each time, so old positions never linger after the
            // target or alarm changes.
            axisY.CustomLabels.Clear();
            //目标线
            SetCustomLabel(axisY, Target, GridTickTypes.All, Color.Green, false, null);
            //报警线
            SetCustomLabel(axisY, Target + Alarm, GridTickTypes.All, Color.DarkGoldenrod, isPercent, null);
            SetCustomLabel(axisY, Target - Alarm, GridTickTypes.All, Color.DarkGoldenrod, isPercent, null);
            //误差线
            SetCustomLabel(axisY, Target + Alarm * 2, GridTickTypes.All, Color.Red, isPercent, null);
            SetCustomLabel(axisY, Target - Alarm * 2, GridTickTypes.All, Color.Red, isPercent, null);
            //0线,Target线
            if (YRange != Alarm && YRange != 2 * Alarm)
            {
                SetCustomLabel(axisY, axisY.Minimum, GridTickTypes.TickMark, Color.Black, isPercent, null);
                SetCustomLabel(axisY, axisY.Maximum, GridTickTypes.TickMark, Color.Black, isPercent, null);
            }
            // When the axis reaches no further than the warning limit, extra labels at target ±
            // yrange/2 add lines inside the visible range. For the 0.1/0.3 floor this branch is
            // skipped and the ends at ±0.3 get labels instead.
            if (YRange <= Alarm)
            {
                SetCustomLabel(axisY, Target - YRange / 2, GridTickTypes.All, Color.Black, isPercent, null);
                SetCustomLabel(axisY, Target + YRange / 2, GridTickTypes.All, Color.Black, isPercent, null);
            }
        }

        #endregion
        #region 显示区计算状态以及下方的计算范围更新

        /// <summary>
        /// Replaces every X-axis custom label with one label in row 1, the second label row. It
        /// spans DataFirst..DataLast shifted by FirstBoltNo and shows CalState. DataFirst 0,
        /// DataLast 49 and FirstBoltNo 1 give a span of 1..50.
        /// </summary>
        public virtual void UpdateDataCalRange()
        {
            int FirstBolt = this.FirstBoltNo;
            int from = this.DataFirst;
            int to = this.DataLast;
            // Swaps the bounds so that from ≤ to, whichever order they were set in.
            if (from > to)//确保to不大于from
            {
                int temp = to;
                to = from;
                from = temp;
            }

            Axis AxisX_cal = this.chart1.ChartAreas[0].AxisX;

            AxisX_cal.CustomLabels.Clear();
            AxisX_cal.CustomLabels.Add(new CustomLabel(from + FirstBolt, to + FirstBolt, this.CalState, 1, LabelMarkStyle.LineSideMark));
        }
        #endregion

        #region 更改范围
        /// <summary>
        /// Sets the visible X range to FirstIndex..LastIndex plus FirstBoltNo, with marks every
        /// XInterval. The defaults 0..49 with offset 0 give an axis from 0 to 49.
        /// </summary>
        public virtual void UpdateXRange()
        {
            int FirstBolt = this.FirstBoltNo;
            int from, to;
            from = this.FirstIndex;
            to = this.LastIndex;
            if (from > to)//确保to不大于from
            {
                int temp = to;
                to = from;
                from = temp;
            }
            else if (from == to)
            {
                // Equal bounds would give a zero-width axis, so the range is widened by 10 units.
                // 5..5 becomes 5..15.
                to = from + 10;
            }
            Axis AxisX_range = this.chart1.ChartAreas[0].AxisX;

            AxisX_range.Minimum = from + FirstBolt;
            AxisX_range.Maximum = to + FirstBolt;
            AxisX_range.Interval = XInterval;
            // Aligns marks to multiples of XInterval rather than to the minimum. With Minimum 3
            // and interval 5, the C# remainder gives an offset of −3, so marks fall at 5, 10, 15
            // and so on.
            AxisX_range.IntervalOffset = (0 - AxisX_range.Minimum) % XInterval;
        }
        #endregion


        #region Ctrl线
        /// <summary>
        /// The control lines have no stored state in the chart. Invalidating forces a repaint, and
        /// Chart1_PrePaint redraws them from the current properties.
        /// </summary>
        public virtual void UpdateCtrlLine()
        {
            chart1.Invalidate();
        }

        #endregion

        #region 画分割线
        /// <summary>
        /// PrePaint fires for several chart elements, and only the chart-area pass draws. The lines
        /// use raw Target ± CtrlLine divided by Multi, independent of IsAutoTarget and IsPercent.
        /// Target 3000, CtrlLine 1000 and Multi 100 give lines at 40 and 20.
        /// </summary>
        protected virtual void Chart1_PrePaint(object sender, System.Windows.Forms.DataVisualization.Charting.ChartPaintEventArgs e)
        {
            if (e.ChartElement is System.Windows.Forms.DataVisualization.Charting.ChartArea)
            {
                System.Windows.Forms.DataVisualization.Charting.ChartArea ChartArea = (System.Windows.Forms.DataVisualization.Charting.ChartArea)e.ChartElement;

                if (!HasCtrlLine)
                    return;

                double upCtrlLine, downCtrlLine;
                upCtrlLine = (double)(Target + CtrlLine) / Multi;
                downCtrlLine = (double)(Target - CtrlLine) / Multi;
                // If either line would fall outside the current Y axis, neither line is drawn.
                if (upCtrlLine > ChartArea.AxisY.Maximum || downCtrlLine < ChartArea.AxisY.Minimum)
                    return;
                Graphics g = e.ChartGraphics.Graphics;

                // GetPositionFromAxis returns relative chart coordinates (percent of the chart).
                // GetAbsolutePoint then converts them to pixels for System.Drawing.
                upCtrlLine = e.ChartGraphics.GetPositionFromAxis(ChartArea.Name, AxisName.Y, upCtrlLine);
                downCtrlLine = e.ChartGraphics.GetPositionFromAxis(ChartArea.Name, AxisName.Y, downCtrlLine);
                double xmin = e.ChartGraphics.GetPositionFromAxis(ChartArea.Name, AxisName.X, ChartArea.AxisX.Minimum);
                double xmax = e.ChartGraphics.GetPositionFromAxis(ChartArea.Name, AxisName.X, ChartArea.AxisX.Maximum);
                System.Drawing.Pen pinkPen = new System.Drawing.Pen(System.Drawing.Color.LightPink, 1.0F);

                PointF[] p = new PointF[2];
                p[0].X = (float)xmin;
                p[1].X = (float)xmax;
                p[0].Y = p[1].Y = (float)upCtrlLine;

                p[0] = e.ChartGraphics.GetAbsolutePoint(p[0]);
                p[1] = e.ChartGraphics.GetAbsolutePoint(p[1]);
                g.DrawLine(pinkPen, p[0], p[1]);

                p[0].X = (float)xmin;
                p[1].X = (float)xmax;
                p[0].Y = p[1].Y = (float)downCtrlLine;

                p[0] = e.ChartGraphics.GetAbsolutePoint(p[0]);
                p[1] = e.ChartGraphics.GetAbsolutePoint(p[1]);
                g.DrawLine(pinkPen, p[0], p[1]);
            }
        }
        #endregion

        #region data更新reflash

        //using all data
        protected virtual void UpdateOnePoint_all(int index)
        {
            double multi = Multi;
            int empty = EmptyValue;

            DataPoint d1, d2;
            double avg;
            double upper;
            double lower;
            if (DataSource[index].Avg == empty || DataSource[index].Sigma == empty)
            {
                upper = lower = avg = double.NaN;
            }
            else
            {
                double range = 2 * DataSource[index].Sigma / multi;
                avg = DataSource[index].Avg / multi;
                upper = avg + range;
                lower = avg - range;
            }
            // Appends when no point exists yet at this index, otherwise updates it in place. The
            // series index must match the DataSource index, so points have to be added in order
            // from 0. DataBindAll_all clears both series and adds them in that order.
            if (index >= chart1.Series["series_sigma"].Points.Count)
            {

                chart1.Series["series_sigma"].Points.AddXY(FirstBoltNo + index, upper, lower);
                d1 = chart1.Series["series_sigma"].Points[index];

                chart1.Series["series_avg"].Points.AddXY(FirstBoltNo + index, avg);
                d2 = chart1.Series["series_avg"].Points[index];
            }
            else
            {
                d1 = chart1.Series["series_sigma"].Points[index];
                d1.YValues[0] = upper;
                d1.YValues[1] = lower;
                d1.XValue = FirstBoltNo + index;

                d2 = chart1.Series["series_avg"].Points[index];
                d2.YValues[0] = avg;
                d2.XValue = FirstBoltNo + index;
            }
            //设置x下面对应的数据
            d2.AxisLabel = (d2.XValue * MmOfBolt).ToString("F0") + "mm";
            //设置颜色
            if (double.IsNaN(avg))
            {
                // Empty points are flagged and made fully transparent so no band or marker shows
                // for missing data.
                d1.IsEmpty = true;
                d2.IsEmpty = true;
                Color c = Color.Transparent;
                d1.MarkerColor = c;
                d1.BorderColor = c;
                d1.Color = c;
                d2.MarkerColor = c;
                d2.BorderColor = c;
                d2.Color = c;
            }
            else
            {
                d1.IsEmpty = false;
                d2.IsEmpty = false;
                //计算颜色
                double Alarm, Target, YRange;
                bool isPercent;
                GetActualTargetAlarm(out Target, out Alarm, out YRange, out isPercent);

                double Alarm1 = Alarm;
                double Alarm2 = Alarm * 2;
                Color color;
                // The band turns red if either edge is beyond target ± 2·alarm, orange if beyond ±
                // alarm, and green otherwise. With target 30 and alarm 2, a band of 28.5..32.5 is
                // orange, because 32.5 exceeds 32 but not 34. Only the band gets this colour; the
                // average point keeps the series blue.
                if (upper > Target + Alarm2 || upper < Target - Alarm2)
                    color = Color.Red;
                else if (lower > Target + Alarm2 || lower < Target - Alarm2)
                    color = Color.Red;
                else if (upper > Target + Alarm1 || upper < Target - Alarm1)
                    color = Color.Orange;
                else if (lower > Target + Alarm1 || lower < Target - Alarm1)
                    color = Color.Orange;
                else
                    color = Color.Green;
                d1.BorderColor = color;
                d1.Color = color;

                d2.Color = Color.FromArgb(220, 65, 140, 240);
                d2.BorderColor = Color.FromArgb(180, 26, 59, 105);
            }
        }
        /// <summary>
        /// Full rebuild: clears both series, redraws every item in order, adds the empty
        /// placeholder if needed, and recomputes the statistics label. Any collection change leads
        /// here through the data flag.
        /// </summary>
        private void DataBindAll_all()
        {
            chart1.Series["series_avg"].Points.Clear();
            chart1.Series["series_sigma"].Points.Clear();
            if (DataSource != null)
            {
                for (int i = 0; i < DataSource.Count(); i++)
                {
                    UpdateOnePoint_all(i);
                }
            }
            CheckDataSourceEmpty();
            UpdateCalState_all();

        }
        /// <summary>
        /// Computes statistics over both band edges, Avg ± 2·Sigma in raw units, of every item that
        /// is not empty, then divides by Multi. Each valid item adds two values, so the n−1
        /// sample-variance divisor is at least 1. This method reads IsPercent directly, without the
        /// fallback applied in GetActualTargetAlarm.
        /// </summary>
        public void UpdateCalState_all()
        {
            int empty = EmptyValue;
            double multi = Multi;
            if (DataSource != null)
            {
                // Statistics are taken over both band edges of every section whose Avg and Sigma
                // are not empty, in raw units.
                var v1 = from data in DataSource
                         where data.Avg != empty && data.Sigma != empty
                         select data.Avg + data.Sigma * 2;
                var v2 = from data in DataSource
                         where data.Avg != empty && data.Sigma != empty
                         select data.Avg - data.Sigma * 2;
                List<int> u = new List<int>();
                u.AddRange(v1);
                u.AddRange(v2);
                if (u.Count() != 0)
                {
                    // Example: one item with Avg 3050 and Sigma 100 gives the values 28.5 and
                    // 32.5. Then avg = 30.5, variance = (4+4)/1 = 8 and σ ≈ 2.83, so the text is
                    // "Max:32.5 Min:28.5 Avg:30.5 2σ:5.7". In percent mode it is "Max:+6.6%
                    // Min:-6.6% … 2σ:18.5%".
                    double avg = u.Average() / multi;
                    double max = u.Max() / multi;
                    double min = u.Min() / multi;
                    double variance = 0;
                    foreach (int a in u)
                    { variance += Math.Pow((avg - a / multi), 2); }
                    variance /= u.Count() - 1;
                    double sigma = Math.Sqrt(variance);
                    if (IsPercent)
                    {
                        CalState = "Max:+" + (max / avg * 100 - 100).ToString("N1") + "% Min:-" + (100 - min / avg * 100).ToString("N1") + "% Avg:" + avg.ToString("N1") + " 2σ:" + (sigma / avg * 2 * 100).ToString("N1") + "%";
                    }
                    else
                    {
                        CalState = "Max:" + max.ToString("N1") + " Min:" + min.ToString("N1") + " Avg:" + avg.ToString("N1") + " 2σ:" + (sigma * 2).ToString("N1");
                    }
                }
                else
                {
                    CalState = "Max:null Min:null Avg:null 2σ:null";
                }
            }
            else
            {
                CalState = "Max:null Min:null Avg:null 2σ:null";
            }
            // Ends by placing the new text on the X axis, so callers need not refresh the label
            // themselves.
            UpdateDataCalRange();
        }

        /// <summary>
        /// With no data, the average series gets one hidden placeholder point at X = FirstBoltNo
        /// and Y = EmptyValue, marked IsEmpty so nothing is drawn. The sigma series stays empty.
        /// </summary>
        public void CheckDataSourceEmpty()
        {
            if (DataSource == null || DataSource.Count() == 0)
            {
                this.chart1.Series["series_avg"].Points.Clear();
                this.chart1.Series["series_avg"].Points.AddXY(FirstBoltNo, EmptyValue);
                this.chart1.Series["series_avg"].Points[0].IsEmpty = true;//不显示数据点
                DataSourceIsEmpty = true;
            }
            else
            {
                DataSourceIsEmpty = false;
            }

        }
        #endregion

        #region 事件
        /// <summary>
        /// Any add, remove or replace in the collection queues a full rebuild, not an update of the
        /// single affected point.
        /// </summary>
        private void dataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            mRefresh.UpdateData = true;
        }
        public void Button_Click(object sender, RoutedEventArgs e)
        {
            ShowSettingDialogEvent?.Invoke(this, new EventArgs());
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            TitleClickEvent?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// The control subscribes to its own PropertyChanged, so every notification here also
        /// passes through GraphScan_PropertyChanged and may queue a refresh.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


        //避免更新的时候有问题
        #region 辅助功能
        protected class Refresh
        {
            DispatcherTimer timer;
            public Refresh(GraphScan4 graph)
            {
                // A DispatcherTimer ticks on the dispatcher of the thread that created it, which
                // here is the thread building the control. The chart is therefore only touched on
                // that thread.
                timer = new DispatcherTimer();
                timer.Tick += (sender, e) =>
                {
                    if (UpdateData)
                    {
                        UpdateData = false;
                        graph.DataBindAll_all();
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
                    }
                    if (UpdateCalX)
                    {
                        UpdateCalX = false;
                        graph.UpdateDataCalRange();
                        // UpdateCalState_all redraws the label again with the recomputed CalState,
                        // so the final label shows fresh statistics.
                        graph.UpdateCalState_all();
                    }
                    timer.Stop();
                };
                // REFRESH_RATE is a field initializer, so it is already set when the constructor
                // body runs. The timer is started once here so that a first tick runs even before
                // any flag is set.
                timer.Interval = REFRESH_RATE;
                timer.Start();
            }
            private bool updatedata_flag = false;
            public bool UpdateData
            {
                get { return updatedata_flag; }
                // The flag is stored first, so a tick that is about to run still sees it. Setting
                // false never stops the timer.
                set { updatedata_flag = value; if (value) { if (!timer.IsEnabled) timer.Start(); } }
            }
            private bool updatey_flag = false;
            public bool UpdateY
            {
                get { return updatey_flag; }
                set { updatey_flag = value; if (value) { if (!timer.IsEnabled) timer.Start(); } }
            }
            private bool updatex_flag = false;
            public bool UpdateX
            {
                get { return updatex_flag; }
                set { updatex_flag = value; if (value) { if (!timer.IsEnabled) timer.Start(); } }
            }
            private bool updatecalx_flag = false;
            public bool UpdateCalX
            {
                get { return updatecalx_flag; }
                set { updatecalx_flag = value; if (value) { if (!timer.IsEnabled) timer.Start(); } }
            }
            private TimeSpan REFRESH_RATE = TimeSpan.FromSeconds(0.1);
        }
        #endregion


    }
}
