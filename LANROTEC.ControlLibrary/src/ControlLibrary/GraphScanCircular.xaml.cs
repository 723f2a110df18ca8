/*
 * Draws a circular chart of per-bolt readings on LayoutRoot and keeps summary statistics for them.
 * A full Draw() clears every child and rebuilds the layers in order: background rings, manual
 * markers, the numbered bolt ring, one data arc per bolt, then the alarm markers. Draw() runs on
 * load and whenever the target, alarm or layout properties change. Changes to the DataSource
 * collection only set a flag; a 0.2 second DispatcherTimer then recomputes the statistics and
 * reshapes the existing data arcs without rebuilding them. Polar converts the angles used here
 * into canvas points.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Expression.Shapes;
using Microsoft.Expression.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Collections.Specialized;

namespace LANROTEC.ControlLibrary
{
    public partial class GraphScanCircular : UserControl, IGraphScanCircular, INotifyPropertyChanged
    {
        /// <summary>
        /// Each dependency property callback turns a value change into this control's own
        /// PropertyChanged event, which GraphScanCircular_PropertyChanged listens to in order to
        /// decide whether to redraw.
        /// </summary>
        public static readonly DependencyProperty BoltCntProperty =
            DependencyProperty.Register("BoltCnt", typeof(int), typeof(GraphScanCircular),
            new PropertyMetadata(88,
                (d, e) =>
                {
                    (d as GraphScanCircular).NotifyPropertyChanged("BoltCnt");
                }
              ));

        public static readonly DependencyProperty ManualCntProperty =
            DependencyProperty.Register("ManualCnt", typeof(int), typeof(GraphScanCircular),
            new PropertyMetadata(8,
                (d, e) =>
                {
                    (d as GraphScanCircular).NotifyPropertyChanged("ManualCnt");
                }
              ));

        public static readonly DependencyProperty MPIsRightProperty =
            DependencyProperty.Register("MPIsRight", typeof(bool), typeof(GraphScanCircular),
            new PropertyMetadata(true,
                (d, e) =>
                {
                    (d as GraphScanCircular).NotifyPropertyChanged("MPIsRight");
                }
              ));

        public static readonly DependencyProperty OrgBoltNoProperty =
            DependencyProperty.Register("OrgBoltNo", typeof(int), typeof(GraphScanCircular),
            new PropertyMetadata(1,
                (d, e) =>
                {
                    (d as GraphScanCircular).NotifyPropertyChanged("OrgBoltNo");
                }
              ));

        public static readonly DependencyProperty BoltNoWithManual1stProperty =
            DependencyProperty.Register("BoltNoWithManual1st", typeof(int), typeof(GraphScanCircular),
            new PropertyMetadata(1,
                (d, e) =>
                {
                    (d as GraphScanCircular).NotifyPropertyChanged("BoltNoWithManual1st");
                }
              ));

        public static readonly DependencyProperty AlarmProperty =
            DependencyProperty.Register("Alarm", typeof(int), typeof(GraphScanCircular),
            new PropertyMetadata(1000,
                (d, e) =>
                {
                    (d as GraphScanCircular).NotifyPropertyChanged("Alarm");
                }
              ));

        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(int), typeof(GraphScanCircular),
            new PropertyMetadata(10000,
                (d, e) =>
                {
                    (d as GraphScanCircular).NotifyPropertyChanged("Target");
                }
              ));

        /// <summary>
        /// Any reading equal to EmptyValue is treated as absent. It is left out of the statistics
        /// and drawn as a zero-thickness arc.
        /// </summary>
        public static readonly DependencyProperty EmptyValueProperty =
            DependencyProperty.Register("EmptyValue", typeof(int), typeof(GraphScanCircular),
            new PropertyMetadata(99999998,
                (d, e) =>
                {
                    (d as GraphScanCircular).NotifyPropertyChanged("EmptyValue");
                }
              ));

        /// <summary>
        /// Multi divides raw readings only for the displayed CalState values. The drawing works on
        /// raw values and the raw Avg.
        /// </summary>
        public static readonly DependencyProperty MultiProperty =
        DependencyProperty.Register("Multi", typeof(Double), typeof(GraphScanCircular),
        new PropertyMetadata((double)100,
            (d, e) =>
            {
                (d as GraphScanCircular).NotifyPropertyChanged("Multi");
            }
          ));

        public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register("Title", typeof(String), typeof(GraphScanCircular), new PropertyMetadata("Title", (d, e) => { (d as GraphScanCircular).NotifyPropertyChanged("Title"); }));

        public static readonly DependencyProperty Title2Property =
        DependencyProperty.Register("Title2", typeof(String), typeof(GraphScanCircular), new PropertyMetadata("Title2", (d, e) => { (d as GraphScanCircular).NotifyPropertyChanged("Title2"); }));

        /// <summary>
        /// Raised by Button_Click. The control takes no other part in showing the settings dialog.
        /// </summary>
        public event EventHandler ShowSettingDialogEvent;
        #region Properties
        /// <summary>
        /// The four CalState strings hold "null" until UpdateCalState finds data. Their change
        /// notices are ignored by GraphScanCircular_PropertyChanged, so setting them inside Draw
        /// causes no further redraw.
        /// </summary>
        private string calstate_max = "null";
        public string CalState_Max
        {
            get
            {
                return calstate_max;
            }
            set
            {
                if (calstate_max != value)
                {
                    calstate_max = value;
                    NotifyPropertyChanged("CalState_Max");
                }
            }
        }
        private string calstate_min = "null";
        public string CalState_Min
        {
            get
            {
                return calstate_min;
            }
            set
            {
                if (calstate_min != value)
                {
                    calstate_min = value;
                    NotifyPropertyChanged("CalState_Min");
                }
            }
        }
        private string calstate_avg = "null";
        public string CalState_Avg
        {
            get
            {
                return calstate_avg;
            }
            set
            {
                if (calstate_avg != value)
                {
                    calstate_avg = value;
                    NotifyPropertyChanged("CalState_Avg");
                }
            }
        }
        private string calstate_2sigma = "null";
        public string CalState_2Sigma
        {
            get
            {
                return calstate_2sigma;
            }
            set
            {
                if (calstate_2sigma != value)
                {
                    calstate_2sigma = value;
                    NotifyPropertyChanged("CalState_2Sigma");
                }
            }
        }

        /// <summary>
        /// BoltCnt sets how many sectors the ring is split into, and how many leading DataSource
        /// entries are drawn and counted.
        /// </summary>
        public int BoltCnt
        {
            get { return (int)GetValue(BoltCntProperty); }
            set { SetValue(BoltCntProperty, value); }
        }
        public int ManualCnt
        {
            get { return (int)GetValue(ManualCntProperty); }
            set { SetValue(ManualCntProperty, value); }
        }
        public bool MPIsRight
        {
            get { return (bool)GetValue(MPIsRightProperty); }
            set { SetValue(MPIsRightProperty, value); }
        }
        /// <summary>
        /// OrgBoltNo is 1-based. That bolt is centered on angle TransformDegrees(0) and drawn
        /// highlighted.
        /// </summary>
        public int OrgBoltNo
        {
            get { return (int)GetValue(OrgBoltNoProperty); }
            set { SetValue(OrgBoltNoProperty, value); }
        }
        /// <summary>
        /// BoltNoWithManual1st is the 1-based bolt at whose leading edge the first manual divider
        /// line is drawn.
        /// </summary>
        public int BoltNoWithManual1st
        {
            get { return (int)GetValue(BoltNoWithManual1stProperty); }
            set { SetValue(BoltNoWithManual1stProperty, value); }
        }
        public int Alarm
        {
            get { return (int)GetValue(AlarmProperty); }
            set { SetValue(AlarmProperty, value); }
        }
        public int Target
        {
            get { return (int)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }
        public int EmptyValue
        {
            get { return (int)GetValue(EmptyValueProperty); }
            set { SetValue(EmptyValueProperty, value); }
        }
        public double Multi
        {
            get { return (double)GetValue(MultiProperty); }
            set { SetValue(MultiProperty, value); }
        }
        public string Title
        {
            get { return GetValue(TitleProperty) as string; }
            set { SetValue(TitleProperty, value); }
        }
        public string Title2
        {
            get { return GetValue(Title2Property) as string; }
            set { SetValue(Title2Property, value); }
        }

        //Scan Data Source
        private ObservableCollection<int> dataSource;
        /// <summary>
        /// Kept as a field so the same delegate is removed from the old collection and added to the
        /// new one. It is assigned in the constructor, before any DataSource can be set.
        /// </summary>
        private NotifyCollectionChangedEventHandler _dataSource_CollectionChanged;
        /// <summary>
        /// Replacing the collection raises a "DataSource" notice, which
        /// GraphScanCircular_PropertyChanged does not act on. The new values show after that
        /// collection's next change or the next full Draw.
        /// </summary>
        public ObservableCollection<int> DataSource
        {
            get { return dataSource; }
            set
            {
                if (dataSource != value)
                {
                    if (dataSource != null) dataSource.CollectionChanged -= _dataSource_CollectionChanged;
                    dataSource = value;
                    if (dataSource != null) dataSource.CollectionChanged += _dataSource_CollectionChanged;
                    NotifyPropertyChanged("DataSource");
                }
            }
        }
        #endregion

        #region Fileds
        /// <summary>
        /// Geometry computed once by Init from LayoutRoot's width, in pixels, and reused by every
        /// drawing method.
        /// </summary>
        private Point Center;
        private double Radius;
        private double BoltNoRingThickness;
        private double InnerRingThickness;
        private double GraphThickness;
        /// <summary>
        /// Raw, unscaled mean of the non-empty readings, set by UpdateCalState. When UpdateCalState
        /// returns early, Avg keeps its previous value.
        /// </summary>
        private double Avg;

        /// <summary>
        /// The data arcs in bolt order, so Update_OneData can reshape arc i in place for reading i.
        /// </summary>
        private List<Arc> BoltArc = new List<Arc>();
        #endregion

        #region Constructor
        public GraphScanCircular()
        {
            // InitializeComponent must run first, because Init reads LayoutRoot.Width and the
            // run_* elements must exist before their DataContext is set.
            this.InitializeComponent();

            _dataSource_CollectionChanged = dataSource_CollectionChanged;
            this.PropertyChanged += new PropertyChangedEventHandler(GraphScanCircular_PropertyChanged);

            // Pointing these text runs at the control lets their bindings read Title, Title2 and
            // the CalState strings.
            this.run_title.DataContext = this;
            this.run_title2.DataContext = this;
            this.run_calstate.DataContext = this;
            Init();

            // Starts the timer that applies batched data changes. Until the first Draw has filled
            // BoltArc, those updates have no arcs to change.
            DataBindAll_Init();
        }
        void GraphScanCircular_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only target, alarm and layout properties trigger a full rebuild. Multi, EmptyValue,
            // the titles and the CalState strings do not, so a change to Multi or EmptyValue shows
            // only after the next data update or Draw.
            if ((e.PropertyName == "Target") || (e.PropertyName == "Alarm"))
            {
                Draw();
            }
            else if (new[] { "BoltCnt", "OrgBoltNo", "ManualCnt", "MPIsRight", "BoltNoWithManual1st" }.Contains(e.PropertyName))
            {
                Draw();
            }
        }
        void dataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add, Remove, Replace and Reset each only mark the data dirty, so a burst of changes
            // leads to one update on the next timer tick. A Move falls to the default branch and
            // is ignored.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    DataBindAll();
                    break;

                case NotifyCollectionChangedAction.Remove:
                    DataBindAll();
                    break;

                case NotifyCollectionChangedAction.Replace:
                    DataBindAll();
                    break;

                case NotifyCollectionChangedAction.Add:
                    DataBindAll();
                    break;

                default:
                    break;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Only the width is read, so the drawing area is treated as a square whose center sits at
        /// half its width on both axes. For example, width 400 gives Radius 200, a bolt number ring
        /// of 20, an inner ring of (200-20)/5 = 36 and a graph band of 200-36-20 = 144.
        /// </summary>
        private void Init()
        {
            Center = new Point(LayoutRoot.Width / 2, LayoutRoot.Width / 2);
            Radius = LayoutRoot.Width / 2;
            BoltNoRingThickness = 20;
            InnerRingThickness = (Radius - BoltNoRingThickness) / 5;
            GraphThickness = Radius - InnerRingThickness - BoltNoRingThickness;
        }
        private void Draw()
        {
            Clear();
            // The statistics must be computed before Draw_Datas, because the arc thickness is
            // measured against Avg. Later children paint over earlier ones, so the call order sets
            // the layering.
            UpdateCalState();

            Draw_Background();
            Draw_Manual();
            Draw_BoltNo();
            Draw_Datas();
            Draw_Alarm();
        }
        /// <summary>
        /// MP在左边度数相反
        /// </summary>
        private double TransformDegrees(double degrees)
        {
            // Turns a bolt angle into the Polar convention, where 0° points up and angles grow
            // clockwise on screen. With MP on the right, angle 0 maps to 90° (right) and bolt
            // angles grow counter-clockwise from there. Otherwise angle 0 maps to -90° (left).
            if (MPIsRight) return -degrees + 90;
            else return -degrees - 90;
        }
        /// <summary>
        /// Builds the outer number ring, one sector and label per bolt. The origin bolt is held
        /// back and added last, enlarged, so it sits on top of its neighbours.
        /// </summary>
        private void Draw_BoltNo()
        {
            double start, end;
            Arc orgbolt = null;
            TextBlock orgbolttext = null;
            // Sector of bolt index BoltNo runs from (BoltNo-(OrgBoltNo-1)-0.5) to that plus 1,
            // times 360/BoltCnt, so the origin bolt is centered on angle 0. With 88 bolts and
            // OrgBoltNo 1, bolt 0 spans -2.045° to 2.045°, which transform to 92.045° and 87.955°.
            for (int BoltNo = 0; BoltNo < BoltCnt; BoltNo++)
            {
                //计算镭刻号环的扇形区域
                start = TransformDegrees((BoltNo - (OrgBoltNo - 1) - 0.5) * 360 / BoltCnt);
                // The negation in TransformDegrees reverses the order of the two angles, which is
                // why the swap below is needed before they are given to the Arc.
                end = TransformDegrees((BoltNo + 1 - (OrgBoltNo - 1) - 0.5) * 360 / BoltCnt);

                //交换使其从小到大
                if (start > end)
                {
                    double t = end;
                    end = start;
                    start = t;
                }

                // The Arc is a full 2*Radius square at the layout origin. ArcThickness of
                // BoltNoRingThickness makes it the outermost 20 pixel band.
                Arc arc = new Arc()
                {
                    ArcThickness = BoltNoRingThickness,
                    ArcThicknessUnit = UnitType.Pixel,
                    StartAngle = start,
                    EndAngle = end,
                    Stretch = System.Windows.Media.Stretch.None,
                    Stroke = System.Windows.Media.Brushes.White,
                    Fill = System.Windows.Media.Brushes.Black,
                    Width = Radius * 2,
                    Height = Radius * 2
                };
                // The label sits at the sector's mid angle, halfway across the number ring.
                Point p = Polar.ToPoint(new Polar()
                {
                    Degrees = (end + start) / 2,
                    Radius = Radius - BoltNoRingThickness / 2
                }, Center);
                TextBlock text = new TextBlock()
                {
                    TextWrapping = TextWrapping.NoWrap,
                    TextAlignment = TextAlignment.Center,
                    Width = 20,
                    Height = 15,
                    Text = (BoltNo + 1).ToString(),
                    FontFamily = new FontFamily("Trebuchet MS"),
                    FontWeight = System.Windows.FontWeights.Bold,
                    Foreground = System.Windows.Media.Brushes.White
                };
                // The label's Canvas offsets are half its size back from the computed point, so
                // the 20 by 15 box is centered on it.
                text.SetValue(Canvas.LeftProperty, p.X - text.Width / 2);
                text.SetValue(Canvas.TopProperty, p.Y - text.Height / 2);
                if ((BoltNo + 1) == OrgBoltNo)
                {
                    orgbolt = arc;
                    orgbolttext = text;
                }
                else
                {
                    LayoutRoot.Children.Add(arc);
                    LayoutRoot.Children.Add(text);
                }
            }

            // The origin sector becomes inverted in colour and twice as thick and wide. With
            // Radius 200, the width becomes 420 (outer radius 210) and the thickness 40, so the
            // band runs from radius 170 to 210. Widening both angles by half the span doubles it
            // around the same center.
            if (orgbolt != null)
            {
                double diff_angle = orgbolt.EndAngle - orgbolt.StartAngle;
                orgbolt.Fill = System.Windows.Media.Brushes.White;
                orgbolt.Stroke = System.Windows.Media.Brushes.Black;
                orgbolt.Width = orgbolt.Width + orgbolt.ArcThickness;
                orgbolt.ArcThickness = orgbolt.ArcThickness * 2;
                orgbolt.Height = orgbolt.Width;
                // A margin of Radius minus half the new width (200-210 = -10) moves the larger
                // square so that it stays centered on Center.
                orgbolt.Margin = new Thickness(Radius - orgbolt.Width / 2);
                orgbolt.StartAngle -= diff_angle / 2;
                orgbolt.EndAngle += diff_angle / 2;
                LayoutRoot.Children.Add(orgbolt);
                orgbolttext.Foreground = System.Windows.Media.Brushes.Black;
                LayoutRoot.Children.Add(orgbolttext);
            }
        }
        /// <summary>
        /// Draws ManualCnt radial divider lines across the graph band, from its outer edge in to
        /// the inner ring. When ManualCnt is 0 the loop does not run, so there is no division.
        /// </summary>
        private void Draw_Manual()
        {
            double start;
            for (int i = 0; i < ManualCnt; i++)
            {
                // Integer division spreads the dividers as evenly as whole bolts allow. With 88
                // bolts and 8 dividers, i = 1 gives index 11 when BoltNoWithManual1st is 1.
                int start_num = i * BoltCnt / ManualCnt + BoltNoWithManual1st - 1;

                // Uses the sector's leading edge (-0.5), so each line falls on a boundary between
                // bolts rather than through a bolt.
                start = TransformDegrees((start_num - (OrgBoltNo - 1) - 0.5) * 360 / BoltCnt);

                Point start1 = Polar.ToPoint(new Polar() { Degrees = start, Radius = InnerRingThickness + GraphThickness }, Center);
                Point start2 = Polar.ToPoint(new Polar() { Degrees = start, Radius = InnerRingThickness }, Center);
                Line line = new Line()
                {
                    X1 = start1.X,
                    Y1 = start1.Y,
                    X2 = start2.X,
                    Y2 = start2.Y,
                    Stroke = new SolidColorBrush(Color.FromRgb(0xD0, 0xD0, 0xD0))
                };
                LayoutRoot.Children.Add(line);
            }
        }
        /// <summary>
        /// Draws four concentric guides. Each ellipse is 2*radius wide, and a margin of
        /// Radius-radius centers it. With the 400 width example, the radii are 36 (inner edge), 72
        /// and 144 (the red alarm lines) and 108 (the grey average baseline).
        /// </summary>
        private void Draw_Background()
        {
            SolidColorBrush GreyBrush = new SolidColorBrush(Color.FromRgb(0xD0, 0xD0, 0xD0));
            SolidColorBrush RedBrush = new SolidColorBrush(Color.FromRgb(0xFF, 0xC1, 0xC1));

            double radius = InnerRingThickness;
            Ellipse e1 = new Ellipse()
            {
                Width = radius * 2,
                Height = radius * 2,
                Stroke = System.Windows.Media.Brushes.Black,
                Margin = new Thickness(Radius - radius)
            };

            radius = InnerRingThickness + GraphThickness / 4;
            Ellipse e2 = new Ellipse()
            {
                Width = radius * 2,
                Height = radius * 2,
                Stroke = RedBrush,
                Margin = new Thickness(Radius - radius),
                StrokeThickness = 2
            };

            radius = InnerRingThickness + GraphThickness * 2 / 4;
            Ellipse e3 = new Ellipse()
            {
                Width = radius * 2,
                Height = radius * 2,
                Stroke = GreyBrush,
                Margin = new Thickness(Radius - radius)
            };

            radius = InnerRingThickness + GraphThickness * 3 / 4;
            Ellipse e4 = new Ellipse()
            {
                Width = radius * 2,
                Height = radius * 2,
                Stroke = RedBrush,
                Margin = new Thickness(Radius - radius),
                StrokeThickness = 2
            };

            LayoutRoot.Children.Add(e1);
            LayoutRoot.Children.Add(e2);
            LayoutRoot.Children.Add(e3);
            LayoutRoot.Children.Add(e4);
        }
        /// <summary>
        /// Draws one arc per bolt whose radial extent shows how far its reading lies from Avg. It
        /// grows outward from the baseline when the reading is above the mean and inward when it is
        /// below.
        /// </summary>
        private void Draw_Datas()
        {
            double start, end;
            // This only matters if Draw_Datas is ever called without Clear. In Draw, both
            // LayoutRoot and BoltArc are already empty.
            if (BoltArc.Count > 0)
            {
                foreach (Arc item in BoltArc)
                    LayoutRoot.Children.Remove(item);
                BoltArc.Clear();
            }

            // The scale is Alarm/Target, floored at 0.01. A deviation equal to this fraction is
            // drawn exactly on a red alarm line. The defaults 1000/10000 give 0.1.
            double percent = (double)Alarm / (double)Target;
            if (percent < 0.01) percent = 0.01;
            for (int BoltNo = 0; BoltNo < BoltCnt; BoltNo++)
            {
                start = TransformDegrees((BoltNo - (OrgBoltNo - 1) - 0.5) * 360 / BoltCnt);
                end = TransformDegrees((BoltNo + 1 - (OrgBoltNo - 1) - 0.5) * 360 / BoltCnt);

                //交换使其从小到大
                if (start > end)
                {
                    double t = end;
                    end = start;
                    start = t;
                }

                double thickness;
                // A reading counts only if the bolt has an entry and it is not EmptyValue. Missing
                // or empty bolts get a zero-thickness arc but still take their slot in BoltArc.
                if (DataSource != null && BoltNo < DataSource.Count && DataSource[BoltNo] != EmptyValue)
                {
                    // A relative deviation d maps to d/(4*percent)*GraphThickness pixels. With
                    // percent 0.1 and a band of 144, a reading 5% above Avg gives 0.05/0.4*144 =
                    // 18 pixels, and one 10% above gives 36 = GraphThickness/4, which reaches the
                    // red line.
                    thickness = ((double)DataSource[BoltNo] - Avg) / Avg / (4 * percent) * GraphThickness;
                }
                else
                {
                    thickness = 0;
                }

                double inner_radius = InnerRingThickness + GraphThickness / 2;

                Arc arc = new Arc()
                {
                    ArcThicknessUnit = UnitType.Pixel,
                    StartAngle = start,
                    EndAngle = end,
                    Stretch = System.Windows.Media.Stretch.None,
                    Fill = System.Windows.Media.Brushes.Green,
                    Stroke = System.Windows.Media.Brushes.Black,
                    StrokeThickness = 2
                };
                // The deviation is clamped to half the band so the arc stays between the inner
                // ring and the number ring. Past a quarter band, that is past an alarm line, the
                // fill becomes orange above the mean or red below it.
                if (thickness > GraphThickness / 2) { thickness = GraphThickness / 2; }
                else if (thickness < -GraphThickness / 2) { thickness = -GraphThickness / 2; }

                if (thickness > GraphThickness / 4) { arc.Fill = System.Windows.Media.Brushes.Orange; }
                else if (thickness < -GraphThickness / 4) { arc.Fill = System.Windows.Media.Brushes.Red; }
                else arc.Fill = System.Windows.Media.Brushes.Green;

                // For a positive deviation, the outer edge moves out to baseline+t. For a negative
                // one it stays at the baseline. With thickness |t| drawn inward from the outer
                // edge, the band always lies between the baseline and the reading.
                if (thickness > 0)//绘到红线外,半径增加
                {
                    arc.Width = (inner_radius + thickness) * 2;
                }
                else//绘到红线内
                {
                    arc.Width = inner_radius * 2;
                }
                arc.ArcThickness = Math.Abs(thickness);
                arc.Height = arc.Width;
                // Centers the arc's square on Center, the same way as the background ellipses.
                arc.Margin = new Thickness(Radius - arc.Width / 2);
                LayoutRoot.Children.Add(arc);
                BoltArc.Add(arc);
            }
        }
        /// <summary>
        /// Places the two alarm labels on the red rings at the origin bolt's angle. The inner one
        /// shows the negative percentage and the outer one the positive, using the same 0.01 floor
        /// as the data arcs.
        /// </summary>
        private void Draw_Alarm()
        {
            double deg = TransformDegrees(0);
            double percent = (double)Alarm / (double)Target;
            if (percent < 0.01) percent = 0.01;
            Draw_Marker(new Polar() { Degrees = deg, Radius = InnerRingThickness + GraphThickness / 4 }, (-100 * percent).ToString() + "%");

            Draw_Marker(new Polar() { Degrees = deg, Radius = InnerRingThickness + GraphThickness * 3 / 4 }, (100 * percent).ToString() + "%");

        }
        /// <summary>
        /// Draws a red dot 30 pixels across with the label text centered on the given polar point.
        /// Both use Canvas offsets, not margins.
        /// </summary>
        private void Draw_Marker(Polar polar, String s)
        {
            Point p = Polar.ToPoint(polar, Center);

            double raidus = 15;
            Ellipse e = new Ellipse()
            {
                Width = raidus * 2,
                Height = raidus * 2,
                Fill = System.Windows.Media.Brushes.Red,
                Stroke = System.Windows.Media.Brushes.Black,
                StrokeThickness = 1
            };
            e.SetValue(Canvas.LeftProperty, p.X - e.Width / 2);
            e.SetValue(Canvas.TopProperty, p.Y - e.Width / 2);

            TextBlock tb = new TextBlock()
            {
                TextWrapping = TextWrapping.NoWrap,
                TextAlignment = TextAlignment.Center,
                Width = 20,
                Height = 12,
                Text = s,
                FontFamily = new FontFamily("Trebuchet MS"),
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = System.Windows.Media.Brushes.White,
                FontSize = 10
            };
            tb.SetValue(Canvas.LeftProperty, p.X - tb.Width / 2);
            tb.SetValue(Canvas.TopProperty, p.Y - tb.Height / 2);

            LayoutRoot.Children.Add(e);
            LayoutRoot.Children.Add(tb);
        }
        /// <summary>
        /// Removes every child, including the number ring and background, so a partial redraw after
        /// this would leave missing layers.
        /// </summary>
        private void Clear()
        {
            LayoutRoot.Children.Clear();
            BoltArc.Clear();
        }
        /// <summary>
        /// Computes the caption statistics over the first BoltCnt readings, skipping EmptyValue. It
        /// also stores the raw mean in Avg for the arc math. With no collection or no valid
        /// readings, all four strings become "null".
        /// </summary>
        private void UpdateCalState()
        {
            int empty = EmptyValue;
            double multi = Multi;
            if (DataSource == null)
            {
                CalState_Max = "null";
                CalState_Min = "null";
                CalState_Avg = "null";
                CalState_2Sigma = "null";
                return;
            }

            List<int> list = null;

            // ToList copies the collection, and GetRange trims it to BoltCnt when there are more
            // readings than bolts. The filter below is a deferred query over that copy, so each
            // Count, Average and Max walks the same snapshot.
            if (BoltCnt >= DataSource.Count())
            {
                list = DataSource.ToList<int>();
            }
            else
            {
                list = DataSource.ToList<int>().GetRange(0, BoltCnt);
            }
            IEnumerable<int> datas = from data in list
                                     where data != empty
                                     select data;

            if (datas.Count() == 0)
            {
                CalState_Max = "null";
                CalState_Min = "null";
                CalState_Avg = "null";
                CalState_2Sigma = "null";
                return;
            }
            //计算Bolt均值
            Avg = datas.Average();

            // Values are divided by Multi for display. With readings 900, 1000 and 1100 and Multi
            // 100, avg is 10, max 11 and min 9.
            double avg = datas.Average() / multi;
            double max = datas.Max() / multi;
            double min = datas.Min() / multi;
            double sum = 0;
            foreach (int data in datas)
            {
                sum += Math.Pow((avg - data / multi), 2);
            }
            // Sample variance (n-1). For the example, the squared deviations 1+0+1 = 2 give 2/2 =
            // 1, so sig is 1.
            sum = sum / (datas.Count() - 1);
            double sig = Math.Sqrt(sum);

            // Max and min are shown as percent deviations from the mean, and 2Sigma as twice the
            // standard deviation over the mean. The example gives "+10.0%", "-10.0%", avg "10.0"
            // and "20.0%", with N1 formatting following the current culture.
            CalState_Max = "+" + (100 * (max - avg) / avg).ToString("N1") + "%";
            CalState_Min = (100 * (min - avg) / avg).ToString("N1") + "%";
            CalState_Avg = avg.ToString("N1");
            CalState_2Sigma = (200 * (sig) / avg).ToString("N1") + "%";
        }
        /// <summary>
        /// Reshapes one existing arc in place with the same scale, clamp and colour rules as
        /// Draw_Datas. Angles and position are not touched. It returns when the arc does not exist
        /// yet, for example before the first Draw.
        /// </summary>
        private void Update_OneData(int index)//刷新某一根Bolt
        {
            if (index >= BoltArc.Count) return;

            double percent = (double)Alarm / (double)Target;
            if (percent < 0.01) percent = 0.01;
            double thickness;
            if (DataSource != null && index < DataSource.Count && DataSource[index] != EmptyValue)
            {
                thickness = ((double)DataSource[index] - Avg) / Avg / (4 * percent) * GraphThickness;
            }
            else
            {
                thickness = 0;
            }

            double inner_radius = InnerRingThickness + GraphThickness / 2;
            // Relies on BoltArc being in bolt order, which holds because Draw_Datas adds the arcs
            // in loop order.
            Arc arc = BoltArc[index];

            if (thickness > GraphThickness / 2) { thickness = GraphThickness / 2; }
            else if (thickness < -GraphThickness / 2) { thickness = -GraphThickness / 2; }
            if (thickness > GraphThickness / 4) { arc.Fill = System.Windows.Media.Brushes.Orange; }
            else if (thickness < -GraphThickness / 4) { arc.Fill = System.Windows.Media.Brushes.Red; }
            else arc.Fill = System.Windows.Media.Brushes.Green;

            arc.ArcThickness = Math.Abs(thickness);
            if (thickness > 0)//绘到红线外,半径增加
            {
                arc.Width = (inner_radius + thickness) * 2;
            }
            else//绘到红线内
            {
                arc.Width = inner_radius * 2;
            }
            arc.Height = arc.Width;
            arc.Margin = new Thickness(Radius - arc.Width / 2);
        }
        /// <summary>
        /// The statistics go first so Avg matches the current data before any arc is resized.
        /// Changes to bolt count or angles still need a full Draw.
        /// </summary>
        private void Update_Datas()//刷新整环数据
        {
            UpdateCalState();
            for (int i = 0; i < BoltCnt; i++) Update_OneData(i);
        }
        #endregion

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Used both by the CAL state setters and by every dependency property callback, so it also
        /// feeds this control's own redraw logic.
        /// </summary>
        public void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Performs the first full drawing once the control is loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Draw();
        }

        public void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ShowSettingDialogEvent != null)
                ShowSettingDialogEvent(this, new EventArgs());
        }

        #region data_bind_all

        /// <summary>
        /// Set by collection changes and cleared by the timer tick. The timer and the collection
        /// handler both run on the UI dispatcher, so the flag needs no locking.
        /// </summary>
        private bool batabindall_flag = false;
        DispatcherTimer timer = new DispatcherTimer();
        private void DataBindAll_Init()
        {
            timer = new DispatcherTimer();
            // Each tick that finds the flag set clears it first, then runs one Update_Datas.
            // Changes that arrive during that update set it again for the next tick.
            timer.Tick +=
            (sender, e) =>
            {
                if (batabindall_flag)
                {
                    batabindall_flag = false;
                    Update_Datas();
                }
            };
            // Batches data changes so they are applied at most once every 0.2 seconds.
            timer.Interval = TimeSpan.FromSeconds(0.2);
            timer.Start();
        }

        private void DataBindAll()
        {
            batabindall_flag = true;
        }

        #endregion
    }

    /// <summary>
    /// A polar coordinate in the convention used across the control. 0° points up and angles grow
    /// clockwise on screen, because screen Y increases downward.
    /// </summary>
    class Polar
    {
        public double Degrees;
        public double Radius;
        public static Point ToPoint(Polar polar, Point center)
        {
            Point p = new Point();
            Vector vector = new Vector();
            // Y is the negative cosine, so 0° is above the center, and X is the sine, so 90° is to
            // the right. With center (200,200) and radius 10, 0° gives (200,190) and 90° gives
            // (210,200).
            vector.Y = -polar.Radius * Math.Cos(DegreesToRadians(polar.Degrees));
            vector.X = polar.Radius * Math.Sin(DegreesToRadians(polar.Degrees));
            p = center + vector;
            return p;
        }
        public static double DegreesToRadians(double degrees)
        {
            return Math.PI / 180 * degrees;
        }
    }
}
