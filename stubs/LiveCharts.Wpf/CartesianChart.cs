// Stand-in for LiveCharts.Wpf 0.9 (not part of the product; the package is not served here): the
// chart, line series, axes and axis sections with the members the chart pages set. It draws each
// visible series as a plain polyline of its mapped points (a NaN value breaks the line), each axis
// section as a horizontal line, and the axis ends as labels; MinValue/MaxValue of NaN fit the data.
// Series and axes are Freezables, so their bindings see the chart's DataContext and their changes
// (and those of Values) redraw the chart.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LiveCharts.Configurations;

namespace LiveCharts.Wpf
{
    public class CartesianChart : FrameworkElement
    {
        public static readonly DependencyProperty SeriesProperty = Register<FreezableCollection<LineSeries>>("Series");
        public static readonly DependencyProperty AxisXProperty = Register<FreezableCollection<Axis>>("AxisX");
        public static readonly DependencyProperty AxisYProperty = Register<FreezableCollection<Axis>>("AxisY");

        static DependencyProperty Register<T>(string name)
        {
            return DependencyProperty.Register(name, typeof(T), typeof(CartesianChart),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public CartesianChart()
        {
            Series = new FreezableCollection<LineSeries>();
            AxisX = new FreezableCollection<Axis>();
            AxisY = new FreezableCollection<Axis>();
        }

        public FreezableCollection<LineSeries> Series { get { return (FreezableCollection<LineSeries>)GetValue(SeriesProperty); } set { SetValue(SeriesProperty, value); } }
        public FreezableCollection<Axis> AxisX { get { return (FreezableCollection<Axis>)GetValue(AxisXProperty); } set { SetValue(AxisXProperty, value); } }
        public FreezableCollection<Axis> AxisY { get { return (FreezableCollection<Axis>)GetValue(AxisYProperty); } set { SetValue(AxisYProperty, value); } }
        /// <summary>
        /// These three are only stored and nothing reads them, so this stub has no animation, hover
        /// highlight or tooltip, unlike LiveCharts.
        /// </summary>
        public bool DisableAnimations { get; set; }
        public bool Hoverable { get; set; }
        public object DataTooltip { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            var lines = Series.Where(s => s.Visibility == Visibility.Visible && s.Values != null)
                .Select(s => Tuple.Create(s, Points(s))).ToList();
            var all = lines.SelectMany(l => l.Item2).Where(p => !double.IsNaN(p.Y)).ToList();
            if (all.Count == 0)
                return;
            // Only the first X axis and the first Y axis are read; LiveCharts can scale series
            // against several axes.
            Axis ax = AxisX.FirstOrDefault() ?? new Axis(), ay = AxisY.FirstOrDefault() ?? new Axis();
            double x0 = Pick(ax.MinValue, all.Min(p => p.X)), x1 = Pick(ax.MaxValue, all.Max(p => p.X));
            double y0 = Pick(ay.MinValue, all.Min(p => p.Y)), y1 = Pick(ay.MaxValue, all.Max(p => p.Y));
            Func<double, double, Point> map = (x, y) => new Point(
                (x - x0) / (x1 == x0 ? 1 : x1 - x0) * ActualWidth,
                ActualHeight - (y - y0) / (y1 == y0 ? 1 : y1 - y0) * ActualHeight);

            foreach (var line in lines)
            {
                var g = new StreamGeometry();
                using (var ctx = g.Open())
                {
                    bool open = false;
                    foreach (var p in line.Item2)
                    {
                        if (double.IsNaN(p.Y)) { open = false; continue; }
                        if (open) ctx.LineTo(map(p.X, p.Y), true, false);
                        else ctx.BeginFigure(map(p.X, p.Y), false, false);
                        open = true;
                    }
                }
                // A series without a Stroke is drawn with a 1-pixel black pen; LiveCharts gives
                // each series a colour from its palette.
                dc.DrawGeometry(null, new Pen(line.Item1.Stroke ?? Brushes.Black, 1), g);
            }
            // Only Y-axis sections are drawn, each as a single line with no width; LiveCharts also
            // draws X-axis sections and sections with a width.
            foreach (var s in ay.Sections)
                dc.DrawLine(new Pen(s.Stroke ?? Brushes.Red, s.StrokeThickness), map(x0, s.Value), map(x1, s.Value));

            // Only the two ends of each axis get a label, with no separators between them, unlike
            // the stepped labels of LiveCharts.
            DrawLabel(dc, ay, y1, 0, 0);
            DrawLabel(dc, ay, y0, 0, ActualHeight - 30);
            DrawLabel(dc, ax, x0, 0, ActualHeight - 15);
            DrawLabel(dc, ax, x1, ActualWidth - 60, ActualHeight - 15);
        }

        static double Pick(double axisValue, double dataValue)
        {
            return double.IsNaN(axisValue) ? dataValue : axisValue;
        }

        static List<Point> Points(LineSeries s)
        {
            var mapper = s.Configuration as IPointMapper;
            var points = new List<Point>();
            int i = 0;
            foreach (var v in s.Values)
            {
                var xy = mapper != null ? mapper.Map(v, i) : Tuple.Create((double)i, Convert.ToDouble(v));
                points.Add(new Point(xy.Item1, xy.Item2));
                i++;
            }
            return points;
        }

        void DrawLabel(DrawingContext dc, Axis axis, double value, double x, double y)
        {
            string text = axis.LabelFormatter != null ? axis.LabelFormatter(value) : value.ToString("G4");
            dc.DrawText(new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 11, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip), new Point(x, y));
        }
    }

