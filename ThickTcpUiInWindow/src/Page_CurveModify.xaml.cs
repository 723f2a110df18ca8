/*
 * Shows two calibration curves in one hosted Windows Forms chart: the original AD values and the
 * sample-revised AD values, each plotted against Value / 100. Init creates a curve service,
 * connects it to the server endpoint, and hooks its Flag property, its curve list and each cell
 * added later, so that these changes ask for a redraw. Every redraw request goes through one
 * DispatcherTimer that the constructor configures; its tick rebuilds both series from the list as
 * it stands then. The buttons call SetRevised, scale every AD by a ratio, or apply the curve after
 * a password check, and unloading stops the timer before disposing the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using LANROTEC.ControlLibrary;
using LANROTEC.Thick.Base.Client;
using System.Collections.Specialized;
using LANROTEC.Thick.Base.Common;
using System.Windows.Forms.DataVisualization.Charting;

namespace ThickTcpUiInWindow
{
    public partial class Page_CurveModify : Page
    {
#region field

        /// <summary>
        /// Assigned only in Init; the event handlers, the timer tick and the buttons all
        /// dereference it, so Init must run before any of them fire.
        /// </summary>
        LANROTEC.Thick.Base.Client.CurveService mCurveService;
        
#endregion

#region prop
#endregion

#region Init

        public Page_CurveModify()
        {
            InitializeComponent();
            InitializeComponent2();
            // The timer must be set up here, before Init can wire up the events that start it.
            DataBindAll_init();
        }
        void InitializeComponent2()
        {
            #region Check_Chart_Initial

            //屏幕打印控件的背景色设置为透明，这样可以利用打印控件自己的背景色，效果更好
            chart1.Name = "chart1";
            this.chart1.BackColor = System.Drawing.Color.Transparent;

            // One area, one legend and two series; the series names set below are the keys the
            // draw methods look up, so renaming a series here means changing those lookups too.
            ChartArea chartArea2 = new ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend2 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series2 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series series3 = new System.Windows.Forms.DataVisualization.Charting.Series();

            //---------------------- 表格 ChartArea2 的属性 ----------------------------
            chartArea2.Name = "Default";
            chartArea2.AxisX.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            chartArea2.AxisX.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea2.AxisX.MajorGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea2.AxisY.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            chartArea2.AxisY.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea2.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea2.BackColor = System.Drawing.Color.OldLace;
            chartArea2.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea2.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea2.ShadowColor = System.Drawing.Color.Transparent;
            this.chart1.ChartAreas.Add(chartArea2);

            //---------------------- 表格 Legend2 的属性 ----------------------------
            legend2.Name = "Default";
            legend2.BackColor = System.Drawing.Color.Transparent;
            // Enabled here so the two curves can be told apart by their legend texts.
            legend2.Enabled = true;
            legend2.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            legend2.IsTextAutoFit = false;
            this.chart1.Legends.Add(legend2);

            //---------------------- 表格 Series2 的属性 ----------------------------
            series2.Name = "series_orgad";
            series2.BorderColor = System.Drawing.Color.LightSkyBlue;
            series2.BorderWidth = 3;
            // Area and legend are linked by name, so these must match the names given to the
            // objects added above.
            series2.ChartArea = chartArea2.Name;
            series2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
            series2.Color = System.Drawing.Color.Blue;
            series2.Legend = legend2.Name;
            series2.MarkerSize = 8;
            series2.MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Circle;
            series2.ShadowColor = System.Drawing.Color.Black;
            series2.ShadowOffset = 2;
            // X is a double because the draw methods plot Value / 100, e.g. Value 1234 is plotted
            // at 12.34; Y holds the int AD values.
            series2.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Double;
            series2.YValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Int32;
            series2.LegendText = "原始曲线";
            this.chart1.Series.Add(series2);

            //---------------------- 表格 Series3 的属性 ----------------------------
            series3.Name = "series_revisead";
            series3.BorderColor = System.Drawing.Color.LightPink;
            series3.BorderWidth = 3;
            series3.ChartArea = chartArea2.Name;
            series3.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
            series3.Color = System.Drawing.Color.Red;
            series3.Legend = legend2.Name;
            series3.MarkerSize = 8;
            series3.MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Circle;
            series3.ShadowColor = System.Drawing.Color.Black;
            series3.ShadowOffset = 2;
            series3.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Double;
            series3.YValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Int32;
            series3.LegendText = "样品修正后曲线";
            this.chart1.Series.Add(series3);
            #endregion
        } 

        /// <summary>
        /// Connects a fresh curve service and hooks redraws of both curves; call once before the
        /// page is shown.
        /// </summary>
        public void Init(System.Net.IPEndPoint serverep)
        {
            // A new service is created on each call, so calling Init twice would leave the earlier
            // service's handlers still attached.
            mCurveService = new LANROTEC.Thick.Base.Client.CurveService();
            // Passes the server endpoint together with this service's ID, linking the local
            // service to its counterpart on the server.
            FObjBase.FObjSys.Current.Connect_to_Another_OBJSys(serverep, mCurveService.ID);

            // Binds the XAML controls to the service; unlike the curve page, no grid is given the
            // curve list here.
            this.DataContext = mCurveService;
            mCurveService.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(mCurveService_PropertyChanged);
            // Only cells added after this line get the per-cell handler; cells already in the list
            // redraw only through Flag or list changes.
            mCurveService.Curves.CollectionChanged += new NotifyCollectionChangedEventHandler(Curves_CollectionChanged);
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        void Curves_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Replace, Move and Reset actions fall through both branches and request no redraw.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (CurveCell _c in e.NewItems)
                {
                    // Editing any property of an added cell, not just AD or Value, requests a
                    // redraw.
                    _c.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_c_PropertyChanged);
                }
                DataBindAll();
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Each removed cell calls DataBindAll, but the timer collapses these calls into a
                // single redraw.
                foreach (CurveCell _c in e.OldItems)
                {
                    DataBindAll();
                }
            }
        }

        /// <summary>
        /// Other service properties are ignored; only a Flag change redraws.
        /// </summary>
        void mCurveService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Flag")
            {
                DataBindAll();
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops any pending redraw first, so the tick cannot run against the service disposed
            // on the next line.
            DataBindAll_Dispose();
            mCurveService.Dispose();
        }
        #endregion
        void _c_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DataBindAll();
        }
        /// <summary>
        /// One timer is shared by every redraw request; DispatcherTimer ticks run on the dispatcher
        /// thread, so the chart is only touched from the UI thread.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();
        void DataBindAll_init()
        {
            // The delay between the first request and the draw; requests at 0 s and 0.3 s both end
            // in the single draw at 0.5 s.
            timer.Interval = TimeSpan.FromSeconds(0.5);
            timer.Tick += new EventHandler(timer_Tick);
        }
        void DataBindAll_Dispose()
        {
            // Stopping drops any redraw that is still pending.
            timer.Stop();
        }
        /// <summary>
        /// Debounces redraws: the first request starts a 0.5 s timer and later requests inside that
        /// window are absorbed, so a burst of edits (for example a scale of every point) draws
        /// once.
        /// </summary>
        void DataBindAll()
        {
            // If the timer is already running, a draw is pending and will read the data at tick
            // time, so skipping this request loses no change.
            if (!timer.IsEnabled)
            {
                timer.Start();
            }
        }
        void timer_Tick(object sender, EventArgs e)
        {
            // Stopped before drawing so that a request arriving during the draw schedules a new
            // pass.
            timer.Stop();
            // Both series are rebuilt from the list at tick time, so they reflect every edit made
            // during the half second.
            DataBindAll_OrgAD();
            DataBindAll_RevisedAD();
        }

        /// <summary>
        /// Same plotting as on the curve page: x = Value / 100, y = AD, with unmarked fill points
        /// every 100 AD between neighbours.
        /// </summary>
        void DataBindAll_OrgAD()
        {
            // Each redraw clears and rebuilds the whole series rather than updating single points.
            chart1.Series["series_orgad"].Points.Clear();
            for (int i = 0; i < mCurveService.Curves.Count(); i++)
            {
                int y = mCurveService.Curves[i].AD;
                int x = mCurveService.Curves[i].Value;
                this.chart1.Series["series_orgad"].Points.AddXY(x / 100.0, y);

                // The last cell has no successor, so it gets only its real point.
                if (i + 1 > mCurveService.Curves.Count() - 1)
                    continue;
                //插值，步长100
                int n = 100;
                // Equal neighbouring ADs keep flag true, and the first step already meets the
                // break test, so no fill points are added between them.
                bool flag = true;
                if (mCurveService.Curves[i].AD < mCurveService.Curves[i + 1].AD)
                    flag = false;
                while (true)
                {
                    if (flag)
                    {
                        y -= n;
                        if (y <= mCurveService.Curves[i + 1].AD)
                            break;
                    }
                    else
                    {
                        // Rising case, e.g. from AD 4000 to 4250: 4100 and 4200 are filled, then
                        // 4300 reaches the limit and stops.
                        y += n;
                        if (y >= mCurveService.Curves[i + 1].AD)
                            break;
                    }
                    // The fill point's x comes from the service's mapping of the original AD, not
                    // from the Values of the two neighbouring cells.
                    x = mCurveService.AD2Value(y, AD2ValueFlag.OrgAD);
                    this.chart1.Series["series_orgad"].Points.AddXY(x / 100.0, y);
                    // Only the real cells keep circle markers; fill points shape the line without
                    // being marked.
                    this.chart1.Series["series_orgad"].Points[this.chart1.Series["series_orgad"].Points.Count() - 1].MarkerStyle = MarkerStyle.None;
                }
            }
        }

        /// <summary>
        /// Starts from each cell's RevisedAD, and the step direction and the stopping test use the
        /// RevisedAD of the neighbouring cells.
        /// </summary>
        void DataBindAll_RevisedAD()
        {
            chart1.Series["series_revisead"].Points.Clear();
            for (int i = 0; i < mCurveService.Curves.Count(); i++)
            {
                // The x of each real point is the same Value used for the original series, so each
                // cell's two points line up vertically.
                int y = mCurveService.Curves[i].RevisedAD;
                int x = mCurveService.Curves[i].Value;
                this.chart1.Series["series_revisead"].Points.AddXY(x / 100.0, y);

                if (i + 1 > mCurveService.Curves.Count() - 1)
                    continue;
                //插值，步长100
                int n = 100;
                bool flag = true;
                if (mCurveService.Curves[i].RevisedAD < mCurveService.Curves[i + 1].RevisedAD)
                    flag = false;
                while (true)
                {
                    if (flag)
                    {
                        y -= n;
                        if (y <= mCurveService.Curves[i + 1].RevisedAD)
                            break;
                    }
                    else
                    {
                        y += n;
                        if (y >= mCurveService.Curves[i + 1].RevisedAD)
                            break;
                    }
                    // The fill points for this curve are mapped through the revised table.
                    x = mCurveService.AD2Value(y, AD2ValueFlag.RevisedAD);
                    // Fill points in this series are drawn without markers, as in the original
                    // series.
                    this.chart1.Series["series_revisead"].Points.AddXY(x / 100.0, y);
                    this.chart1.Series["series_revisead"].Points[this.chart1.Series["series_revisead"].Points.Count() - 1].MarkerStyle = MarkerStyle.None;
                }
            }
        }
        
#region UiCommand

        private void button_setRevised_Click(object sender, RoutedEventArgs e)
        {
            // No redraw is requested here; the chart changes only if the service then raises Flag
            // or changes the cells.
            mCurveService.SetRevised();
        }

        /// <summary>
        /// Needs at least two points; every AD is multiplied by New/Old taken from the first
        /// point's AD, and the result is truncated to an int.
        /// </summary>
        private void button_scale_Click(object sender, RoutedEventArgs e)
        {
            // With fewer than two points the button does nothing.
            if (mCurveService.Curves.Count > 1)
            {
                Window_ADScale _w = new Window_ADScale();
                // Both fields start at the first AD, so confirming the dialog without an edit
                // fails the Old != New test below and changes nothing.
                _w.Old = mCurveService.Curves[0].AD;
                _w.New = mCurveService.Curves[0].AD;
                _w.Owner = COMMON.GetWindow(this);
                if (_w.ShowDialog()==true)
                {
                    // Equal values or a zero in either field leave the curve untouched, which also
                    // avoids dividing by zero.
                    if (_w.Old != _w.New && _w.New!=0 && _w.Old!=0)
                    {
                        // For example Old 2000 and New 2200 give a ratio of 1.1.
                        double _r = (double)_w.New / (double)_w.Old;
                        for (int i = 0; i < mCurveService.Curves.Count(); i++)
                        {
                            // The cast truncates toward zero, e.g. 1.1 × -1005 = -1105.5 becomes
                            // -1105. Each change a cell reports asks for a redraw, and the timer
                            // merges them into one draw.
                            mCurveService.Curves[i].AD = (int)(_r * (mCurveService.Curves[i].AD));
                        }
                    }
                }
            }
        }

        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            // The curve is applied only when the level1 password check succeeds; otherwise nothing
            // happens and no tip is shown.
            if (Window_Password.Authorize(WINDOW_PASSWORD_USERLEVEL.level1))
            {
                mCurveService.Apply();
                Window_Tip.Show("应用成功", null, TimeSpan.FromSeconds(2));   
            }
        }
#endregion

    }
}
