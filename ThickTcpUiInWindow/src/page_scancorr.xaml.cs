/*
 * Shows the scan correction data of two groups: forward and backward readings on a WinForms chart,
 * the result grid, and a shaded valid range. The constructor builds the chart. Init then creates
 * the services and connects them to the server, and it must run before the page loads, since
 * Page_Loaded and every handler use mScanCorrService. Changing GroupIndex rebinds the grid and
 * redraws the chart through the page's own PropertyChanged event. Changes in a group's data redraw
 * only the group on show, and changes to ValidBegin or ValidEnd redraw the shaded strip. The
 * buttons send Start, Clear and Smooth for the selected group, and Apply without one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LANROTEC.Thick.Base;
using Misc;
using System.Windows.Forms.DataVisualization.Charting;
using LANROTEC.Thick.Base.Client;
using LANROTEC.Thick.Base.IService;
using System.Windows.Media;
using System.Net;
using System.ComponentModel;

namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Interaction logic for Page_ScanCorr.xaml
    /// </summary>
    public partial class Page_ScanCorr : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Null until Init creates it. It is bound as the page DataContext on load and disposed on
        /// unload.
        /// </summary>
        public LANROTEC.Thick.Base.Client.ScanCorrService   mScanCorrService = null;
        /// <summary>
        /// Created and connected in Init, then bound to grid_null when the page loads.
        /// </summary>
        InitParamService mInitParamService;  
        int _groupindex=0;

        /// <summary>
        /// Selects the group that is shown and the one passed to Start, Clear and Smooth. In the
        /// rebinding handler, 0 picks Group0 and every other value picks Group1.
        /// </summary>
        public int GroupIndex
        {
            get { return _groupindex; }
            set 
            {
                // Reassigning the same value raises nothing, which is why Page_Loaded raises the
                // change itself.
                if (_groupindex == value)
                    return;
                _groupindex = value;
                NotifyPropertyChanged("GroupIndex");
            }
        }

        public Page_ScanCorr()
        {
            // chart1 is assigned by InitializeComponent, so the chart setup below has to run after
            // it.
            InitializeComponent();
            //chart group
            InitializeComponent2();

            // The page listens to its own event, so each GroupIndex change, from the buttons or
            // from Page_Loaded, rebinds the result grid and redraws the chart.
            this.PropertyChanged += new PropertyChangedEventHandler(Page_scancorr_PropertyChanged);

            //绑定组别
            stackpanel_groupindex.DataContext = this;

        }

        /// <summary>
        /// Rebinds grid_result to the selected group and redraws the chart from that group's data.
        /// </summary>
        void Page_scancorr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GroupIndex")
            {
                //数据绑定
                if (GroupIndex == 0)
                {
                    grid_result.DataContext = mScanCorrService.Group0;
                    DataBindAll(chart1, mScanCorrService.Group0);
                }
                else
                {
                    grid_result.DataContext = mScanCorrService.Group1;
                    DataBindAll(chart1, mScanCorrService.Group1);
                }
            }
        }      

        /// <summary>
        /// Builds one chart area, one legend and two line series on the given chart. DataBindAll
        /// fills the series by index, forward data into Series[0] and backward data into Series[1],
        /// so the order of the two Add calls matters.
        /// </summary>
        void InitializeComponent_chart2(Chart Chart1)
        {
            ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            Legend legend1 = new Legend();
            Series series1 = new Series();
            Series series2 = new Series();
            Chart1.BackColor= System.Drawing.Color.Transparent;
            chartArea1.Area3DStyle.Inclination = 15;
            chartArea1.Area3DStyle.IsClustered = true;
            chartArea1.Area3DStyle.IsRightAngleAxes = false;
            chartArea1.Area3DStyle.Perspective = 10;
            chartArea1.Area3DStyle.Rotation = 10;
            chartArea1.Area3DStyle.WallWidth = 0;
            chartArea1.AxisX.IsLabelAutoFit = false;
            chartArea1.AxisX.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            chartArea1.AxisX.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.AxisX.ScrollBar.BackColor = System.Drawing.Color.AliceBlue;
            chartArea1.AxisX.ScrollBar.ButtonColor = System.Drawing.SystemColors.Control;
            chartArea1.AxisX.ScrollBar.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.AxisY.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            chartArea1.AxisY.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.AxisY.ScrollBar.BackColor = System.Drawing.Color.AliceBlue;
            chartArea1.AxisY.ScrollBar.ButtonColor = System.Drawing.SystemColors.Control;
            chartArea1.AxisY.ScrollBar.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(165)))), ((int)(((byte)(191)))), ((int)(((byte)(228)))));
            chartArea1.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.TopBottom;
            chartArea1.BackSecondaryColor = System.Drawing.Color.White;
            chartArea1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            // User cursors and selection on both axes let the operator mark ranges on the plot.
            chartArea1.CursorX.IsUserEnabled = true;
            chartArea1.CursorX.IsUserSelectionEnabled = true;
            chartArea1.CursorX.SelectionColor = System.Drawing.SystemColors.Highlight;
            chartArea1.CursorY.IsUserEnabled = true;
            chartArea1.CursorY.IsUserSelectionEnabled = true;
            chartArea1.CursorY.SelectionColor = System.Drawing.SystemColors.Highlight;
            // The inner plot position is fixed in percent of the area, leaving room at the left
            // for Y labels.
            chartArea1.InnerPlotPosition.Auto = false;
            chartArea1.InnerPlotPosition.Height = 75F;
            chartArea1.InnerPlotPosition.Width = 86.32634F;
            chartArea1.InnerPlotPosition.X = 11.21863F;
            chartArea1.InnerPlotPosition.Y = 3.96004F;
            // The area and the legend are both named "Default", and the series below refer to them
            // by that name.
            chartArea1.Name = "Default";
            // The area fills the whole chart, 0 to 100 percent in both directions.
            chartArea1.Position.Auto = false;
            chartArea1.Position.Height = 100F;
            chartArea1.Position.Width = 100F;
            chartArea1.Position.X = 0F;
            chartArea1.Position.Y = 0F;
            chartArea1.ShadowColor = System.Drawing.Color.Transparent;
            Chart1.ChartAreas.Add(chartArea1);
            legend1.BackColor = System.Drawing.Color.Transparent;
            legend1.Enabled = true ;
            legend1.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            legend1.IsTextAutoFit = false;
            legend1.Name = "Default";
            Chart1.Legends.Add(legend1);
            Chart1.Name = "Chart1";
            series1.BorderColor = System.Drawing.Color.DarkBlue;
            series1.BorderWidth = 3;
            series1.ChartArea = "Default";
            series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
            series1.Color = System.Drawing.Color.Blue;
            series1.Legend = "Default";
            series1.Name = "正向";
            series1.ShadowColor = System.Drawing.Color.Black;
            series1.ShadowOffset = 2;
            Chart1.Series.Add(series1);      
            series2.BorderColor = System.Drawing.Color.DarkRed;
            series2.BorderWidth = 3;
            series2.ChartArea = "Default";
            series2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
            series2.Color = System.Drawing.Color.Red;
            series2.Legend = "Default";
            series2.Name = "反向";
            series2.ShadowColor = System.Drawing.Color.Black;
            series2.ShadowOffset = 2;
            Chart1.Series.Add(series2);           
        }
        void InitializeComponent2()
        {
            InitializeComponent_chart2(chart1);
        }


        /// <summary>
        /// Creates the scan correction and init parameter services and connects each to the server
        /// endpoint by its ID. The group and service handlers are attached before the connection is
        /// made, so updates that follow the connection reach them. The page must get this call
        /// before it loads.
        /// </summary>
        public void Init(IPEndPoint serverep)
        {
            mScanCorrService = new ScanCorrService();
            mScanCorrService.Group0.PropertyChanged += new PropertyChangedEventHandler(Group0_PropertyChanged);
            mScanCorrService.Group1.PropertyChanged += new PropertyChangedEventHandler(Group1_PropertyChanged);
            mScanCorrService.PropertyChanged += new PropertyChangedEventHandler(mScanCorrService_PropertyChanged);

            // The service's ID ties this client object to its counterpart on the server at
            // serverep.
            FObjBase.FObjSys.Current.Connect_to_Another_OBJSys(serverep, mScanCorrService.ID);
            mInitParamService = new InitParamService();
            FObjBase.FObjSys.Current.Connect_to_Another_OBJSys(serverep, mInitParamService.ID);
            
        }



        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Page controls bind to the scan correction service, while grid_null binds to the init
            // parameter service.
            this.DataContext = mScanCorrService;
            grid_null.DataContext = mInitParamService;
            // Equal to the initial field value, so the setter raises no change; the change is
            // raised here so group 0 is bound now.
            GroupIndex = 0;
            NotifyPropertyChanged("GroupIndex");
            // Draws the valid-range strip from the current values, since no ValidBegin or ValidEnd
            // change may arrive after loading.
            validrange_update();
        }

        /// <summary>
        /// Group 1's data changed. The chart is redrawn only while group 1 is selected, so the
        /// chart is never overwritten by the hidden group.
        /// </summary>
        void Group1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ForwDatas" || e.PropertyName== "BackwDatas")
            {
                if (GroupIndex == 1)
                {
                    DataBindAll(chart1, mScanCorrService.Group1);                    
                }
            }
        }

        /// <summary>
        /// Group 0's data changed. The chart is redrawn only while GroupIndex is exactly 0.
        /// </summary>
        void Group0_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ForwDatas" || e.PropertyName == "BackwDatas")
            {
                if (GroupIndex == 0)
                {
                    DataBindAll(chart1, mScanCorrService.Group0);
                }
            }
        }

        /// <summary>
        /// Only ValidBegin and ValidEnd changes redraw the strip. Other service properties reach
        /// the UI through binding.
        /// </summary>
        void mScanCorrService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValidBegin"  ||e.PropertyName=="ValidEnd")
            {
                validrange_update();
            }                       
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // The service is created once in Init, so after this it stays disposed if the page is
            // shown again.
            mScanCorrService.Dispose();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// Plots a group. For both series, point i goes at x = i × PosOfGrid, so with PosOfGrid 10,
        /// index 3 lands at x 30. Readings that fail ISVALIDATA are still added, to keep the index
        /// and point in step, but marked empty so the line breaks there. The Y range spans the
        /// valid readings of both series together: forward {5, invalid, 9} and backward {7} give 5
        /// to 9. The X axis runs from 0 to PosLen.
        /// </summary>
        void DataBindAll(Chart chart,IScanCorrGroup group)
        {
            // With a spacing of zero or below, no positions can be computed. The method returns
            // before clearing, so the previous plot stays on screen.
            if(mScanCorrService.PosOfGrid<=0)
                return;           
            
            // Both series are emptied before refilling, so Points[i] below is the point just added
            // in the same pass.
            chart.Series[0].Points.Clear();
            chart.Series[1].Points.Clear();
            
            int maxval=MyBase.NULL_VALUE;
            int minval=MyBase.NULL_VALUE;
            for (int i = 0; i < group.ForwDatas.Count() ; i++)
            {
                int val = group.ForwDatas[i];
                int posidata = i * mScanCorrService.PosOfGrid;
                chart1.Series[0].Points.AddXY(posidata, val);
                if (!MyBase.ISVALIDATA(val))
                {
                    chart1.Series[0].Points[i].IsEmpty = true;
                }
                else
                {
                    // While maxval does not pass ISVALIDATA, as with its starting NULL_VALUE, the
                    // current valid reading seeds both bounds. After that the bounds only widen.
                    if (!MyBase.ISVALIDATA(maxval))
                    {
                        maxval = val;
                        minval = val;
                    }
                    if (maxval < val)
                        maxval = val;
                    if (minval > val)
                        minval = val;
                }
            }
            // The backward loop carries on with the bounds from the forward loop, so one Y range
            // fits both lines.
            for (int i = 0; i < group.BackwDatas.Count(); i++)
            {
                int val = group.BackwDatas[i];
                int posidata = i *mScanCorrService.PosOfGrid;
                chart1.Series[1].Points.AddXY(posidata, val);
                if (!MyBase.ISVALIDATA(val))
                {
                    chart1.Series[1].Points[i].IsEmpty = true;
                }
                else
                {
                    if (!MyBase.ISVALIDATA(maxval) )
                    {
                        maxval = val;
                        minval = val;
                    }
                    if (maxval < val)
                        maxval = val;
                    if (minval > val)
                        minval = val;
                }
            }

            // When every valid reading is equal, or none was found and both bounds still hold
            // NULL_VALUE, the Y axis keeps its earlier limits.
            if (maxval != minval)
            {
                chart1.ChartAreas[0].AxisY.Maximum = maxval;
                chart1.ChartAreas[0].AxisY.Minimum = minval;
            }
            chart1.ChartAreas[0].AxisX.Minimum = 0;
            // The X axis always covers the full length PosLen, whatever the number of points
            // plotted.
            chart1.ChartAreas[0].AxisX.Maximum = mScanCorrService.PosLen;
        }
        /// <summary>
        /// Redraws the valid range as a single shaded band on the X axis. It clears the old strip
        /// first, so only one band is ever shown. An interval of 0 draws the strip once instead of
        /// repeating it. The width counts both ends, so ValidBegin 100 and ValidEnd 199 give a
        /// width of 100.
        /// </summary>
        void validrange_update()
        {
            StripLinesCollection stripLines = chart1.ChartAreas[0].AxisX.StripLines;
            stripLines.Clear();
            StripLine stripLine = new StripLine();
            // Alpha 64 keeps the gray band see-through, so the lines stay visible over it.
            stripLine.BackColor =  System.Drawing.Color.FromArgb(64, 191, 191, 191); 
            stripLine.Interval = 0 ;
            stripLine.IntervalOffset = mScanCorrService.ValidBegin;
            stripLine.StripWidth = mScanCorrService.ValidEnd - mScanCorrService.ValidBegin + 1;
       
            stripLines.Add(stripLine);
        }
        private void button_start_click(object sender, RoutedEventArgs e)
        {
            // Start, Clear and Smooth act on the selected group only, while Apply below takes no
            // group.
            mScanCorrService.Start(GroupIndex);
        }

        private void button_clear_click(object sender, RoutedEventArgs e)
        {
            mScanCorrService.Clear(GroupIndex);
        }

        private void button_group0_click(object sender, RoutedEventArgs e)
        {
            // Setting the index triggers the rebind handler, unless group 0 is already selected.
            GroupIndex = 0;
        }

        private void button_group1_click(object sender, RoutedEventArgs e)
        {
            GroupIndex = 1;
        }

        private void button_smooth_click(object sender, RoutedEventArgs e)
        {
            mScanCorrService.Smooth(GroupIndex);
        }

        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            mScanCorrService.Apply();
        }
        

    }
}
