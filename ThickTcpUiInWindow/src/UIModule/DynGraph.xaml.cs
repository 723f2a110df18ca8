/*
 * Hosts a live line chart whose Y axis is built around a target value with alarm bands and whose X
 * axis is labelled in seconds. Init(id) finds or creates the stored settings for that id, takes
 * the service and dyn area from the application's "Gage" entry, and hands the chart's only series
 * points to a FixGraphManager. After that, change events from the settings, the dyn area and the
 * manager redraw the axes, while Page_Loaded lays them out the first time. Init has to run before
 * the page loads, because every axis update reads the settings and the dyn area.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Threading;


using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.Client;

using System.Windows.Controls.Primitives;
using ThickTcpUiInWindow.UIModule;

namespace ThickTcpUiInWindow.UIModule
{
	/// <summary>
	/// FixGraph.xaml 的交互逻辑
	/// </summary>
	public partial class FixGraph : Page, INotifyPropertyChanged
	{
		/// <summary>
		/// Settings for this graph, shared through FixGraphParams.Current; the axes, the title
		/// binding and the manager all read this same instance.
		/// </summary>
		FixGraphItemParam graphparam;
		
		FixService mFixService;
		DynArea mDynArea;
		FixGraphManager mFixGraphManager;

		/// <summary>
		/// InitializeComponent2 must follow InitializeComponent because it configures chart1, which
		/// the XAML creates; the manager exists here so the state panel can bind before Init runs.
		/// </summary>
		public FixGraph()
		{
			InitializeComponent();
			InitializeComponent2();

			mFixGraphManager = new FixGraphManager();
			stackpanel_state.DataContext = mFixGraphManager;
			button_analyze.DataContext = this;
		}

        public void Init(int id)
        {
            // An unknown id gets a new settings entry that is added and saved at once, so a later
            // Init with the same id finds it.
            graphparam = FixGraphParams.Current.Items.Find(p => p.ID == id);
            if (graphparam == null)
            {
                graphparam = new FixGraphItemParam();
                graphparam.ID = id;


                FixGraphParams.Current.Items.Add(graphparam);

                FixGraphParams.Current.Save();
            }

            // The "Gage" application property must hold a TDGage; otherwise gage is null and the
            // next line throws.
            TDGage gage = Application.Current.Properties["Gage"] as TDGage;
            mFixService = gage.mFixService;
            mDynArea = gage.mDynAreaService.mDynArea;
            
            run_title.DataContext = graphparam;
            run_title2.DataContext = mFixGraphManager;
            // Series[0] is the one series added in InitializeComponent2.
            mFixGraphManager.Init(mFixService, graphparam, chart1.Series[0].Points);
            mDynArea.PropertyChanged += new PropertyChangedEventHandler(mDynArea_PropertyChanged);
            graphparam.PropertyChanged += new PropertyChangedEventHandler(graphparam_PropertyChanged);
            mFixGraphManager.PropertyChanged += new PropertyChangedEventHandler(mFixGraphManager_PropertyChanged);

            HasAnalyze = false;
        }

       

        

        /// <summary>
        /// An AutoTarget change moves the Y axis only in automatic-target mode; otherwise the axis
        /// follows the dyn-area target.
        /// </summary>
        void mFixGraphManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AutoTarget")
            {
                if (graphparam.IsAutoTarget)
                    UpdateAxisY();
            }
            else if (e.PropertyName == "CalState")
            {
                UpdateDataCalRange();
            }
        }

        /// <summary>
        /// Interval and Len both change the time scale, so the manager is cleared before the X
        /// labels are recomputed.
        /// </summary>
        void graphparam_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsAutoTarget")
            {
                this.UpdateAxisY();
            }
            else if (e.PropertyName == "Interval")
            {
                mFixGraphManager.Clear();
                UpdateXRange();
            }
            else if (e.PropertyName == "Len")
            {
                mFixGraphManager.Clear();
                UpdateXRange();
            }
        }


		#region 初始化画图

		/// <summary>
		/// Builds the area named "Default", which every axis method looks up by that name, and the
		/// single line series whose points Init gives to the manager; renaming either breaks those
		/// lookups.
		/// </summary>
		private void InitializeComponent2()
		{
			ChartArea cArea = new ChartArea();
			Series cSeries = new Series();

			this.chart1.Name = "chart1";
            
			this.chart1.BackColor = Color.Transparent;

            cArea.Name = "Default";
			cArea.BorderColor = Color.FromArgb(64, 64, 64, 64);
			cArea.BorderDashStyle = ChartDashStyle.Solid;

			cArea.AxisX.LabelStyle.Font = new Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
			cArea.AxisX.LineColor = Color.FromArgb(64, 64, 64, 64);
			cArea.AxisX.MajorGrid.LineColor = Color.FromArgb(64, 64, 64, 64);
			cArea.AxisX.IsMarksNextToAxis = false;

			cArea.AxisY.LabelStyle.Font = new Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
			cArea.AxisY.LineColor = Color.FromArgb(64, 64, 64, 64);
			cArea.AxisY.MajorGrid.LineColor = Color.FromArgb(64, 64, 64, 64);

			chart1.ChartAreas.Add(cArea);

			cSeries.Name = "Series 1";
			cSeries.ChartArea = "Default";
			cSeries.BorderColor = Color.FromArgb(180, 26, 59, 105);
			cSeries.BorderWidth = 4;
			cSeries.ChartType = SeriesChartType.Line;
			cSeries.Color = Color.FromArgb(220, 65, 140, 240);
			cSeries.ShadowColor = Color.Black;
			cSeries.ShadowOffset = 2;
			cSeries.XValueType = ChartValueType.Int32;
			cSeries.YValueType = ChartValueType.Double;
            
			chart1.Series.Add(cSeries);
		}


		#endregion

        /// <summary>
        /// Inputs are scaled by 100 and divided down. Percent mode holds only when requested and
        /// both targets and the alarm are usable; the alarm then keeps its ratio to the dyn-area
        /// target. Example: Target 500, Alarm 20, auto target 600 give target 6 and alarm 6*20/500
        /// = 0.24; without percent the alarm is 0.2. With a manual target both modes give
        /// Alarm/100.
        /// </summary>
        private void GetActualTargetAlarm(out double target, out double alarm,
            out bool ispercent)
        {
            double p= 100;
            if (graphparam.IsAutoTarget)
                target = mFixGraphManager.AutoTarget / p;
            else
                target = mDynArea.Target / p;

            ispercent = graphparam.IsPercent;
            if (!(ispercent && mDynArea.Target > 0 && mDynArea.Alarm >= 0) || target <= 0)
                ispercent = false;

            if (ispercent)
            {
                alarm = target * mDynArea.Alarm / mDynArea.Target;
            }
            else
            {
                alarm = mDynArea.Alarm / p;
            }

            // The 0.1 floor keeps the Y range at least 0.6 wide even when the alarm is zero or
            // negative.
            if (alarm < 0.1)
                alarm = 0.1;
        }

        




		/// <summary>
		/// Centres the Y axis on the target with three alarm widths on each side: target 6 and
		/// alarm 0.24 give 5.28 to 6.72. Labels go at the target, at one and two alarms away, and
		/// at both ends.
		/// </summary>
		void UpdateAxisY()
		{
            double alarm, target;
            bool ispercent;
            GetActualTargetAlarm(out target, out alarm, out ispercent);


			Axis axis = this.chart1.ChartAreas["Default"].AxisY;
			
			

			axis.Crossing = target;

			axis.Minimum = target - alarm * 3;
			axis.Maximum = target + alarm * 3;

			axis.CustomLabels.Clear();
			
			SetCustomLabel(axis, target,
				GridTickTypes.All, Color.Green, ispercent, null);
			SetCustomLabel(axis, target + alarm,
				GridTickTypes.All, Color.DarkRed, ispercent, null);
			SetCustomLabel(axis, target - alarm,
				GridTickTypes.All, Color.DarkRed, ispercent, null);
			SetCustomLabel(axis, target + alarm * 2,
				GridTickTypes.All, Color.Red, ispercent, null);
			SetCustomLabel(axis, target - alarm * 2,
				GridTickTypes.All, Color.Red, ispercent, null);

			SetCustomLabel(axis, 
                axis.Minimum, 
				
                GridTickTypes.TickMark,
				Color.Black, ispercent, null);
			SetCustomLabel(axis, 
                axis.Maximum, 
				GridTickTypes.TickMark,
				Color.Black, ispercent, null);
        }

        void UpdateDataCalRange()
        {
            Axis axis = this.chart1.ChartAreas["Default"].AxisX;
            axis.Title = this.mFixGraphManager.CalState;
          
        }

		/// <summary>
		/// At most 2000 points span the axis, but the labels are fifths of the time for the full
		/// Len. Intervals below 10 are first scaled by 1.28. Example: Len 1000 and Interval 5 give
		/// 6.4 ms per point, so labels read 0s, 1.3s, 2.6s, 3.8s, 5.1s, 6.4s at 0, 200, 400, 600,
		/// 800, 1000.
		/// </summary>
		void UpdateXRange()
		{
            Axis axis = this.chart1.ChartAreas["Default"].AxisX;
            axis.CustomLabels.Clear();

            axis.Minimum = 0;

            if (graphparam.Len <= 2000)
                axis.Maximum = graphparam.Len;
            else
                axis.Maximum = 2000;


            double interval = graphparam.Interval;
            if (interval < 10)
                interval *= 1.28;

            double totalseconds = graphparam.Len * interval /1000;

            double d = axis.Maximum - axis.Minimum;

            SetCustomLabel(axis, axis.Minimum, "0s");
            SetCustomLabel(axis, axis.Minimum + d * 1 / 5, (totalseconds * 1 / 5).ToString("F1") + "s");
            SetCustomLabel(axis, axis.Minimum + d * 2 / 5, (totalseconds * 2 / 5).ToString("F1") + "s");
            SetCustomLabel(axis, axis.Minimum + d * 3 / 5, (totalseconds * 3 / 5).ToString("F1") + "s");
            SetCustomLabel(axis, axis.Minimum + d * 4 / 5, (totalseconds * 4 / 5).ToString("F1") + "s");
            SetCustomLabel(axis, axis.Maximum, totalseconds.ToString("F1") + "s");
		}

		/// <summary>
		/// Each label covers one sixth of the current span on either side of p, so Minimum and
		/// Maximum must be set first; on a 0 to 1000 axis, p = 200 spans 33.3 to 366.7.
		/// </summary>
		void SetCustomLabel(Axis axis, double p, string text)
		{
			double d = axis.Maximum - axis.Minimum;
			double p2 = p + d / 6;
		    double p3 = p - d / 6;
		    axis.CustomLabels.Add(p2, p3, text, 0, LabelMarkStyle.None, GridTickTypes.All);
		}

		void mDynArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
            if (e.PropertyName == "Target" || e.PropertyName == "Alarm")
            {
                UpdateAxisY();
            }
		}

		/// <summary>
		/// The dialog gets this same settings instance, so any property change raised on it arrives
		/// in graphparam_PropertyChanged.
		/// </summary>
		private void button_info_Click(object sender, RoutedEventArgs e)
		{
            FixGraphConfig wnd = new FixGraphConfig();
            wnd.Init(graphparam);

            wnd.Owner = LANROTEC.ControlLibrary.COMMON.GetWindow(this);
            wnd.ShowDialog();
		}

        private void button_save_Click(object sender, RoutedEventArgs e)
		{
            mFixGraphManager.PreSave();
            Window_SaveDatas wnd = new Window_SaveDatas();
            wnd.Init(mFixGraphManager);
            wnd.ShowDialog();
		}

        /// <summary>
        /// First layout of both axes and the X title; after this, only the change handlers update
        /// them.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateXRange();
            UpdateAxisY();
            UpdateDataCalRange();
        }

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyname)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, 
                    new PropertyChangedEventArgs(propertyname));
            }
        }

        #endregion

        bool hasAnalyze = false;
        /// <summary>
        /// Bound by button_analyze, whose DataContext is this page; Init resets it, and the event
        /// fires only on a real change.
        /// </summary>
        public bool HasAnalyze
        {
            get { return hasAnalyze; }
            set
            {
                if (this.hasAnalyze != value)
                {
                    this.hasAnalyze = value;
                    NotifyPropertyChanged("HasAnalyze");
                }
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void button_pause_Click(object sender, RoutedEventArgs e)
        {
            mFixGraphManager.IsPaused = !mFixGraphManager.IsPaused;
        }


        private void button_analyze_Click(object sender, RoutedEventArgs e)
        {
        }
	}
}