    public class LineSeries : Freezable
    {
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register("Values", typeof(IEnumerable), typeof(LineSeries),
            new PropertyMetadata(null, (d, e) => (d as LineSeries).OnValuesChanged(e.OldValue as INotifyCollectionChanged, e.NewValue as INotifyCollectionChanged)));
        public static readonly DependencyProperty ConfigurationProperty = DependencyProperty.Register("Configuration", typeof(object), typeof(LineSeries));
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(LineSeries));
        /// <summary>
        /// Fill, PointGeometry and LineSmoothness are stored but never drawn, so every series is a
        /// plain straight polyline, without the area fill, point markers and smoothing that
        /// LiveCharts draws.
        /// </summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(LineSeries));
        public static readonly DependencyProperty PointGeometryProperty = DependencyProperty.Register("PointGeometry", typeof(Geometry), typeof(LineSeries));
        public static readonly DependencyProperty LineSmoothnessProperty = DependencyProperty.Register("LineSmoothness", typeof(double), typeof(LineSeries));
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(LineSeries));

        public IEnumerable Values { get { return (IEnumerable)GetValue(ValuesProperty); } set { SetValue(ValuesProperty, value); } }
        public object Configuration { get { return GetValue(ConfigurationProperty); } set { SetValue(ConfigurationProperty, value); } }
        public Brush Stroke { get { return (Brush)GetValue(StrokeProperty); } set { SetValue(StrokeProperty, value); } }
        public Brush Fill { get { return (Brush)GetValue(FillProperty); } set { SetValue(FillProperty, value); } }
        public Geometry PointGeometry { get { return (Geometry)GetValue(PointGeometryProperty); } set { SetValue(PointGeometryProperty, value); } }
        public double LineSmoothness { get { return (double)GetValue(LineSmoothnessProperty); } set { SetValue(LineSmoothnessProperty, value); } }
        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }

        void OnValuesChanged(INotifyCollectionChanged oldValues, INotifyCollectionChanged newValues)
        {
            if (oldValues != null) oldValues.CollectionChanged -= Values_CollectionChanged;
            if (newValues != null) newValues.CollectionChanged += Values_CollectionChanged;
        }

        // A change of the values counts as a change of the series, which redraws the chart.
        void Values_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            WritePreamble();
            WritePostscript();
        }

        protected override Freezable CreateInstanceCore() { return new LineSeries(); }
    }

    public class Axis : Freezable
    {
        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register("LabelFormatter", typeof(Func<double, string>), typeof(Axis));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty SectionsProperty = DependencyProperty.Register("Sections", typeof(FreezableCollection<AxisSection>), typeof(Axis));

        public Axis() { Sections = new FreezableCollection<AxisSection>(); }

        public Func<double, string> LabelFormatter { get { return (Func<double, string>)GetValue(LabelFormatterProperty); } set { SetValue(LabelFormatterProperty, value); } }
        public double MaxValue { get { return (double)GetValue(MaxValueProperty); } set { SetValue(MaxValueProperty, value); } }
        public double MinValue { get { return (double)GetValue(MinValueProperty); } set { SetValue(MinValueProperty, value); } }
        public FreezableCollection<AxisSection> Sections { get { return (FreezableCollection<AxisSection>)GetValue(SectionsProperty); } set { SetValue(SectionsProperty, value); } }

        protected override Freezable CreateInstanceCore() { return new Axis(); }
    }

    public class AxisSection : Freezable
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(AxisSection));
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(AxisSection));
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(AxisSection), new PropertyMetadata(1.0));

        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public Brush Stroke { get { return (Brush)GetValue(StrokeProperty); } set { SetValue(StrokeProperty, value); } }
        public double StrokeThickness { get { return (double)GetValue(StrokeThicknessProperty); } set { SetValue(StrokeThicknessProperty, value); } }

        protected override Freezable CreateInstanceCore() { return new AxisSection(); }
    }
}
