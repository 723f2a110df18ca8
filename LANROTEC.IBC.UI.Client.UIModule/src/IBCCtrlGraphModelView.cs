/*
 * Feeds two LiveCharts time series, FilmWidth and DFreq, from a paging BufferWindow over the IBC
 * client's control records, and works out their Y axis limits. The constructor only sets up
 * mappers, formatters and an empty Values collection. InitData must run next to create the buffer,
 * read the graph parameters and attach every event handler, and Newest, Next and Pre depend on it.
 * Each change to the buffer's Record becomes a rebuild of Values, sampled down to at most
 * ValuesCap points, which also refreshes BeginTime and EndTime. While the window is not keeping
 * the newest data, a one-second timer counts down and then moves it back to the newest page.
 */
namespace LANROTEC.IBC.UI.Client.UIModule
{
    using LANROTEC.IBC.Client;
    using LANROTEC.IBC.Common;
    using LANROTEC.OBJComponents.Client;
    using FObjBase;
    using LiveCharts;
    using LiveCharts.Configurations;
    using Misc;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Threading;

    /// <summary>
    /// The IBCCtrl's Graph Records's ModelView
    /// </summary>
    public class IBCCtrlGraphModelView : INotifyPropertyChanged
    {
        /// <summary>
        /// Mark number passed to PollModule.Poll_JustOnce together with this object when ToValues
        /// is scheduled.
        /// </summary>
        private const int MARKNO_TOVALUES = 1;
        /// <summary>
        /// Largest number of points copied into Values; longer records are sampled evenly by
        /// ToValues.
        /// </summary>
        private const int ValuesCap = 200;
        /// <summary>
        /// Number of one-second timer ticks counted down by Timer_Tick before the buffer is moved
        /// back to the newest page.
        /// </summary>
        private const int AutoKeepNewestTimeCounter = 10;

        /// <summary>
        /// Created in InitData; started and stopped only from BufferWindow_PropertyChanged, so it
        /// runs only after IsKeepNewest has turned false.
        /// </summary>
        private DispatcherTimer timer;//auto newest timer

        private IBCSystemClient iBCSystemClient;

        /// <summary>
        /// Created in InitData over the client's CtrlList with graphParams.WindowSize; its Record
        /// is the only source ToValues reads.
        /// </summary>
        public BufferWindow<LanrotecData_IBCCtrl> bufferWindow;        

        /// <summary>
        /// Taken from SysParam.Current in InitData; its axis settings drive Update_filmwidth_y and
        /// Update_d_y.
        /// </summary>
        public IBCCtrlGraphParams graphParams;//graph's params

        #region 

        /// <summary>
        /// Seconds left before Timer_Tick calls MoveNewest; reset to AutoKeepNewestTimeCounter
        /// whenever the countdown restarts.
        /// </summary>
        private int autoKeepNewestTimeRemaining;
        /// <summary>
        /// AutoKeepNewestTimeRemaining
        /// </summary>
        public int AutoKeepNewestTimeRemaining
        {
            get
            {
                return autoKeepNewestTimeRemaining;
            }

            set
            {
                if (autoKeepNewestTimeRemaining == value)
                    return;
                autoKeepNewestTimeRemaining = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("AutoKeepNewestTimeRemaining"));
            }
        }

        /// <summary>
        /// ToValues clears and refills this same instance rather than assigning a new one, so the
        /// collection created in Init stays the one the chart sees.
        /// </summary>
        private ChartValues<LanrotecData_IBCCtrl> values;
        /// <summary>
        /// Main Values
        /// </summary>
        public ChartValues<LanrotecData_IBCCtrl> Values
        {
            get
            {
                return values;
            }

            set
            {
                if (Equals(values, value))
                    return;
                values = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Values"));
            }
        }

        /// <summary>
        /// Maps each record to the point (Time.Ticks, FilmWidth).
        /// </summary>
        private CartesianMapper<LanrotecData_IBCCtrl> mapper_filmwidth;
        /// <summary>
        /// Mapper_FilmWidth
        /// </summary>
        public CartesianMapper<LanrotecData_IBCCtrl> Mapper_FilmWidth
        {
            get
            {
                return mapper_filmwidth;
            }

            set
            {
                if (Equals(mapper_filmwidth, value))
                    return;
                mapper_filmwidth = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Mapper_FilmWidth"));
            }
        }

