/*
 * Draws a sequence of integer readings as a column or line chart centred on a target value, with
 * alarm bands, a colour for each point and a statistics label over a chosen index range. Raw
 * readings and the raw Target, Alarm and CtrlLine settings are divided by Multi before they are
 * plotted. Property changes and changes to the DataSource collection do not redraw directly. They
 * set flags on the nested Refresh object, whose dispatcher timer then runs the data rebind, Y
 * axis, X range and statistics passes in a fixed order. The rebind recomputes the statistics
 * first, so AutoTarget is current before points are coloured against it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.ObjectModel;

using System.Collections.Specialized;
using System.Windows.Threading;
using System.Linq;

namespace LANROTEC.ControlLibrary
{
    public partial class GraphScan : UserControl, INotifyPropertyChanged, IGraphBase2, IGraphBase
    {
        #region 属性定义
        /// <summary>
        /// The CLR setter raises PropertyChanged only when the text actually changes; a write that
        /// goes straight to the dependency property, such as one from a binding, skips this setter,
        /// and the registration has no callback, so it raises nothing.
        /// </summary>
        public string Title
        {
            get { return GetValue(TitleProperty) as string; }
            set
            {
                if (value != Title)
                {
                    SetValue(TitleProperty, value);
                    NotifyPropertyChanged("Title");
                }
            }
        }


        public string Title2
        {
            get { return GetValue(Title2Property) as string; }
            set
            {
                if (value != Title2)
                {
                    SetValue(Title2Property, value);
                    NotifyPropertyChanged("Title2");
                }
            }
        }

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set
            {
                if (value != IsValid)
                {
                    SetValue(IsValidProperty, value);
                    NotifyPropertyChanged("IsValid");
                }
            }
        }

        /// <summary>
        /// Statistics text written by UpdateCalState; UpdateDataCalRange shows it as the X-axis
        /// label spanning the statistics range.
        /// </summary>
        public string CalState
        {
            get { return (string)GetValue(CalStateProperty); }
            set { SetValue(CalStateProperty, value); }
        }

        /// <summary>
        /// A raw reading equal to this value counts as a gap: UpdateOnePoint plots it as an empty,
        /// transparent point, and UpdateCalState leaves it out of every statistic.
        /// </summary>
        public int EmptyValue
        {
            get { return (int)GetValue(EmptyValueProperty); }
            set { SetValue(EmptyValueProperty, value); }
        }

        /// <summary>
        /// Divisor from raw units to plotted units, applied to readings and to Target, Alarm and
        /// CtrlLine; with the default 100, a raw 3000 is plotted at 30.0.
        /// </summary>
        public int Multi
        {
            get { return (int)GetValue(MultiProperty); }
            set { SetValue(MultiProperty, value); }
        }

        public SeriesChartType ChartType
        {
            get { return (SeriesChartType)GetValue(ChartTypeProperty); }
            set { SetValue(ChartTypeProperty, value); }
        }

        /// <summary>
        /// Raw centre value used by GetActualTargetAlarm when IsAutoTarget is false; the control
        /// lines in Chart1_PrePaint are always placed around this value.
        /// </summary>
        public int Target
        {
            get { return (int)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }


        /// <summary>
        /// Plain field rather than a dependency property. UpdateCalState sets it to the truncated
        /// mean of the valid readings in the statistics range, and SetDefault seeds it with Target.
        /// A changed value raises PropertyChanged, which schedules a Y-axis pass and a data pass.
        /// </summary>
        int autotarget = 0;
        public int AutoTarget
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

        /// <summary>
        /// When true, GetActualTargetAlarm centres the axis and colour bands on AutoTarget instead
        /// of Target.
        /// </summary>
        public bool IsAutoTarget
        {
            get { return (bool)GetValue(IsAutoTargetProperty); }
            set { SetValue(IsAutoTargetProperty, value); }
        }

        public bool IsReversed
        {
            get { return (bool)GetValue(IsReversedProperty); }
            set { SetValue(IsReversedProperty, value); }
        }

        public bool LeftRightIsReversed
        {
            get { return (bool)GetValue(LeftRightIsReversedProperty); }
            set { SetValue(LeftRightIsReversedProperty, value); }
        }
        public bool LeftRightIsVisable
        {
            get { return (bool)GetValue(LeftRightIsVisableProperty); }
            set { SetValue(LeftRightIsVisableProperty, value); }
        }

        /// <summary>
        /// Requests alarm bands that scale with the active target and labels and statistics shown
        /// in percent; GetActualTargetAlarm can still turn percent mode off for a given pass.
        /// </summary>
        public bool IsPercent
        {
            get { return (bool)GetValue(IsPercentProperty); }
            set { SetValue(IsPercentProperty, value); }
        }

        /// <summary>
        /// Raw half-width of the inner band around the target; the outer band is twice this value.
        /// </summary>
        public int Alarm
        {
            get { return (int)GetValue(AlarmProperty); }
            set { SetValue(AlarmProperty, value); }
        }

        /// <summary>
        /// Multiplier on the alarm width that gives the half-height of the Y axis; with the default
        /// 3 the axis spans target ± 3 × alarm.
        /// </summary>
        public double YRangePercent
        {
            get { return (double)GetValue(YRangePercentProperty); }
            set { SetValue(YRangePercentProperty, value); }
        }
        /// <summary>
        /// When true, Chart1_PrePaint draws two pink lines at Target ± CtrlLine (raw units, divided
        /// by Multi).
        /// </summary>
        public bool HasCtrlLine
        {
            get { return (bool)GetValue(HasCtrlLineProperty); }
            set { SetValue(HasCtrlLineProperty, value); }
        }
        public int CtrlLine
        {
            get { return (int)GetValue(CtrlLineProperty); }
            set { SetValue(CtrlLineProperty, value); }
        }

        /// <summary>
        /// Offset added to every data index to form X values and X-axis bounds; with FirstBoltNo 1,
        /// reading 0 is plotted at x = 1.
        /// </summary>
        public int FirstBoltNo
        {
            get { return (int)GetValue(FirstBoltNoProperty); }
            set { SetValue(FirstBoltNoProperty, value); }
        }

        /// <summary>
        /// FirstIndex and LastIndex give the visible X window as data indices before the
        /// FirstBoltNo offset; they may be given in either order.
        /// </summary>
        public int FirstIndex
        {
            get { return (int)GetValue(FirstIndexProperty); }
            set { SetValue(FirstIndexProperty, value); }
        }
        public int LastIndex
        {
            get { return (int)GetValue(LastIndexProperty); }
            set { SetValue(LastIndexProperty, value); }
        }
        /// <summary>
        /// DataFirst and DataLast give the data index range used for statistics; they may be given
        /// in either order, and UpdateCalState clamps them to the collection.
        /// </summary>
        public int DataFirst
        {
            get { return (int)GetValue(DataFirstProperty); }
            set { SetValue(DataFirstProperty, value); }
        }

        public int DataLast
        {
            get { return (int)GetValue(DataLastProperty); }
            set { SetValue(DataLastProperty, value); }
        }

        /// <summary>
        /// Collection being displayed; its CollectionChanged handler is the only link that turns
        /// edits to the data into redraws.
        /// </summary>
        private ObservableCollection<int> _datasource;
        public virtual ObservableCollection<int> DataSource
        {
            get { return _datasource; }
            set
            {
                // Moving the handler from the old collection to the new one stops edits to the old
                // collection from redrawing this chart.
                if (_datasource != null)
                    _datasource.CollectionChanged -= dataSource_CollectionChanged;
                _datasource = value;
                if (_datasource != null)
                    _datasource.CollectionChanged += dataSource_CollectionChanged;
                // Relies on v, which the constructor creates; even assigning the same or a null
                // collection schedules a full rebind.
                v.UpdateData = true;
            }
        }

        #endregion

        #region DependencyProperty定义
        /// <summary>
        /// The change callbacks below forward dependency-property changes to PropertyChanged, so
        /// GraphScan_PropertyChanged also sees values set by bindings or styles, not only values
        /// set through the CLR setters.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(GraphScan), new PropertyMetadata("Title"));
        public static readonly DependencyProperty Title2Property = DependencyProperty.Register("Title2", typeof(string), typeof(GraphScan), new PropertyMetadata(""));
        public static readonly DependencyProperty IsValidProperty = DependencyProperty.Register("IsValid", typeof(bool), typeof(GraphScan), new PropertyMetadata(true));
        /// <summary>
        /// The default text is the same text UpdateCalState writes when there is no valid reading.
        /// The CalState, EmptyValue and Multi callbacks are empty, so changing Multi or EmptyValue
        /// does not schedule a redraw by itself.
        /// </summary>
        public static readonly DependencyProperty CalStateProperty = DependencyProperty.Register("CalState", typeof(string), typeof(GraphScan), new PropertyMetadata("Max:null Min:null Avg:null 2σ:null", (d, e) =>
        {
        }
        ));
        public static readonly DependencyProperty EmptyValueProperty = DependencyProperty.Register("EmptyValue", typeof(int), typeof(GraphScan), new PropertyMetadata(99999998, (d, e) =>
        {
        }));
        public static readonly DependencyProperty MultiProperty = DependencyProperty.Register("Multi", typeof(int), typeof(GraphScan), new PropertyMetadata(100, (d, e) =>
        {
        }));
        public static readonly DependencyProperty ChartTypeProperty = DependencyProperty.Register("ChartType", typeof(SeriesChartType), typeof(GraphScan), new PropertyMetadata(SeriesChartType.Column, (d, e) =>
        {
            var m = d as GraphScan;
            m.NotifyPropertyChanged("ChartType");
        }));
        /// <summary>
        /// Default 3000 raw, plotted at 30.0 with the default Multi of 100.
        /// </summary>
        public static readonly DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(int), typeof(GraphScan), new PropertyMetadata(3000, (d, e) =>
        {
            var m = d as GraphScan;
            m.NotifyPropertyChanged("Target");
        }));

        public static readonly DependencyProperty IsAutoTargetProperty = DependencyProperty.Register("IsAutoTarget", typeof(bool), typeof(GraphScan), new PropertyMetadata(false, (d, e) =>
        {
            var m = d as GraphScan;
            m.NotifyPropertyChanged("IsAutoTarget");
        }));

        public static readonly DependencyProperty IsReversedProperty = DependencyProperty.Register("IsReversed", typeof(bool), typeof(GraphScan), new PropertyMetadata(false, (d, e) =>
        {
            var m = d as GraphScan;
            m.NotifyPropertyChanged("IsReversed");
        }));

        public static readonly DependencyProperty LeftRightIsReversedProperty = DependencyProperty.Register("LeftRightIsReversed", typeof(bool), typeof(GraphScan), new PropertyMetadata(false, (d, e) =>
        {
            var m = d as GraphScan;
            m.NotifyPropertyChanged("LeftRightIsReversed");
        }));
        public static readonly DependencyProperty LeftRightIsVisableProperty = DependencyProperty.Register("LeftRightIsVisable", typeof(bool), typeof(GraphScan), new PropertyMetadata(false, (d, e) =>
        {
            var m = d as GraphScan;
            m.NotifyPropertyChanged("LeftRightIsVisable");
        }));

        public static readonly DependencyProperty IsPercentProperty = DependencyProperty.Register("IsPercent", typeof(bool), typeof(GraphScan), new PropertyMetadata(false, (d, e) =>
        {
            var m = d as GraphScan;
            m.NotifyPropertyChanged("IsPercent");
        }));


        public static readonly DependencyProperty AlarmProperty = DependencyProperty.Register("Alarm", typeof(int), typeof(GraphScan), new PropertyMetadata(1000, (d, e) =>
        {
            var m = d as GraphScan;
            m.NotifyPropertyChanged("Alarm");
        }));

        public static readonly DependencyProperty YRangePercentProperty = DependencyProperty.Register("YRangePercent", typeof(double), typeof(GraphScan), new PropertyMetadata(3.0, (d, e) =>
        {
            var m = d as GraphScan;
            m.NotifyPropertyChanged("YRangePercent");
        }));


        public static readonly DependencyProperty HasCtrlLineProperty = DependencyProperty.Register("HasCtrlLine", typeof(bool), typeof(GraphScan), new PropertyMetadata(false, (d, e) =>
        {
            var m = d as GraphScan;
            m.NotifyPropertyChanged("HasCtrlLine");
        }));
        public static readonly DependencyProperty CtrlLineProperty = DependencyProperty.Register("CtrlLine", typeof(int), typeof(GraphScan), new PropertyMetadata(1000, (d, e) =>
        {
            var m = d as GraphScan;
            m.NotifyPropertyChanged("CtrlLine");
        }));

        public static readonly DependencyProperty FirstBoltNoProperty = DependencyProperty.Register("FirstBoltNo", typeof(int), typeof(GraphScan), new PropertyMetadata(0, (d, e) =>
        {
            var m = d as GraphScan;
            m.NotifyPropertyChanged("FirstBoltNo");
        }));

        public static readonly DependencyProperty FirstIndexProperty = DependencyProperty.Register("FirstIndex", typeof(int), typeof(GraphScan), new PropertyMetadata(0, (d, e) =>
        {
            var m = d as GraphScan;
            m.NotifyPropertyChanged("FirstIndex");
        }));
        /// <summary>
        /// With FirstIndex 0, the default 49 gives a 50-index visible window.
        /// </summary>
        public static readonly DependencyProperty LastIndexProperty = DependencyProperty.Register("LastIndex", typeof(int), typeof(GraphScan), new PropertyMetadata(49, (d, e) =>
        {
            var m = d as GraphScan;
            m.NotifyPropertyChanged("LastIndex");
        }));

        public static readonly DependencyProperty DataFirstProperty = DependencyProperty.Register("DataFirst", typeof(int), typeof(GraphScan), new PropertyMetadata(0, (d, e) =>
        {
            var m = d as GraphScan;
            m.NotifyPropertyChanged("DataFirst");

        }));
        public static readonly DependencyProperty DataLastProperty = DependencyProperty.Register("DataLast", typeof(int), typeof(GraphScan), new PropertyMetadata(49, (d, e) =>
        {
            var m = d as GraphScan;
            m.NotifyPropertyChanged("DataLast");

        }));
        #endregion

        /// <summary>
        /// Set by CheckDataSourceEmpty after each rebind.
        /// </summary>
        bool DataSourceIsEmpty = false;

        /// <summary>
        /// Redraw batcher; every deferred chart update goes through its flags.
        /// </summary>
        protected Refresh v;
        public event EventHandler ShowSettingDialogEvent;
        /// <summary>
        /// InitializeComponent2 must run before anything looks up the "Default" area or "Series 1".
        /// The handler is subscribed before v exists, so v has to be created before SetDefault,
        /// whose notifications reach the handler and set v's flags.
        /// </summary>
        public GraphScan()
        {
            InitializeComponent();
            InitializeComponent2();
            grid_title.DataContext = this;

            PropertyChanged += GraphScan_PropertyChanged;

            v = new Refresh(this);
            SetDefault();
        }

        /// <summary>
        /// Maps each changed property to the passes it needs. Target and band settings change both
        /// the axis and the point colours; FirstBoltNo shifts every X value and label; the index
        /// window only moves axis bounds; the statistics range only needs the label and statistics.
        /// ChartType, IsReversed and the control line act at once instead of through the timer.
        /// </summary>
        void GraphScan_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Target" || e.PropertyName == "Alarm" || e.PropertyName == "YRangePercent" || e.PropertyName == "IsAutoTarget" || e.PropertyName == "IsPercent" || e.PropertyName == "AutoTarget")
            {
                v.UpdateY = true;
                v.UpdateData = true;
            }

            else if (e.PropertyName == "FirstBoltNo")
            {
                v.UpdateCalX = true;
                v.UpdateX = true;
                v.UpdateData = true;
            }
            else if (e.PropertyName == "FirstIndex" || e.PropertyName == "LastIndex")
            {
                v.UpdateX = true;
            }
            else if (e.PropertyName == "DataFirst" || e.PropertyName == "DataLast")
            {
                v.UpdateCalX = true;
            }
            else if (e.PropertyName == "ChartType")
            {
                UpdateChartType();
            }
            else if (e.PropertyName == "IsReversed")
            {
                chart1.ChartAreas[0].AxisX.IsReversed = IsReversed;
            }
            else if (e.PropertyName == "HasCtrlLine" || e.PropertyName == "CtrlLine")
            {
                UpdateCtrlLine();
            }

        }

        /// <summary>
        /// In line mode, circle markers are enabled because UpdateOnePoint shows band colours on
        /// the markers; in column mode, the bars themselves carry the colour.
        /// </summary>
        public virtual void UpdateChartType()
        {
            var series1 = chart1.Series[0];
            series1.ChartType = ChartType;

            if (ChartType == SeriesChartType.Line)
            {
                series1.MarkerStyle = MarkerStyle.Circle;
            }
            else
            {
                series1.MarkerStyle = MarkerStyle.None;
            }
        }

        /// <summary>
        /// Raises notifications for the current values so that the handler schedules the first
        /// axis, X range, statistics and data passes. AutoTarget is then seeded with Target, so
        /// auto mode starts centred on Target before any data arrives.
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


       

        /// <summary>
        /// Fills 40 random readings; Next(3000) gives 0..2999, so the values run from Target − 1500
        /// to Target + 1499.
        /// </summary>
        protected virtual void Test() //for debug
        {
            ObservableCollection<int> random = new ObservableCollection<int>();
            Random r = new Random();
            for (int i = 0; i < 40; i++)
            {
                random.Add(r.Next(3000) - 1500 + Target);
            }

            DataSource = random;
        }

        ///////////////////////////////////////////////////////////////////////////////////
        protected virtual void InitializeComponent2()
        {
            // Builds the chart area named "Default" and the series named "Series 1"; every later
            // lookup by these names depends on this method. The X axis gets a label every 5 units,
            // the series stores integer X and double Y values, and PrePaint is hooked here so the
            // control lines can be drawn.
            var ChartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            var Legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            var Series1 = new System.Windows.Forms.DataVisualization.Charting.Series();

            //init x and y axis
            ChartArea1.AxisX.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            ChartArea1.AxisX.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            ChartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));

            ChartArea1.AxisX.IsMarksNextToAxis = false;
            ChartArea1.AxisX.Interval = 5;
            ChartArea1.AxisX.IsLabelAutoFit = true;
            ChartArea1.AxisX.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont;

            ChartArea1.AxisY.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            ChartArea1.AxisY.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            ChartArea1.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));

            ChartArea1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            ChartArea1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            ChartArea1.Name = "Default";

            // 
            // chart1
            // 
            chart1.ChartAreas.Add(ChartArea1);

            chart1.Name = "chart1";
            Series1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(180)))), ((int)(((byte)(26)))), ((int)(((byte)(59)))), ((int)(((byte)(105)))));
            Series1.BorderWidth = 2;
            Series1.ChartArea = ChartArea1.Name;
            Series1.ChartType = SeriesChartType.Column;
            Series1.Color = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(65)))), ((int)(((byte)(140)))), ((int)(((byte)(240)))));
            Series1.MarkerSize = 6;
            Series1.Name = "Series 1";
            Series1.ShadowColor = System.Drawing.Color.Black;
            Series1.ShadowOffset = 2;
            Series1.XValueType = ChartValueType.Int32;
            Series1.YValueType = ChartValueType.Double;

            this.chart1.Series.Add(Series1);
            chart1.BackColor = System.Drawing.Color.Transparent;
            this.chart1.PrePaint += new System.EventHandler<ChartPaintEventArgs>(this.Chart1_PrePaint);
        }

        /// <summary>
        /// Adds a label centred on p whose span equals the full axis height, from p − d/2 to p +
        /// d/2, so the text sits at p. In percent mode the text is the deviation from the axis
        /// midpoint c0: on an axis of 27..33 (c0 = 30), p = 31 gives 3.3% and p = 29 gives -3.3%,
        /// while p equal to c0 is shown as a plain number.
        /// </summary>
        protected virtual void SetCustomLabel(Axis axisY, double p, GridTickTypes gt, System.Drawing.Color c, bool ispercent, string message = null)
        {
            double d = axisY.Maximum - axisY.Minimum;
            double pp = p + d / 2;
            double mm = p - d / 2;
            double c0 = (axisY.Maximum + axisY.Minimum) / 2;

            var t0 = axisY.CustomLabels.Add(pp, mm, ispercent ? p == c0 ? p.ToString("N1") : ((p - c0) / c0 * 100).ToString("N1") + "%" : p.ToString("N1"));
            // An optional message is placed before the number or percentage.
            if (!string.IsNullOrEmpty(message))
                t0.Text = message + " " + t0.Text;
            t0.GridTicks = gt;
            t0.ForeColor = c;
        }

        /// <summary>
        /// Returns the active target, the alarm width and the axis half-range in plotted units.
        /// With defaults (Target 3000, Alarm 1000, Multi 100, YRangePercent 3) it returns target
        /// 30, alarm 10 and yrange 30. In percent mode with AutoTarget 3300, the target is 33, the
        /// alarm is 33 × 1000/3000 = 11 and the yrange is 33.
        /// </summary>
        protected void GetActualTargetAlarm(out double target, out double alarm, out double yrange, out bool ispercent)
        {
            double m = Multi;
            if (IsAutoTarget)
                target = AutoTarget / m;
            else
                target = Target / m;

            ispercent = IsPercent;
            // Percent mode needs a positive Target (the ratio divides by it), a non-negative Alarm
            // and a positive active target; otherwise the alarm is taken in absolute units.
            if (!(ispercent && Target > 0 && Alarm >= 0) || target <= 0)
                ispercent = false;

            if (ispercent)
            {
                alarm = target * (Alarm / (double)Target);
            }
            else
            {
                alarm = Alarm / m;
            }

            yrange = alarm * YRangePercent;

            // Floor that keeps the axis from collapsing: if either value is too small, both are
            // replaced together, giving a band of 0.1 and a half-range of 0.3.
            if (alarm < 0.1 || yrange < 0.3)
            {
                alarm = 0.1;
                yrange = 0.3;
            }
        }

        /// <summary>
        /// Centres the Y axis on the active target at ± yrange and rebuilds every Y label: green at
        /// the target, dark goldenrod at ± alarm and red at ± 2 × alarm. With defaults (target 30,
        /// alarm 10, yrange 30) the axis runs 0..60, with band labels at 20/40 and 10/50.
        /// </summary>
        public virtual void UpdateAxisY()
        {
            double a, y;
            bool ispercent;
            double target;
            GetActualTargetAlarm(out target, out a, out y, out ispercent);
            Axis axisY = chart1.ChartAreas["Default"].AxisY;
            axisY.Crossing = target;
            axisY.Minimum = target - y;
            axisY.Maximum = target + y;
            axisY.CustomLabels.Clear();
            SetCustomLabel(axisY, target, GridTickTypes.All, System.Drawing.Color.Green, false, null);
            SetCustomLabel(axisY, target + a, GridTickTypes.All, System.Drawing.Color.DarkGoldenrod, ispercent, null);
            SetCustomLabel(axisY, target - a, GridTickTypes.All, System.Drawing.Color.DarkGoldenrod, ispercent, null);
            SetCustomLabel(axisY, target + a * 2, GridTickTypes.All, System.Drawing.Color.Red, ispercent, null);
            SetCustomLabel(axisY, target - a * 2, GridTickTypes.All, System.Drawing.Color.Red, ispercent, null);


            // Labels at the axis ends are added only when the ends do not coincide with a band
            // line; in the default case yrange = 3 × alarm, so labels at 0 and 60 are added.
            if (y != a && y != 2 * a)
            {
                SetCustomLabel(axisY, axisY.Minimum, GridTickTypes.TickMark, System.Drawing.Color.Black, ispercent, null);
                SetCustomLabel(axisY, axisY.Maximum, GridTickTypes.TickMark, System.Drawing.Color.Black, ispercent, null);
            }

            // When the half-range is no larger than one alarm width, the band lines lie outside
            // the axis, so labels halfway to each end provide interior reference points.
            if (y <= a)
            {
                SetCustomLabel(axisY, target - y / 2, GridTickTypes.All, System.Drawing.Color.Black, ispercent, null);
                SetCustomLabel(axisY, target + y / 2, GridTickTypes.All, System.Drawing.Color.Black, ispercent, null);
            }
        }


        /// <summary>
        /// Replaces all X custom labels with one label carrying CalState, placed on the second
        /// label row with a side-marked bracket over the statistics range. For example, DataFirst
        /// 5, DataLast 20 and FirstBoltNo 1 give a bracket from 6 to 21.
        /// </summary>
        public virtual void UpdateDataCalRange()
        {
            int fb = FirstBoltNo;
            int datafirst = DataFirst;
            int datalast = DataLast;

            if (datafirst > datalast)
            {
                int m = datalast;
                datalast = datafirst;
                datafirst = m;
            }
            var axisX = chart1.ChartAreas["Default"].AxisX;
            axisX.CustomLabels.Clear();

            axisX.CustomLabels.Add(new CustomLabel(datafirst + fb, datalast + fb, CalState, 1, LabelMarkStyle.LineSideMark));
        }

        /// <summary>
        /// Sets the visible X bounds from the index window plus the FirstBoltNo offset. Reversed
        /// bounds are swapped, and equal bounds are widened by 10 so the axis never has zero width:
        /// FirstIndex = LastIndex = 7 with FirstBoltNo 0 gives 7..17.
        /// </summary>
        public virtual void UpdateXRange()
        {
            int fb = FirstBoltNo;

            int firstx = FirstIndex;
            int lastx = LastIndex;

            if (firstx > lastx)
            {
                int t = firstx;
                firstx = lastx;
                lastx = t;
            }
            else if (firstx == lastx)
            {
                lastx = firstx + 10;
            }

            chart1.ChartAreas["Default"].AxisX.Minimum = fb + firstx;
            chart1.ChartAreas["Default"].AxisX.Maximum = fb + lastx;

        }

        /// <summary>
        /// Only invalidates the chart; the control lines are drawn during the next repaint in
        /// Chart1_PrePaint.
        /// </summary>
        public virtual void UpdateCtrlLine()
        {
            chart1.Invalidate();
        }

        /// <summary>
        /// Runs during the chart paint, only for the "Default" area and only when HasCtrlLine is
        /// set. If either line would fall outside the Y axis, neither line is drawn. Axis values
        /// are converted to relative chart positions and then to pixel points before drawing.
        /// </summary>
        protected virtual void Chart1_PrePaint(object sender, ChartPaintEventArgs e)
        {
            if (e.ChartElement is ChartArea)
            {
                ChartArea area = (ChartArea)e.ChartElement;
                if (area.Name == "Default")
                {
                    if (!HasCtrlLine)
                        return;
                    double y1 = (Target + CtrlLine) / (double)Multi;
                    double y2 = (Target - CtrlLine) / (double)Multi;

                    if (y1 > area.AxisY.Maximum || y2 < area.AxisY.Minimum)
                        return;

                    var graph = e.ChartGraphics.Graphics;

                    y1 = e.ChartGraphics.GetPositionFromAxis(area.Name, AxisName.Y, y1);
                    y2 = e.ChartGraphics.GetPositionFromAxis(area.Name, AxisName.Y, y2);

                    double x1 = e.ChartGraphics.GetPositionFromAxis(area.Name, AxisName.X, area.AxisX.Minimum);
                    double x2 = e.ChartGraphics.GetPositionFromAxis(area.Name, AxisName.X, area.AxisX.Maximum);


                    // Create pen.
                    System.Drawing.Pen pinkPen = new System.Drawing.Pen(System.Drawing.Color.LightPink, 1);

                    // Create points that define line.
                    System.Drawing.PointF[] points = new System.Drawing.PointF[2];
                    // Upper line at Target + CtrlLine, spanning the full visible X range.
                    points[0].X = (float)x1;
                    points[1].X = (float)x2;
                    points[0].Y = points[1].Y = (float)y1;

                    points[0] = e.ChartGraphics.GetAbsolutePoint(points[0]);
                    points[1] = e.ChartGraphics.GetAbsolutePoint(points[1]);

                    graph.DrawLine(pinkPen, points[0], points[1]);

                    // The same point array is reused for the lower line at Target − CtrlLine.
                    points[0].X = (float)x1;
                    points[1].X = (float)x2;
                    points[0].Y = points[1].Y = (float)y2;

                    points[0] = e.ChartGraphics.GetAbsolutePoint(points[0]);
                    points[1] = e.ChartGraphics.GetAbsolutePoint(points[1]);

                    graph.DrawLine(pinkPen, points[0], points[1]);
                }
            }
        }



        ////////////////////////////////////////////////////////////////////////////////////////////
        public virtual void UpdateCalState()
        {
            // Computes statistics over the clamped DataFirst..DataLast range, leaving out
            // EmptyValue gaps. The mean, maximum and minimum are taken in plotted units, and the
            // spread is the sample standard deviation (dividing by n − 1). The truncated raw mean
            // goes to AutoTarget; if that changes it, another axis and data pass is scheduled, and
            // with unchanged data the following pass gives the same mean and settles. The method
            // finishes by rebuilding the range label.
            int emptyvalue = EmptyValue;
            double m = Multi;

            if (DataSource == null)
                return;
            int datafirst = DataFirst;
            int datalast = DataLast;


            if (datafirst > datalast)
            {
                int t = datalast;
                datalast = datafirst;
                datafirst = t;
            }

            // Clamping to the collection: with 40 readings, DataFirst 60 and DataLast 70 become
            // 60..39, and because 60 is not below 40 the range is treated as having no data; an
            // empty collection ends the same way.
            if (datafirst < 0)
                datafirst = 0;
            if (datalast >= DataSource.Count())
                datalast = DataSource.Count() - 1;
            int length = datalast - datafirst + 1;

            if (datafirst < DataSource.Count())
            {
                if (datafirst + length > DataSource.Count())
                {
                    length = DataSource.Count() - datafirst;
                }

                List<int> range = DataSource.ToList().GetRange(datafirst, length);
                var query = from data in range
                            where data != emptyvalue
                            select data;

                if (query.Count() > 0)
                {
                    AutoTarget = (int)query.Average();
                    double target = query.Average() / m;
                    double max = query.Max() / m;
                    double min = query.Min() / m;
                    double variance = 0.0; //方差  
                    foreach (var num in query)
                    {
                        variance += Math.Pow(target - num / m, 2.0);
                    }

                    variance = variance / (query.Count() - 1);
                    double sigma = Math.Sqrt(variance);


                    // With raw readings 2900, 3000 and 3100 and Multi 100, the text is Max:31.0
                    // Min:29.0 Avg:30.0 2σ:2.0; in percent mode it is Max:+3.3% Min:-3.3% Avg:30.0
                    // 2σ:6.7%.
                    if (IsPercent)
                    {
                        CalState = "Max:+" + ((max / target) * 100 - 100).ToString("N1") + "%" + " Min:-" + (100 - (min / target) * 100).ToString("N1") + "%" + " Avg:" + target.ToString("N1") + " 2σ:" + (((sigma / target) * 2) * 100).ToString("N1") + "%";
                    }
                    else
                    {
                        CalState = "Max:" + max.ToString("N1") + " Min:" + min.ToString("N1") + " Avg:" + target.ToString("N1") + " 2σ:" + (sigma * 2).ToString("N1");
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
            UpdateDataCalRange();
        }
        //////////////////////////////////
        protected virtual void UpdateOnePoint(int index)
        {
            // Writes one reading into the series and colours it against the bands. Callers must
            // pass an index no greater than the current point count, so that an appended point
            // lands at that index.
            var m = Multi;
            int emptyValue = EmptyValue;

            double newy;
            if (DataSource[index] == emptyValue)
                newy = double.NaN;
            else
                newy = DataSource[index] / (double)m;

            System.Windows.Forms.DataVisualization.Charting.DataPoint item;
            if (index >= chart1.Series[0].Points.Count)
            {
                chart1.Series[0].Points.AddXY(FirstBoltNo + index, newy);
                item = chart1.Series["Series 1"].Points[index];
            }
            else
            {
                item = chart1.Series["Series 1"].Points[index];
                item.YValues[0] = newy;
                item.XValue = FirstBoltNo + index;
            }

            // A gap is flagged IsEmpty and made fully transparent, so it shows no marker, border
            // or fill.
            if (double.IsNaN(item.YValues[0]))
            {
                item.IsEmpty = true;
                System.Drawing.Color c = System.Drawing.Color.Transparent;
                item.MarkerColor = c;
                item.BorderColor = c;
                item.Color = c;
            }
            else
            {
                item.IsEmpty = false;
                System.Drawing.Color c;
                double a, y, target;
                bool ispercent;

                // The comparison is done in raw units by scaling the target and the alarm back up
                // by Multi. With defaults, raw 4200 is beyond 3000 + 1000 and gives orange, while
                // 5100 is beyond 3000 + 2000 and gives red.
                GetActualTargetAlarm(out target, out a, out y, out ispercent);

                double x1 = a * m;
                double x2 = x1 * 2;
                target *= m;

                if (DataSource[index] > target + x2 || DataSource[index] < target - x2)
                {
                    c = System.Drawing.Color.Red;
                }
                else if (DataSource[index] > target + x1 || DataSource[index] < target - x1)
                {
                    c = System.Drawing.Color.Orange;
                }
                else
                {
                    c = System.Drawing.Color.Green;
                }

                // Line charts colour only the marker and keep the series line colours; column
                // charts colour the whole bar.
                if (ChartType == SeriesChartType.Line)
                {
                    item.MarkerColor = c;
                    item.BorderColor = chart1.Series["Series 1"].BorderColor;
                    item.Color = chart1.Series["Series 1"].Color;
                }
                else
                {
                    item.MarkerColor = c;
                    item.BorderColor = c;
                    item.Color = c;
                }
            }
        }
        ////////////////////////////////
        private void DataBindAll2()
        {
            // Full rebind. UpdateCalState runs first so that AutoTarget is current before any
            // point is coloured in auto mode. Every point is cleared and added again, then
            // UpdateOnePoint overwrites the point just added with gap handling and its band
            // colour.
            double m = Multi;
            int emptyValue = EmptyValue;
            UpdateCalState();
            chart1.Series["Series 1"].Points.Clear();

            if (DataSource != null)
            {
                for (int i = 0; i < DataSource.Count(); i++)
                {
                    chart1.Series["Series 1"].Points.AddXY(FirstBoltNo + i, DataSource.ElementAt(i) / m);
                    UpdateOnePoint(i);
                }
            }
            // Run last, so that an empty or null source still leaves the placeholder point.
            CheckDataSourceEmpty();
        }

        /// <summary>
        /// For a null or empty source, the series is left with a single point at FirstBoltNo
        /// flagged IsEmpty, and DataSourceIsEmpty records this.
        /// </summary>
        public void CheckDataSourceEmpty()
        {
            if (DataSource == null || DataSource.Count() == 0)
            {
                chart1.Series["Series 1"].Points.Clear();
                chart1.Series["Series 1"].Points.AddXY(FirstBoltNo, EmptyValue);
                chart1.Series["Series 1"].Points[0].IsEmpty = true;
                DataSourceIsEmpty = true;
            }
            else
            {
                DataSourceIsEmpty = false;
            }
        }


        #region 事件
        /// <summary>
        /// Every add, remove, replace or reset schedules a full rebind; several changes within one
        /// timer interval produce a single rebind.
        /// </summary>
        void dataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            v.UpdateData = true;
        }



        #endregion
        /// <summary>
        /// Forwards the click to ShowSettingDialogEvent; nothing happens when no handler is
        /// attached.
        /// </summary>
        public void Button_Click(object sender, RoutedEventArgs e)
        {
            if (ShowSettingDialogEvent != null)
                ShowSettingDialogEvent(this, new EventArgs());
        }

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Handlers run synchronously, so GraphScan_PropertyChanged has already set its flags when
        /// this returns.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        }
        #endregion

        /// <summary>
        /// Gathers redraw requests into one pass on the dispatcher thread. Each Update* flag starts
        /// the timer. The tick runs every raised flag once, in a fixed order, and then stops the
        /// timer unless a flag was raised again during the tick. Many requests within the 0.1 s
        /// interval therefore cause a single redraw.
        /// </summary>
        protected class Refresh
        {
            /// <summary>
            /// A DispatcherTimer raises Tick on the dispatcher of the thread that created it, here
            /// the thread building the control, so all chart updates run there.
            /// </summary>
            System.Windows.Threading.DispatcherTimer timer;

            public Refresh(GraphScan graph)
            {
                timer = new DispatcherTimer();
                // The data pass runs first because UpdateCalState inside it can change AutoTarget,
                // which raises UpdateY and UpdateData again for the next tick.
                timer.Tick += new EventHandler((sender, e) =>
                                 {
                                     if (UpdateData)
                                     {
                                         UpdateData = false;
                                         graph.DataBindAll2();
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
                                         // UpdateCalState rebuilds the range label as well, using
                                         // the freshly computed CalState text.
                                         graph.UpdateCalState();
                                     }

                                     // The timer stops only when no flag was raised again during
                                     // this tick; otherwise the next tick runs the remaining
                                     // passes.
                                     if (!UpdateData && !UpdateY && !UpdateX && !UpdateCalX)
                                         timer.Stop();
                                 });

                // The timer starts before any flag is set. A tick with nothing raised just stops
                // it, and the next flag set to true starts it again.
                timer.Interval = REFRESH_RATE;
                timer.Start();
            }

            bool updatedata_flag = false;
            bool updatey_flag = false;
            bool updatex_flag = false;
            bool updatecalx_flag = false;

            TimeSpan REFRESH_RATE = TimeSpan.FromSeconds(0.1);

            /// <summary>
            /// Setting a flag to false never stops the timer; only the tick stops it, once all four
            /// flags are clear.
            /// </summary>
            public bool UpdateData
            {
                get { return updatedata_flag; }
                set
                {
                    updatedata_flag = value;
                    if (value)
                    {
                        if (!timer.IsEnabled)
                            timer.Start();
                    }
                }
            }

            public bool UpdateY
            {
                get { return updatey_flag; }
                set
                {
                    updatey_flag = value;
                    if (value)
                    {
                        if (!timer.IsEnabled)
                            timer.Start();
                    }
                }
            }

            public bool UpdateX
            {
                get { return updatex_flag; }
                set
                {
                    updatex_flag = value;
                    if (value)
                    {
                        if (!timer.IsEnabled)
                            timer.Start();
                    }
                }
            }

            public bool UpdateCalX
            {
                get { return updatecalx_flag; }
                set
                {
                    updatecalx_flag = value;
                    if (value)
                    {
                        if (!timer.IsEnabled)
                            timer.Start();
                    }
                }
            }
        }
    }
}
