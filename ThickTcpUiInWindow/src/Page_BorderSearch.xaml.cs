/*
 * Shows scanned AD data in a WinForms chart with detected forward and backward border points and
 * sensor-width bands, and lets the user apply the border search settings. Init creates the two
 * services, connects them to the server and hooks their change events. Those events then schedule
 * UpdateDatas and UpdateBorder through PollModule, or repaint the chart directly. Chart1_PrePaint
 * draws a red threshold line on every area repaint from TempAD and TempRange. Both
 * UpdateBorder_pos and UpdateDatas turn array indices into pulse positions with PosOfGrid, so the
 * X axis, set to 0..PosLength by UpdateX, is in pulses throughout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LANROTEC.Thick.Base.Client;
using FObjBase;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;
using LANROTEC.ControlLibrary;
using System.ComponentModel;
using Misc;

namespace ThickTcpUiInWindow
{
    public partial class Page_BorderSearch : Page
    {
        /// <summary>
        /// Supplies the AD data array, both border ranges, SensorWidth, TempAD/TempRange and Apply;
        /// also the page's DataContext.
        /// </summary>
        BorderSearchService mBorderSearchService;
        /// <summary>
        /// Supplies PosLength for the X axis range and PosOfGrid, the pulse spacing between
        /// consecutive data samples.
        /// </summary>
        InitParamService mInitParamService;

        public Page_BorderSearch()
        {
            InitializeComponent();

            // Builds the chart area, legend and the three series in code; the later update methods
            // look series up by the names given here.
            InitializeChart();
        }

        private void InitializeChart()
        {
            //Data
            ChartArea chartArea1 = new ChartArea();
            Legend legend1 = new Legend();

            chartArea1.Name = "chartArea1";

            //X
            chartArea1.AxisX.IsLabelAutoFit = false;
            chartArea1.AxisX.LabelStyle.Font = new Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            chartArea1.AxisX.LineColor = Color.FromArgb(64, 64, 64, 64);
            chartArea1.AxisX.MajorGrid.LineColor = Color.FromArgb(64, 64, 64, 64);
            chartArea1.AxisX.Title = "位置(脉冲)";

            //Y
            chartArea1.AxisY.IsLabelAutoFit = false;
            chartArea1.AxisY.LabelStyle.Font = new Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            chartArea1.AxisY.LineColor = Color.FromArgb(64, 64, 64, 64);
            chartArea1.AxisY.MajorGrid.LineColor = Color.FromArgb(64, 64, 64, 64);
            chartArea1.AxisY.Title = "AD值";


            chartArea1.BackColor = Color.FromArgb(64, 165, 191, 228);
            chartArea1.BackSecondaryColor = Color.White;
            chartArea1.BackGradientStyle = GradientStyle.TopBottom;
            chartArea1.BorderColor = Color.FromArgb(64, 64, 64, 64);
            chartArea1.BorderDashStyle = ChartDashStyle.Solid;
            chartArea1.CursorX.IsUserEnabled = true;
            chartArea1.CursorX.IsUserSelectionEnabled = true;
            chartArea1.CursorX.SelectionColor = System.Drawing.SystemColors.Highlight;
            chartArea1.CursorY.IsUserEnabled = true;
            chartArea1.CursorY.IsUserSelectionEnabled = true;
            chartArea1.CursorY.SelectionColor = System.Drawing.SystemColors.Highlight;
            chartArea1.Position.Auto = true;

            chartArea1.ShadowColor = Color.Transparent;

            chart1.ChartAreas.Add(chartArea1);

            legend1.Name = "legend1";
            legend1.Docking = Docking.Right;
            legend1.Alignment = StringAlignment.Far;
            legend1.LegendStyle = LegendStyle.Column;
            legend1.IsDockedInsideChartArea = true;
            legend1.DockedToChartArea = chartArea1.Name;
            legend1.IsTextAutoFit = false;
            legend1.BackColor = Color.Transparent;
            legend1.Font = new Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            legend1.Position.Auto = true;

            chart1.Legends.Add(legend1);

            // The AD curve: one point per data sample, with X in pulses and Y as the AD value.
            Series series = new Series("series_datas")
            {
                BorderColor = Color.FromArgb(180, 26, 59, 105),
                BorderWidth = 2,
                ChartArea = chartArea1.Name,
                ChartType = SeriesChartType.Line,
                Color = Color.FromArgb(220, 65, 140, 240),
                LegendText = "AD数据",
                IsVisibleInLegend = true,
                XValueType = ChartValueType.Int32,
                YValueType = ChartValueType.Int32,
                ShadowColor = Color.Black,
                ShadowOffset = 2
            };

            // Holds at most two markers, the Begin and End of Border_Forw, placed on the curve's Y
            // values.
            Series series_border_forw = new Series("series_border_forw")
            {
                LegendText = "正向边界点",
                ChartArea = chartArea1.Name,
                ChartType = SeriesChartType.Point,
                Color = Color.Green,
                BorderColor = Color.DarkGreen,
                BorderWidth = 3,
                MarkerSize = 6,
                MarkerStyle = MarkerStyle.Circle,
                MarkerBorderColor = Color.DarkGreen,
                MarkerColor = Color.Green,
                ShadowColor = Color.Black,
                ShadowOffset = 2
            };

            Series series_border_backw = new Series("series_border_backw")
            {
                LegendText = "反向边界点",
                ChartArea = chartArea1.Name,
                ChartType = SeriesChartType.Point,
                Color = Color.Orange,
                BorderColor = Color.DarkOrange,
                BorderWidth = 3,
                MarkerSize = 6,
                MarkerStyle = MarkerStyle.Circle,
                MarkerBorderColor = Color.Orange,
                MarkerColor = Color.DarkOrange,
                ShadowColor = Color.Black,
                ShadowOffset = 2
            };

            chart1.Series.Add(series);
            chart1.Series.Add(series_border_forw);
            chart1.Series.Add(series_border_backw);

            chart1.Name = "chart1";
            chart1.Palette = ChartColorPalette.BrightPastel;
            chart1.PrePaint += new EventHandler<ChartPaintEventArgs>(Chart1_PrePaint);
        }

        /// <summary>
        /// Runs before each chart element is painted; only chart areas get the threshold line.
        /// </summary>
        void Chart1_PrePaint(object sender, ChartPaintEventArgs e)
        {
            if (e.ChartElement is ChartArea)
            {
                ChartArea area = (ChartArea)e.ChartElement;
                // Skip while the Y axis minimum is still NaN, since a value can't be mapped onto
                // an axis without a range.
                if (Double.IsNaN(area.AxisY.Minimum)) return;

                Pen tickPen = new Pen(System.Drawing.Color.Red, 2F);

                // Threshold drawn at TempAD minus TempRange, e.g. TempAD 2000 and TempRange 300
                // give a line at AD 1700.
                int temp_y1 = mBorderSearchService.TempAD - mBorderSearchService.TempRange;

                DrawYGridTick(e.ChartGraphics, tickPen, temp_y1);
            }
        }

        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            mBorderSearchService.Apply();

            try
            {
                // The message text comes from an application resource; an exception from the
                // lookup or the tip is swallowed, so the already-applied settings aren't affected.
                string str = Application.Current.FindResource("strApplySuccess") as string;
                Window_Tip.Show(str, null, TimeSpan.FromSeconds(2));
            }
            catch
            {

            }
        }

        /// <summary>
        /// Must run before the page is shown: every handler and update below reads the two services
        /// created here.
        /// </summary>
        public void Init(System.Net.IPEndPoint serverep)
        {
            mBorderSearchService = new BorderSearchService();
            mInitParamService = new InitParamService();

            // Links both services to the server object system by their IDs, so their properties
            // reflect the remote values.
            FObjSys.Current.Connect_to_Another_OBJSys(serverep,
                mBorderSearchService.ID, mInitParamService.ID);

            this.DataContext = mBorderSearchService;

            // grid_null binds to the init-param service instead of the page's border-search
            // DataContext.
            grid_null.DataContext = mInitParamService;

            mBorderSearchService.PropertyChanged += new PropertyChangedEventHandler(MBorderSearchService_PropertyChanged);
            
            // A change inside either border range re-plots only the border markers, not the AD
            // curve.
            mBorderSearchService.Border_Forw.PropertyChanged += (s, e) =>
                {
                    PollModule.Current.Poll_JustOnce(UpdateBorder, this, MARKNO_UPDATE_BORDER); 
                };

            mBorderSearchService.Border_Backw.PropertyChanged += (s, e) =>
                {
                    PollModule.Current.Poll_JustOnce(UpdateBorder, this, MARKNO_UPDATE_BORDER);
                };


            mInitParamService.PropertyChanged += new PropertyChangedEventHandler(MInitParamService_PropertyChanged);

            // Set the X range once now; later PosLength changes reach UpdateX through
            // MInitParamService_PropertyChanged.
            UpdateX();
        }

        void MInitParamService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "PosLength")
            {
                UpdateX();
            }
        }

        /// <summary>
        /// Mark numbers passed to PollModule with this page, keeping the border and data redraw
        /// requests separate from each other.
        /// </summary>
        const int MARKNO_UPDATE_BORDER = 0;
        const int MARKNO_UPDATE_DATAS = 1;

        void MBorderSearchService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Datas")
            {
                // New data moves the curve, and the border markers take their Y from the data, so
                // both are refreshed.
                PollModule.Current.Poll_JustOnce(UpdateDatas, this, MARKNO_UPDATE_DATAS);
                PollModule.Current.Poll_JustOnce(UpdateBorder, this, MARKNO_UPDATE_BORDER);
            }
            else if (e.PropertyName == "TempAD" || e.PropertyName == "TempRange")
            {
                // Threshold inputs only affect the PrePaint line, so a repaint is enough.
                chart1.Invalidate();
            }
        }


        /// <summary>
        /// Draws a horizontal line across the full X range at AD value y; values outside the
        /// current Y axis range are not drawn.
        /// </summary>
        private void DrawYGridTick(ChartGraphics cg, Pen pen, double y)
        {
            ChartArea area = chart1.ChartAreas[0];

            if (y > area.AxisY.Maximum || y < area.AxisY.Minimum)
                return;
            
            var g = cg.Graphics;

            // GetPositionFromAxis returns relative chart coordinates (0–100), which
            // GetAbsolutePoint below converts to pixels for GDI+ drawing.
            double y_pos = cg.GetPositionFromAxis(area.Name, AxisName.Y, y);

            double x_pos_begin = cg.GetPositionFromAxis(area.Name, AxisName.X, area.AxisX.Minimum);
            double x_pos_end = cg.GetPositionFromAxis(area.Name, AxisName.X, area.AxisX.Maximum);

            PointF[] pts = new PointF[2];

            pts[0].X = (float)x_pos_begin;
            pts[1].X = (float)x_pos_end;
            pts[0].Y = pts[1].Y = (float)y_pos;


            pts[0] = cg.GetAbsolutePoint(pts[0]);
            pts[1] = cg.GetAbsolutePoint(pts[1]);

            g.DrawLine(pen, pts[0], pts[1]);
        }

        private void UpdateX()
        {
            chart1.ChartAreas[0].AxisX.Minimum = 0;
            chart1.ChartAreas[0].AxisX.Maximum = mInitParamService.PosLength;
        }

        /// <summary>
        /// Rebuilds the AD curve from scratch; a null array leaves it empty because the points are
        /// cleared first.
        /// </summary>
        private void UpdateDatas()
        {
            int[] datas = mBorderSearchService.Datas;
            Series series = chart1.Series["series_datas"];

            series.Points.Clear();

            if (datas == null)
                return;

            int pos_of_grid = mInitParamService.PosOfGrid;

            for (int i = 0; i < datas.Length; i++)
            {
                    // Sample i sits at pulse i × PosOfGrid, e.g. grid 10 puts index 3 at X 30.
                    series.Points.AddXY(i * pos_of_grid, datas[i]);
                    if(!MyBase.ISVALIDATA(datas[i]))
                    {
                        // Points failing ISVALIDATA are marked empty, so the line shows a gap
                        // there rather than plotting the raw value.
                        series.Points[i].IsEmpty = true;
                    }
            }

            UpdateY();
        }

        /// <summary>
        /// Adds a marker at pulse pos, taking Y from the sample that covers it; returns false and
        /// adds nothing when there is no data, the index is out of range, or the sample is invalid.
        /// </summary>
        private bool UpdateBorder_pos(Series series, int pos)
        {
            int[] datas = mBorderSearchService.Datas;
            if (datas == null)
                return false;

            int pos_of_grid = mInitParamService.PosOfGrid;
            // Integer division maps a pulse back to its sample, e.g. pos 455 with grid 10 gives
            // index 45.
            int index = pos / pos_of_grid;
            if (index < 0)
                return false;

            if (index >= datas.Length)
                return false;

            int data = datas[index];
            if (!MyBase.ISVALIDATA(data))
                return false;

            series.Points.AddXY(pos, data);

            return true;
        }

        /// <summary>
        /// Begin is plotted first; if it can't be placed the End is skipped, but a failed End still
        /// leaves the Begin marker shown.
        /// </summary>
        private void UpdateBorder(Series series, Range border)
        {
            series.Points.Clear();

            if (!border.IsValid)
                return;

            if (!UpdateBorder_pos(series, border.Begin))
                return;

            if (!UpdateBorder_pos(series, border.End))
            {
                //不强制更新数据点
            }
        }

        private void UpdateBorder()
        {
            UpdateBorder(chart1.Series["series_border_forw"], mBorderSearchService.Border_Forw);
            UpdateBorder(chart1.Series["series_border_backw"], mBorderSearchService.Border_Backw);

            // The sensor bands depend on Border_Forw, so they are rebuilt together with the
            // markers.
            UpdateSensorWidth();
        }

        /// <summary>
        /// Shades two SensorWidth-wide bands inside the forward border only, one starting at Begin
        /// and one ending at End; Border_Backw is not used.
        /// </summary>
        private void UpdateSensorWidth()
        {
            StripLinesCollection stripLines = chart1.ChartAreas[0].AxisX.StripLines;

            stripLines.Clear();

            if (!mBorderSearchService.Border_Forw.IsValid)
                return;

            {
                StripLine stripLine = new StripLine();
                stripLine.BackColor = Color.FromArgb(64, Color.Green);
                // Interval 0 makes each strip line a single band instead of a repeating pattern.
                stripLine.Interval = 0;
                stripLine.IntervalOffset = mBorderSearchService.Border_Forw.Begin;
                stripLine.StripWidth = mBorderSearchService.SensorWidth;
                stripLines.Add(stripLine);
            }

            {
                StripLine stripLine = new StripLine();
                stripLine.BackColor = Color.FromArgb(64, Color.Green);
                stripLine.Interval = 0;
                // The second band ends exactly at End, e.g. Begin 1000, End 5000, SensorWidth 200
                // gives bands 1000–1200 and 4800–5000.
                stripLine.IntervalOffset = mBorderSearchService.Border_Forw.End - mBorderSearchService.SensorWidth;
                stripLine.StripWidth = mBorderSearchService.SensorWidth;
                stripLines.Add(stripLine);
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Releases both services created by Init.
            mBorderSearchService.Dispose();
            mInitParamService.Dispose();
        }
    }
}