        /// <summary>
        /// Maps each record to (Time.Ticks, DFreq), so both series share the same tick-based X
        /// axis.
        /// </summary>
        private CartesianMapper<LanrotecData_IBCCtrl> mapper_d;
        /// <summary>
        /// Mapper_D
        /// </summary>
        public CartesianMapper<LanrotecData_IBCCtrl> Mapper_D
        {
            get
            {
                return mapper_d;
            }

            set
            {
                if (Equals(mapper_d, value))
                    return;
                mapper_d = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Mapper_D"));
            }
        }

        /// <summary>
        /// Receives an X value, which is a tick count from the mappers, and turns it back into a
        /// DateTime shown as minutes and seconds.
        /// </summary>
        private Func<double, string> dateTimeFormatter;
        /// <summary>
        /// DateTimeFormatter
        /// </summary>
        public Func<double, string> DateTimeFormatter
        {
            get
            {
                return dateTimeFormatter;
            }

            set
            {
                if (Equals(dateTimeFormatter, value))
                    return;
                dateTimeFormatter = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("DateTimeFormatter"));
            }
        }

        private Func<double, string> yFormatter;
        /// <summary>
        /// YFormatter
        /// </summary>
        public Func<double, string> YFormatter
        {
            get
            {
                return yFormatter;
            }

            set
            {
                if (Equals(yFormatter, value))
                    return;
                yFormatter = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("YFormatter"));
            }
        }

        /// <summary>
        /// Bound in InitData to the client item's FilmWidthSet; a change recentres the film width
        /// axis through this object's own PropertyChanged handler.
        /// </summary>
        private double filmWidthAxisYTarget;
        /// <summary>
        /// FilmWidthAxisYTarget
        /// </summary>
        public double FilmWidthAxisYTarget
        {
            get
            {
                return filmWidthAxisYTarget;
            }

            set
            {
                if (filmWidthAxisYTarget == value)
                    return;
                filmWidthAxisYTarget = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("FilmWidthAxisYTarget"));
            }
        }

        /// <summary>
        /// NaN in auto mode, otherwise target plus range. NaN never equals itself, so assigning NaN
        /// again still raises PropertyChanged.
        /// </summary>
        private double filmWidth_MaxValue;
        /// <summary>
        /// FilmWidth_MaxValue
        /// </summary>
        public double FilmWidth_MaxValue
        {
            get
            {
                return filmWidth_MaxValue;
            }

            set
            {
                if (filmWidth_MaxValue == value)
                    return;
                filmWidth_MaxValue = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("FilmWidth_MaxValue"));
            }
        }

        private double filmWidth_MinValue;
        /// <summary>
        /// FilmWidth_MinValue
        /// </summary>
        public double FilmWidth_MinValue
        {
            get
            {
                return filmWidth_MinValue;
            }

            set
            {
                if (filmWidth_MinValue == value)
                    return;
                filmWidth_MinValue = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("FilmWidth_MinValue"));
            }
        }

        /// <summary>
        /// Backed by dFreq_MaxValue and set only by Update_d_y, from DAxisYTarget and DAxisYRange.
        /// </summary>
        private double dFreq_MaxValue;
        /// <summary>
        /// D_MaxValue
        /// </summary>
        public double D_MaxValue
        {
            get
            {
                return dFreq_MaxValue;
            }

            set
            {
                if (dFreq_MaxValue == value)
                    return;
                dFreq_MaxValue = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("D_MaxValue"));
            }
        }

        private double dFreq_MinValue;
        /// <summary>
        /// D_MinValue
        /// </summary>
        public double D_MinValue
        {
            get
            {
                return dFreq_MinValue;
            }

            set
            {
                if (dFreq_MinValue == value)
                    return;
                dFreq_MinValue = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("D_MinValue"));
            }
        }

        /// <summary>
        /// Time of the first point in Values, or DateTime.MinValue when Values is empty; EndTime
        /// follows the same rule for the last point.
        /// </summary>
        private DateTime beginTime;
        /// <summary>
        /// BeginTime
        /// </summary>
        public DateTime BeginTime
        {
            get
            {
                return beginTime;
            }

            set
            {
                if (DateTime.Equals(beginTime, value))
                    return;
                beginTime = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("BeginTime"));
            }
        }

        private DateTime endTime;
        /// <summary>
        /// EndTime
        /// </summary>
        public DateTime EndTime
        {
            get
            {
                return endTime;
            }

            set
            {
                if (DateTime.Equals(endTime, value))
                    return;
                endTime = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("EndTime"));
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Only prepares the chart objects; bufferWindow and graphParams stay null until InitData
        /// is called.
        /// </summary>
        public IBCCtrlGraphModelView()
        {
            Init();
        }

        /// <summary>
        /// Buffer's record to Values
        /// </summary>
        private void ToValues()
        {
            //simple
            if (bufferWindow.Record.Count <= ValuesCap)
            {
                // Records up to ValuesCap are copied as they are, in order.
                Values.Clear();
                Values.AddRange(bufferWindow.Record);
            }
            else//mix data point pos from first to last
            {
                Values.Clear();
                System.Collections.Generic.List<LanrotecData_IBCCtrl> sub_values = new System.Collections.Generic.List<LanrotecData_IBCCtrl>();
                for (int i = 0; i < ValuesCap; i++)
                {
                    // Evenly spaced indexes by integer division: with 1000 records, pos =
                    // i*1000/200 = 5*i, giving 0, 5, ..., 995, so the final record can be skipped
                    // and EndTime then comes from the last sample. pos stays below Count because i
                    // is at most ValuesCap - 1.
                    int pos = i * bufferWindow.Record.Count / ValuesCap;
                    sub_values.Add(bufferWindow.Record[pos]);
                }

                // Samples are collected in a separate list first so Values is filled by one
                // AddRange call.
                Values.AddRange(sub_values);
            }

            //if has any value,then save begintime and endtime
            if (Values.Count() > 0)
            {
                // Values keeps Record order, so the first and last points give the displayed time
                // span.
                BeginTime = Values.First().Time;
                EndTime = Values.Last().Time;
            }
            else
            {
                BeginTime = DateTime.MinValue;
                EndTime = DateTime.MinValue;
            }

        }

        /// <summary>
        /// Initialize some field
        /// </summary>
        private void Init()
        {
            Mapper_FilmWidth = Mappers.Xy<LanrotecData_IBCCtrl>()
                                 .X(value => value.Time.Ticks)
                                 .Y(value => value.FilmWidth);

            Mapper_D = Mappers.Xy<LanrotecData_IBCCtrl>()
                              .X(value => value.Time.Ticks)
                              .Y(value => value.DFreq);

            DateTimeFormatter = value => new DateTime((long)value).ToString("mm:ss");
            // Y labels are rounded to whole numbers.
            YFormatter = value => value.ToString("F0");

            //Values
            Values = new ChartValues<LanrotecData_IBCCtrl>();
        }

        /// <summary>
        /// Innit models work referring to system environment
        /// </summary>
        public void InitData()
        {
            // Reads the shared parameters and IBC client from SysParam.Current and TDGage.Current,
            // so both must be set up before this runs.
            graphParams = SysParam.Current.GraphParams;

            iBCSystemClient = TDGage.Current.mIBCSystemService;
            // The starting size comes from graphParams.WindowSize; the binding below links
            // WindowSize to the window's Size.
            bufferWindow = new BufferWindow<LanrotecData_IBCCtrl>(iBCSystemClient.CtrlList, graphParams.WindowSize);
            Misc.BindingOperations.SetBinding(graphParams, "WindowSize", bufferWindow, "Size");

            // Each change to the buffer's records schedules ToValues through PollModule with this
            // object and MARKNO_TOVALUES instead of rebuilding Values inside the collection-change
            // handler.
            bufferWindow.Record.CollectionChanged += (sender, e) =>
            {
                PollModule.Current.Poll_JustOnce(new PollModule.PollHandler(() =>
                {
                    this.ToValues();
                }),this, MARKNO_TOVALUES);
            };
            // Binds the client item's FilmWidthSet to FilmWidthAxisYTarget, whose change handler
            // below recomputes the film width limits.
            BindingOperations.SetBinding(iBCSystemClient.Item, "FilmWidthSet", this, "FilmWidthAxisYTarget");            

            //filmwidth target
            Update_filmwidth_y();
            // Both axes are computed once here from the current settings because the handlers
            // attached below react only to later changes.
            Update_d_y();
            this.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "FilmWidthAxisYTarget")
                    Update_filmwidth_y();
            };
            // Auto mode affects both axes, FilmWidthAxisYRange only the film width axis, and
            // DAxisYTarget or DAxisYRange only the D axis; other property names are ignored.
            graphParams.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsAxisYRangeAuto")
                {
                    Update_filmwidth_y();
                    Update_d_y();
                }
                else
                    if (e.PropertyName == "FilmWidthAxisYRange")
                        Update_filmwidth_y();
                    else
                        if (e.PropertyName == "DAxisYTarget" || e.PropertyName == "DAxisYRange")
                            Update_d_y();
            };

            //auto newest timer
            timer = new DispatcherTimer();
            // One-second ticks combined with AutoKeepNewestTimeCounter give the ten-second return
            // to the newest page.
            timer.Interval = TimeSpan.FromSeconds(1);//to move newest per 10s
            timer.Tick += Timer_Tick;

            // This handler is what starts and stops the timer, according to IsKeepNewest.
            bufferWindow.PropertyChanged += BufferWindow_PropertyChanged;
        }

        /// <summary>
        /// auto newest timer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Counts down once per tick; at zero the counter is reset before MoveNewest, so the
            // countdown starts again if the timer keeps running.
            AutoKeepNewestTimeRemaining--;
            if (AutoKeepNewestTimeRemaining <= 0) //to move Newest
            {
                AutoKeepNewestTimeRemaining = AutoKeepNewestTimeCounter;
                this.bufferWindow.MoveNewest();
            }
        }

        /// <summary>
        /// BufferWindow_PropertyChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BufferWindow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsKeepNewest")
            {
                // Leaving keep-newest mode restarts the countdown from the full count; returning
                // to it stops the timer.
                if (!this.bufferWindow.IsKeepNewest)
                {
                    AutoKeepNewestTimeRemaining = AutoKeepNewestTimeCounter;
                    timer.Start();
                }
                else
                {
                    timer.Stop();
                }
            }
        }

        /// <summary>
        /// Update FilmWidth's axisY range  
        /// </summary>
        private void Update_filmwidth_y()
        {
            // Auto mode sets both limits to NaN, which LiveCharts axes treat as automatic scaling.
            if (graphParams.IsAxisYRangeAuto)
            {
                FilmWidth_MaxValue = double.NaN;
                FilmWidth_MinValue = double.NaN;
            }
            else
            {
                // Manual mode centres the axis on the target: target 1500 with range 20 gives
                // limits 1480 to 1520.
                FilmWidth_MaxValue = FilmWidthAxisYTarget + graphParams.FilmWidthAxisYRange;
                FilmWidth_MinValue = FilmWidthAxisYTarget - graphParams.FilmWidthAxisYRange;
            }
        }

        /// <summary>
        /// Update D's axisY range  
        /// </summary>
        private void Update_d_y()
        {
            // Same rule as Update_filmwidth_y, but centred on graphParams.DAxisYTarget: the
            // defaults, target 0 and range 10, give -10 to 10.
            if (graphParams.IsAxisYRangeAuto)
            {
                D_MaxValue = double.NaN;
                D_MinValue = double.NaN;
            }
            else
            {
                D_MaxValue = graphParams.DAxisYTarget + graphParams.DAxisYRange;
                D_MinValue = graphParams.DAxisYTarget - graphParams.DAxisYRange;
            }
        }

        /// <summary>
        /// Newest, Next and Pre forward straight to the buffer window and need InitData to have
        /// run; any change they cause to Record reaches Values through the CollectionChanged
        /// handler.
        /// </summary>
        public void Newest()
        {
            bufferWindow.MoveNewest();
        }

        public void Next()
        {
            bufferWindow.MoveNextPage();
        }

        public void Pre()
        {
            bufferWindow.MovePrePage();
        }


        /// <summary>
        /// The delegate is copied to a local before the null check so a handler removed in between
        /// is not invoked as null.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
    }    
}
