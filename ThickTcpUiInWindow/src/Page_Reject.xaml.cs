/*
 * Shows a page that plots three integer data arrays from a RejectService (filtered, after-reject
 * and change values) on a Windows Forms chart, and lets the user apply or save the reject
 * settings. Init creates a RejectService and an InitParamService, connects each to the server
 * endpoint by its ID, binds them as data contexts and subscribes to their PropertyChanged events.
 * Those handlers then rebind a series, move a threshold strip line or rescale the X axes. Stored
 * int values are divided by 100 for display, and entries failing Misc.MyBase.ISVALIDATA become
 * gaps. Saving copies the service arrays into RejectSaveManager, which writes them to a GB2312 CSV
 * file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using LANROTEC.Thick.Base.Client;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;
using System.Net;
using LANROTEC.ControlLibrary;
using System.Timers;

namespace ThickTcpUiInWindow
{
    public partial class Page_Reject : Page
    {
        #region Fields
        /// <summary>
        /// 剔除服务
        /// </summary>
        private RejectService mRejectService;
        /// <summary>
        /// 初始化参数服务
        /// </summary>
        private InitParamService mInitParamService;
        #endregion

        #region Ctor
        public Page_Reject()
        {
            // InitializeComponent creates chart1, so the chart can only be configured after it;
            // the series and axes built next must exist before Init triggers strip line and data
            // updates.
            InitializeComponent();

            InitializeChart();
        }

        /// <summary>
        /// 初始化图表
        /// </summary>
        private void InitializeChart()
        {
            // Builds one chart area, one legend and three line series in code; the series names
            // set below are the keys mRejectService_PropertyChanged uses to look them up, so they
            // must stay in step.
            ChartArea chartArea1 = new ChartArea();
            Legend legend1 = new Legend();
            Series OrgThicks = new Series();
            Series CurrThicks = new Series();
            Series Sigma = new Series();
            //
            // chartArea1
            //
            chartArea1.Area3DStyle.IsClustered = true;
            chartArea1.Area3DStyle.Perspective = 10;
            chartArea1.Area3DStyle.IsRightAngleAxes = false;
            chartArea1.Area3DStyle.WallWidth = 0;
            chartArea1.Area3DStyle.Inclination = 15;
            chartArea1.Area3DStyle.Rotation = 10;
            // Label auto-fit is off so the axis labels keep the fixed font set on the next line
            // instead of being resized.
            chartArea1.AxisX.IsLabelAutoFit = false;
            chartArea1.AxisX.LabelStyle.Font = new Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            chartArea1.AxisX.LineColor = Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.AxisX.MajorGrid.LineColor = Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.AxisX.Title = "位置(脉冲)";
            chartArea1.AxisY.IsLabelAutoFit = false;
            chartArea1.AxisY.LabelStyle.Font = new Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            chartArea1.AxisY.LineColor = Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.AxisY.MajorGrid.LineColor = Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.AxisY2.IsLabelAutoFit = false;
            chartArea1.AxisY2.LabelStyle.Font = new Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            chartArea1.AxisY2.LineColor = Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.AxisY2.MajorGrid.LineColor = Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.AxisY2.Title = "剔除系数 / 变化量";
            // The plot background runs as a top-to-bottom gradient from this translucent blue to
            // BackSecondaryColor.
            chartArea1.BackColor = Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(165)))), ((int)(((byte)(191)))), ((int)(((byte)(228)))));
            chartArea1.BackSecondaryColor = Color.White;
            chartArea1.BackGradientStyle = GradientStyle.TopBottom;
            chartArea1.BorderColor = Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            chartArea1.BorderDashStyle = ChartDashStyle.Solid;
            // User cursors and range selection are enabled on both axes so the user can mark
            // positions and spans on the plot.
            chartArea1.CursorX.IsUserEnabled = true;
            chartArea1.CursorX.IsUserSelectionEnabled = true;
            chartArea1.CursorX.SelectionColor = System.Drawing.SystemColors.Highlight;
            chartArea1.CursorY.IsUserEnabled = true;
            chartArea1.CursorY.IsUserSelectionEnabled = true;
            chartArea1.CursorY.SelectionColor = System.Drawing.SystemColors.Highlight;
            chartArea1.Name = "chartArea1";
            chartArea1.Position.Auto = true;
            chartArea1.ShadowColor = Color.Transparent;
            this.chart1.ChartAreas.Add(chartArea1);
            //
            // legend1
            //
            legend1.Alignment = System.Drawing.StringAlignment.Near;
            legend1.IsTextAutoFit = false;
            legend1.BackColor = Color.Transparent;
            legend1.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Right;
            // The legend is drawn inside the chart area, docked to its right edge, with entries
            // laid out in a row.
            legend1.IsDockedInsideChartArea = true;
            legend1.DockedToChartArea = chartArea1.Name;
            legend1.Font = new Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            legend1.LegendStyle = System.Windows.Forms.DataVisualization.Charting.LegendStyle.Row;
            legend1.Name = "Default";
            legend1.Position.Auto = true;
            this.chart1.Legends.Add(legend1);
            //
            // OrgThicks
            //
            OrgThicks.BorderColor = Color.FromArgb(((int)(((byte)(180)))), ((int)(((byte)(26)))), ((int)(((byte)(59)))), ((int)(((byte)(105)))));
            OrgThicks.BorderWidth = 2;
            // Each series is tied to the chart area by its Name, so renaming chartArea1 needs no
            // other change here.
            OrgThicks.ChartArea = chartArea1.Name;
            OrgThicks.ChartType = SeriesChartType.Line;
            OrgThicks.Color = Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(65)))), ((int)(((byte)(140)))), ((int)(((byte)(240)))));
            OrgThicks.Name = "OrgThicks";
            OrgThicks.LegendText = "原始数据";
            OrgThicks.XValueType = ChartValueType.Int32;
            OrgThicks.YValueType = ChartValueType.Double;
            OrgThicks.ShadowColor = Color.Black;
            OrgThicks.ShadowOffset = 2;
            //
            // CurrThicks
            //
            CurrThicks.BorderColor = Color.Red;
            CurrThicks.BorderWidth = 2;
            CurrThicks.ChartArea = chartArea1.Name;
            CurrThicks.ChartType = SeriesChartType.Line;
            CurrThicks.Color = Color.HotPink;
            CurrThicks.Name = "CurrThicks";
            CurrThicks.LegendText = "剔除后";
            CurrThicks.XValueType = ChartValueType.Int32;
            CurrThicks.YValueType = ChartValueType.Double;
            CurrThicks.ShadowColor = Color.Black;
            CurrThicks.ShadowOffset = 2;
            //
            // Sigma
            //
            Sigma.BorderColor = Color.DarkSeaGreen;
            Sigma.BorderWidth = 2;
            Sigma.ChartArea = chartArea1.Name;
            Sigma.ChartType = SeriesChartType.Line;
            Sigma.Color = Color.DarkSeaGreen;
            Sigma.Name = "Sigma";
            Sigma.LegendText = "变化量";
            Sigma.XValueType = ChartValueType.Int32;
            Sigma.YValueType = ChartValueType.Double;
            // Only the change series is plotted against the secondary Y axis, titled above, so it
            // gets its own scale instead of sharing the primary Y axis.
            Sigma.YAxisType = AxisType.Secondary;
            Sigma.ShadowColor = Color.Black;
            Sigma.ShadowOffset = 2;
            //
            // chart1
            //
            this.chart1.Series.Add(OrgThicks);
            this.chart1.Series.Add(CurrThicks);
            this.chart1.Series.Add(Sigma);
            this.chart1.Name = "chart1";
            this.chart1.Palette = ChartColorPalette.BrightPastel;
        }

        /// <summary>
        /// 条形线Y
        /// </summary>
        private void UpdateStripLineY()
        {
            StripLine stripLine = new StripLine();
            stripLine.Interval = 0;
            // Interval 0 draws a single line rather than a repeating band, placed at Target *
            // ThresholdRatio / 100; for example Target 50 and ThresholdRatio 80 put it at 40 on
            // the primary Y axis.
            stripLine.IntervalOffset = mRejectService.Target * mRejectService.ThresholdRatio / 100.0;
            stripLine.BorderColor = Color.Red;
            stripLine.StripWidth = 0.1;
            stripLine.BackColor = Color.Red;
            // Clearing first keeps exactly one threshold line when this runs again after Target or
            // ThresholdRatio changes.
            this.chart1.ChartAreas[0].AxisY.StripLines.Clear();
            this.chart1.ChartAreas[0].AxisY.StripLines.Add(stripLine);
        }

        /// <summary>
        /// 条形线Y2
        /// </summary>
        private void UpdateStripLineY2()
        {
            StripLine stripLine = new StripLine();
            stripLine.Interval = 0;
            // Uses the same divide-by-100 scaling as the Sigma series data, so Sigma 250 puts the
            // line at 2.5 on the secondary Y axis.
            stripLine.IntervalOffset = mRejectService.Sigma / 100.0;
            stripLine.BorderColor = Color.Orange;
            stripLine.StripWidth = 0.01;
            stripLine.BackColor = Color.Orange;
            this.chart1.ChartAreas[0].AxisY2.StripLines.Clear();
            this.chart1.ChartAreas[0].AxisY2.StripLines.Add(stripLine);
        }

        /// <summary>
        /// 数据绑定 - 整体
        /// </summary>
        private void DataBindAll(Series series, int[] grid, int posOfGrid)
        {
            // Rebuilds the series from scratch: point j goes at X = j * posOfGrid with Y = grid[j]
            // / 100, e.g. posOfGrid 20 and grid[3] = 1234 give the point (60, 12.34).
            series.Points.Clear();
            for (int j = 0; j < grid.Length; j++)
            {
                series.Points.AddXY(j * posOfGrid, grid[j] / 100.0);
                // Invalid entries are still added so indexes and X spacing stay aligned, but they
                // are marked empty so the line shows a gap; since points were cleared and one is
                // added per pass, Points[j] is the point just added.
                if (!Misc.MyBase.ISVALIDATA(grid[j]))
                {
                    series.Points[j].IsEmpty = true;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// 初始化 - 连接服务
        /// </summary>
        public void Init(IPEndPoint serverep)
        {
            // Each service is connected to the server by its own ID before it is used as a data
            // context for bindings.
            this.mRejectService = new RejectService();
            FObjBase.FObjSys.Current.Connect_to_Another_OBJSys(serverep, new uint[] { this.mRejectService.ID });
            this.mInitParamService = new InitParamService();
            FObjBase.FObjSys.Current.Connect_to_Another_OBJSys(serverep, new uint[] { this.mInitParamService.ID });
            this.DataContext = mRejectService;
            this.grid_null.DataContext = mInitParamService;

            // The reject handler is attached before the initial strip line and axis updates, which
            // read the values the services hold now; later changes reach the chart only through
            // the handlers.
            this.mRejectService.PropertyChanged += new PropertyChangedEventHandler(mRejectService_PropertyChanged);
            UpdateStripLineY();
            UpdateStripLineY2();
            UpdateX();
            // Subscribed after the first UpdateX, so later PosLength or Encoder1_mmpp changes
            // rescale the axes.
            this.mInitParamService.PropertyChanged += new PropertyChangedEventHandler(mInitParamService_PropertyChanged);
        }

        /// <summary>
        /// 更新X坐标
        /// </summary>
        private void UpdateX()
        {
            // The primary X axis spans 0 to PosLength pulses, the same pulse units as the point X
            // values; AxisX2 spans that length multiplied by Encoder1_mmpp, e.g. PosLength 8000
            // and Encoder1_mmpp 0.1 give 0 to 800.
            this.chart1.ChartAreas[0].AxisX.Minimum = 0;
            this.chart1.ChartAreas[0].AxisX.Maximum = mInitParamService.PosLength;
            this.chart1.ChartAreas[0].AxisX2.Minimum = 0;
            this.chart1.ChartAreas[0].AxisX2.Maximum = (mInitParamService.Encoder1_mmpp * mInitParamService.PosLength);
        }

        /// <summary>
        /// X属性更改 - 宽度在线带宽发生改变
        /// </summary>
        void mInitParamService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two properties affect the axis ranges; other property changes are
            // ignored.
            if (e.PropertyName == "PosLength" || e.PropertyName == "Encoder1_mmpp")
            {
                UpdateX();
            }
        }

        /// <summary>
        /// 页面加载时
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 绘制边界
        /// </summary>
        /// <param name="series"></param>
        /// <param name="pos"></param>
        private void DrawBorder(Series series, int pos)
        {
            // Adds a single point for pulse position pos taken from the filtered data; it returns
            // without change when no filtered data has arrived.
            if (mRejectService.FilterDatas == null)
            {
                return;
            }
            int posOfGrid = mRejectService.PosOfGrid;
            // Integer division maps a position to its grid cell, e.g. pos 1050 with PosOfGrid 100
            // gives cell 10; positions past the last cell add nothing.
            int i = pos / posOfGrid;
            if (i < mRejectService.FilterDatas.Count())
            {
                int thick = mRejectService.FilterDatas[i];
                if (Misc.MyBase.ISVALIDATA(thick))
                {
                    // The point keeps X = pos itself rather than the cell start, and invalid
                    // thickness values add no point.
                    series.Points.AddXY(pos, thick / 100.0);
                }
            }
        }

        /// <summary>
        /// 剔除服务属性更改
        /// </summary>
        void mRejectService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FilterDatas")
            {
                // Each data array feeds its own series, found by the names set in InitializeChart,
                // and the current PosOfGrid sets the X spacing.
                DataBindAll(this.chart1.Series["OrgThicks"], this.mRejectService.FilterDatas, mRejectService.PosOfGrid);
            }
            else if (e.PropertyName == "RejectDatas")
            {
                DataBindAll(this.chart1.Series["CurrThicks"], this.mRejectService.RejectDatas, mRejectService.PosOfGrid);
            }
            else if (e.PropertyName == "SigmaDatas")
            {
                DataBindAll(this.chart1.Series["Sigma"], this.mRejectService.SigmaDatas, mRejectService.PosOfGrid);
            }
            else if (e.PropertyName == "Target" || e.PropertyName == "ThresholdRatio")
            {
                UpdateStripLineY();
            }
            else if (e.PropertyName == "Sigma")
            {
                UpdateStripLineY2();
            }
        }
        /// <summary>
        /// 页面卸载时
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Releases both services created by Init; this relies on Init having run before the
            // page unloads.
            mRejectService.Dispose();
            mInitParamService.Dispose();
        }


        #endregion

        #region 属性更改

        /// <summary>
        /// 属性更改触发事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 属性更改触发方法
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            // The event is raised for the page itself and only when a handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region 按钮事件
        /// <summary>
        /// 应用
        /// </summary>
        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            // The tip appears for two seconds after Apply returns.
            mRejectService.Apply();
            Window_Tip.Show("应用成功", null, TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// 保存
        /// </summary>
        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            // The manager is bound to the service and PreSave is called before the dialog opens;
            // owning the dialog by this page's window keeps it in front of that window while it
            // runs modally.
            RejectSaveManager manager = new RejectSaveManager();
            manager.Init(mRejectService);
            manager.PreSave();
            Window_SaveDatas windowSave = new Window_SaveDatas();
            windowSave.Init(manager);
            windowSave.Owner = COMMON.GetWindow(this);
            windowSave.ShowDialog();
        }
        #endregion
    }

    /// <summary>
    /// 保存管理
    /// </summary>
    public class RejectSaveManager : SaveManager
    {
        #region Fields
        /// <summary>
        /// 剔除服务
        /// </summary>
        private RejectService mRejectService;

        /// <summary>
        /// Copies filled by Backup, so Output writes the data as it was at backup time even if the
        /// service's arrays change later.
        /// </summary>
        private int[] FilterDatas;
        private int[] SigmaDatas;
        private int[] RejectDatas;
        private int posOfGrid;
        #endregion

        #region Methods
        /// <summary>
        /// 初始化（绑定剔除服务）
        /// </summary>
        /// <param name="reject"></param>
        public void Init(RejectService reject)
        {
            // Only the reference is stored; Backup reads the arrays from it, so Init must be
            // called first.
            this.mRejectService = reject;
        }

        /// <summary>
        /// 输出（滤波数据、变化量、剔除后厚度）
        /// </summary>
        protected override void Output()
        {
            // Writes a CSV file in GB2312 encoding, overwriting any existing file since append is
            // false.
            string path = SavePath;
            try
            {
                using (StreamWriter mstream = new StreamWriter(path, false, Encoding.GetEncoding("GB2312")))
                {
                    mstream.WriteLine("位置(脉冲),滤波数据,sigma,剔除后");
                    // The row count follows FilterDatas; the sigma and reject arrays are read at
                    // the same index i.
                    for (int i = 0; i < FilterDatas.Count(); i++)
                    {
                        // Each row starts with the pulse position i * posOfGrid, e.g. row 5 with
                        // posOfGrid 20 gives 100.
                        mstream.Write((i * posOfGrid).ToString());
                        mstream.Write(",");
                        // An invalid value leaves its cell empty, but the separating commas are
                        // still written so the columns stay aligned.
                        if (Misc.MyBase.ISVALIDATA(FilterDatas[i]))
                        {
                            // Values are divided by 100 and formatted with one decimal, e.g. 1234
                            // becomes 12.34 and is written as 12.3.
                            mstream.Write((FilterDatas[i] / 100.0).ToString("N1"));
                        }
                        mstream.Write(",");
                        if (Misc.MyBase.ISVALIDATA(SigmaDatas[i]))
                        {
                            mstream.Write((SigmaDatas[i] / 100.0).ToString("N1"));
                        }
                        mstream.Write(",");
                        if (Misc.MyBase.ISVALIDATA(RejectDatas[i]))
                        {
                            mstream.Write((RejectDatas[i] / 100.0).ToString("N1"));
                        }
                        mstream.WriteLine();
                    }
                    mstream.Flush();
                    mstream.Close();
                }
                // Success is reported through Return(true); any exception while opening or writing
                // the file reports Return(false) instead of propagating.
                Return(true);
            }
            catch (Exception)
            {
                Return(false);
            }
        }

        /// <summary>
        /// 备份
        /// </summary>
        /// <returns></returns>
        protected override bool Backup()
        {
            // Returns false and leaves the copies unchanged when any of the three arrays is
            // missing.
            if (this.mRejectService.FilterDatas == null || this.mRejectService.SigmaDatas == null
                || this.mRejectService.RejectDatas == null)
            {
                return false;
            }
            // Clone gives new int arrays holding the same values, so later changes to the
            // service's arrays do not reach these copies.
            FilterDatas = this.mRejectService.FilterDatas.Clone() as int[];
            SigmaDatas = this.mRejectService.SigmaDatas.Clone() as int[];
            RejectDatas = this.mRejectService.RejectDatas.Clone() as int[];
            // posOfGrid is captured together with the arrays so the positions written by Output
            // match the copied data.
            posOfGrid = this.mRejectService.PosOfGrid;
            return true;
        }
        #endregion
    }
}
