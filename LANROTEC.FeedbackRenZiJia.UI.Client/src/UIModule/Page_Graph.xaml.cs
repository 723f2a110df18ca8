/*
 * Shows per-channel heating data on a WinForms chart with two stacked areas inside a WPF page, and
 * turns button clicks into commands on the feedback, heat-cell and heat-buffer service clients.
 * The constructor builds the chart areas, legends and four named series. Init must run next,
 * because every handler and button reads the service fields it fills. Property-change events from
 * the services decide which series to rebuild, and each rebuild clears that series and re-adds its
 * points at X = index + 1. Moving the chart's X cursor sets SelectBoltNo, which the offset buttons
 * use as a 1-based position.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LANROTEC.FeedbackRenZiJia.Client;
using Misc;
using LANROTEC.ControlLibrary;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;
using System.Windows.Navigation;
using System.ComponentModel;

namespace LANROTEC.FeedbackRenZiJia.UI.Client.UIModule
{
    /// <summary>
    /// Interaction logic for Page_Graph.xaml
    /// </summary>
    public partial class Page_Graph : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Filled from SysParam.Current in Init. UpdateChartArea reads its layout values, so it
        /// must be assigned before that first call.
        /// </summary>
        public SysParam sysparam;
        /// <summary>
        /// These service clients stay null until Init copies them from TDGage.Current, so the
        /// binding methods and click handlers depend on Init having run.
        /// </summary>
        private FeedbackHeatServiceClient mFeedback;
        private HeatBufServiceClient mHeatBuf;
        private HeatCellServiceClient mHeatCell;
        /// <summary>
        /// Builds the chart only. No data source or service is attached until Init is called.
        /// </summary>
        public Page_Graph()
        {
            InitializeComponent();
            InitializeChart();
        }

        /// <summary>
        /// Set from the chart cursor's X value. button_add_click and button_sub_click subtract 1
        /// from it to get the index they pass to ModifyOffset. Assigning the current value again
        /// raises no PropertyChanged.
        /// </summary>
        public int SelectBoltNo
        {
            get { return m_selectboltno; }
            set
            {
                if (this.m_selectboltno == value)
                    return;
                this.m_selectboltno = value;
                NotifyPropertyChanged("SelectBoltNo");
            }
        }
        int m_selectboltno;

        /// <summary>
        /// Long-press helper attached to button_clear_h in Init. A completed long press clears the
        /// pre-heats, while button_clear_h_click handles the plain click.
        /// </summary>
        public LongPress lpress = new LongPress();
        /// <summary>
        /// Order matters here: sysparam is set before UpdateChartArea reads it, and the service
        /// fields are set before the subscriptions, the axis setup and the first Kp pass use them.
        /// </summary>
        public void Init(int id)
        {
            sysparam = SysParam.Current;
            UpdateChartArea();
            // Any SysParam property change re-applies the whole layout, not only changes to the
            // layout fields.
            sysparam.PropertyChanged += (s, e) =>
            {
                UpdateChartArea();
            };

            mFeedback = TDGage.Current.mFeedback;
            mHeatBuf = TDGage.Current.mHeatBuf;
            mHeatCell = TDGage.Current.mHeatCell;

            mFeedback.PropertyChanged += new PropertyChangedEventHandler(mFeedbackHeatService_PropertyChanged);
            mHeatCell.PropertyChanged += new PropertyChangedEventHandler(MHeatCell_PropertyChanged);
            mHeatBuf.PropertyChanged += new PropertyChangedEventHandler(MHeatBuf_PropertyChanged);

            // Seeds the X range from the current channel count, because the ChannelCnt handler
            // only reacts to later changes.
            UpdateAxisX(mFeedback.ChannelCnt);
            // Calls the heat-cell handler directly with a Kp event, so the secondary Y range is
            // computed once before any real Kp change arrives.
            MHeatCell_PropertyChanged(mFeedback, new PropertyChangedEventArgs("Kp"));

            // Bindings declared on the page resolve against the feedback client.
            this.DataContext = mFeedback;

            lpress.Init(button_clear_h);
            lpress.LongClick += (s, e) =>
            {
                mHeatCell.ClearPreHeats();
            };
            // The long-press grid binds to the helper itself rather than to the page's data
            // context.
            grid_longpress.DataContext = lpress;
        }

        /// <summary>
        /// 初始化图表
        /// </summary>
        private void InitializeChart()
        {
            #region 厚度
            // Upper area. It holds offset columns on the primary Y axis, fixed at -50..50, and the
            // thickness line on AxisY2, whose range MHeatCell_PropertyChanged derives from Kp.
            ChartArea HeatOffsetsChartArea = new ChartArea();
            HeatOffsetsChartArea.Area3DStyle.IsClustered = true;
            HeatOffsetsChartArea.Area3DStyle.Perspective = 10;
            HeatOffsetsChartArea.Area3DStyle.IsRightAngleAxes = false;
            HeatOffsetsChartArea.Area3DStyle.WallWidth = 0;
            HeatOffsetsChartArea.Area3DStyle.Inclination = 15;
            HeatOffsetsChartArea.Area3DStyle.Rotation = 10;

            HeatOffsetsChartArea.AxisX.IsLabelAutoFit = true;
            HeatOffsetsChartArea.AxisX.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont;
            HeatOffsetsChartArea.AxisX.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            HeatOffsetsChartArea.AxisX.LabelStyle.IsEndLabelVisible = false;
            HeatOffsetsChartArea.AxisX.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            HeatOffsetsChartArea.AxisX.MajorGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            // A label every 5 units on X. UpdateAxisX sets the range to 0..cnt+1, so the points at
            // 1..cnt do not touch the edges.
            HeatOffsetsChartArea.AxisX.Interval = 5;

            HeatOffsetsChartArea.AxisY.IsLabelAutoFit = true;
            HeatOffsetsChartArea.AxisY.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont;
            HeatOffsetsChartArea.AxisY.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            HeatOffsetsChartArea.AxisY.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            HeatOffsetsChartArea.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            HeatOffsetsChartArea.AxisY.IsStartedFromZero = true;
            HeatOffsetsChartArea.AxisY.Maximum = 50;
            HeatOffsetsChartArea.AxisY.Minimum = -50;

            HeatOffsetsChartArea.AxisY2.IsLabelAutoFit = true;
            HeatOffsetsChartArea.AxisY2.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont;
            HeatOffsetsChartArea.AxisY2.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            HeatOffsetsChartArea.AxisY2.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            HeatOffsetsChartArea.AxisY2.MajorGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            HeatOffsetsChartArea.AxisY2.IsStartedFromZero = false;

            HeatOffsetsChartArea.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(165)))), ((int)(((byte)(191)))), ((int)(((byte)(228)))));
            HeatOffsetsChartArea.BackSecondaryColor = System.Drawing.Color.White;
            HeatOffsetsChartArea.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.TopBottom;
            HeatOffsetsChartArea.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            HeatOffsetsChartArea.BorderDashStyle = ChartDashStyle.Solid;
            HeatOffsetsChartArea.Name = "HeatOffsets";
            // Manual placement in percent of the chart: top half, Y 0 and height 50.
            // UpdateChartArea later overwrites the width and X from SysParam.
            HeatOffsetsChartArea.Position.Auto = false;
            HeatOffsetsChartArea.Position.Height = 50F;
            HeatOffsetsChartArea.Position.Width = 100F;
            HeatOffsetsChartArea.Position.X = 0F;
            HeatOffsetsChartArea.Position.Y = 0F;
            HeatOffsetsChartArea.ShadowColor = System.Drawing.Color.Transparent;
            // FixedCount keeps the number of secondary-axis intervals constant while the range
            // changes with Kp.
            HeatOffsetsChartArea.AxisY2.IntervalAutoMode = IntervalAutoMode.FixedCount;

            // With the user cursor enabled, clicking the plot moves the cursor and raises
            // CursorPositionChanging, which feeds SelectBoltNo.
            HeatOffsetsChartArea.CursorX.IsUserEnabled = true;
            HeatOffsetsChartArea.CursorX.Position = 2;
            HeatOffsetsChartArea.CursorX.SelectionColor = Color.Gray;

            #endregion

            #region 加热量
            // Lower area for the heat columns and the current-total line, with Y fixed at 0..100.
            // Bad channels with zero pre-heat are drawn at that 100 maximum.
            ChartArea HeatsChartArea = new ChartArea();
            HeatsChartArea.Area3DStyle.IsClustered = true;
            HeatsChartArea.Area3DStyle.Perspective = 10;
            HeatsChartArea.Area3DStyle.IsRightAngleAxes = false;
            HeatsChartArea.Area3DStyle.WallWidth = 0;
            HeatsChartArea.Area3DStyle.Inclination = 15;
            HeatsChartArea.Area3DStyle.Rotation = 10;

            HeatsChartArea.AxisX.IsLabelAutoFit = true;
            HeatsChartArea.AxisX.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont;
            HeatsChartArea.AxisX.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            HeatsChartArea.AxisX.LabelStyle.IsEndLabelVisible = false;
            HeatsChartArea.AxisX.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            HeatsChartArea.AxisX.MajorGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            HeatsChartArea.AxisX.Interval = 5;

            HeatsChartArea.AxisY.IsLabelAutoFit = true;
            HeatsChartArea.AxisY.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont;
            HeatsChartArea.AxisY.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            HeatsChartArea.AxisY.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            HeatsChartArea.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            HeatsChartArea.AxisY.IsStartedFromZero = false;
            HeatsChartArea.AxisY.Maximum = 100;
            HeatsChartArea.AxisY.Minimum = 0;

            HeatsChartArea.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(165)))), ((int)(((byte)(191)))), ((int)(((byte)(228)))));
            HeatsChartArea.BackSecondaryColor = System.Drawing.Color.White;
            HeatsChartArea.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.TopBottom;
            HeatsChartArea.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            HeatsChartArea.BorderDashStyle = ChartDashStyle.Solid;
            HeatsChartArea.Name = "Heats";
            // Aligned with the upper area so that a given channel sits at the same horizontal spot
            // in both plots.
            HeatsChartArea.AlignWithChartArea = HeatOffsetsChartArea.Name;
            HeatsChartArea.Position.Auto = false;
            HeatsChartArea.Position.Height = HeatOffsetsChartArea.Position.Height;
            HeatsChartArea.Position.Width = HeatOffsetsChartArea.Position.Width;
            HeatsChartArea.Position.X = HeatOffsetsChartArea.Position.X;
            // Starts at 50 percent, directly below the upper area, which has height 50.
            HeatsChartArea.Position.Y = 50F;
            HeatsChartArea.ShadowColor = System.Drawing.Color.Transparent;

            HeatsChartArea.CursorX.IsUserEnabled = true;
            HeatsChartArea.CursorX.Position = 2;
            #endregion

            chart1.ChartAreas.Add(HeatOffsetsChartArea);
            chart1.ChartAreas.Add(HeatsChartArea);

            #region 图例
            // Each area gets its own legend, docked on the right inside that area, so each series
            // list appears next to its own plot.
            Legend HeatOffsetsLegend = new Legend();
            Legend HeatsLegend = new Legend();
            // legend
            HeatOffsetsLegend.Name = "legend1";
            HeatOffsetsLegend.Alignment = StringAlignment.Near;
            HeatOffsetsLegend.IsTextAutoFit = false;
            HeatOffsetsLegend.BackColor = System.Drawing.Color.Transparent;
            HeatOffsetsLegend.Docking = Docking.Right;
            HeatOffsetsLegend.IsDockedInsideChartArea = true;
            HeatOffsetsLegend.DockedToChartArea = HeatOffsetsChartArea.Name;
            HeatOffsetsLegend.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            HeatOffsetsLegend.LegendStyle = LegendStyle.Column;
            HeatOffsetsLegend.Position.Auto = true;
            //HeatsLegend
            HeatsLegend.Name = "legend2";
            HeatsLegend.Alignment = StringAlignment.Near;
            HeatsLegend.IsTextAutoFit = false;
            HeatsLegend.BackColor = System.Drawing.Color.Transparent;
            HeatsLegend.Docking = Docking.Right;
            HeatsLegend.IsDockedInsideChartArea = true;
            HeatsLegend.DockedToChartArea = HeatsChartArea.Name;
            HeatsLegend.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            HeatsLegend.LegendStyle = LegendStyle.Column;
            HeatsLegend.Position.Auto = true;

            

            chart1.Legends.Add(HeatOffsetsLegend);
            chart1.Legends.Add(HeatsLegend);

            #endregion

            #region 可视化数据状态
            // The series names here are the keys that DataBindAll, DataBindAll_Thicks and
            // DataBindAll_Heats use to find the series, so they must stay in step with those
            // lookups.
            var HeatOffsetsSeries = new Series
            {
                Name = "HeatOffsets",
                BorderColor = System.Drawing.Color.FromArgb(180, 26, 59, 105),
                BorderWidth = 2,
                ChartArea = HeatOffsetsChartArea.Name,
                ChartType = SeriesChartType.Column,
                Color = System.Drawing.Color.FromArgb(220, 65, 140, 240),
                XValueType = ChartValueType.Int32,
                YValueType = ChartValueType.Int32,
                ShadowColor = System.Drawing.Color.Black,
                ShadowOffset = 2,
                Legend = HeatOffsetsLegend.Name,
                LegendText = "加热增量"
            };
            // Drawn against AxisY2, so its scale follows the Kp-derived range rather than the
            // fixed -50..50 of the columns.
            var ThicksSeries = new Series
            {
                Name = "Thicks",
                BorderColor = System.Drawing.Color.Red,
                BorderWidth = 2,
                ChartArea = HeatOffsetsChartArea.Name,
                ChartType = SeriesChartType.Line,
                Color = System.Drawing.Color.HotPink,
                XValueType = ChartValueType.Int32,
                YValueType = ChartValueType.Double,
                YAxisType = AxisType.Secondary,

                MarkerColor = Color.HotPink,
                MarkerSize = 12,

                ShadowColor = System.Drawing.Color.Black,
                ShadowOffset = 2,
                Legend = HeatOffsetsLegend.Name,
                LegendText = "厚度%"
            };
            // Filled by DataBindAll_Heats from PreHeats, with per-point colours set there.
            var HeatsSeries = new Series
            {
                Name = "Heats",
                BorderColor = System.Drawing.Color.FromArgb(180, 26, 59, 105),
                BorderWidth = 2,
                ChartArea = HeatsChartArea.Name,
                ChartType = SeriesChartType.Column,
                Color = System.Drawing.Color.FromArgb(220, 65, 140, 240),
                XValueType = ChartValueType.Int32,
                YValueType = ChartValueType.Int32,
                ShadowColor = System.Drawing.Color.Black,
                ShadowOffset = 2,
                Legend = HeatsLegend.Name,
                LegendText = "加热目标总量"
            };
            // Filled from the heat cell's Heats array when a Heats change arrives.
            var CurrsSeries = new Series
            {
                Name = "Currs",
                BorderColor = System.Drawing.Color.DarkSeaGreen,
                BorderWidth = 2,
                ChartArea = HeatsChartArea.Name,
                ChartType = SeriesChartType.Line,
                Color = Color.GreenYellow,
                XValueType = ChartValueType.Int32,
                YValueType = ChartValueType.Int32,
                ShadowColor = System.Drawing.Color.Black,
                ShadowOffset = 2,
                Legend = HeatsLegend.Name,
                LegendText = "加热当前总量"
            };

            chart1.Series.Add(HeatOffsetsSeries);
            chart1.Series.Add(ThicksSeries);
            chart1.Series.Add(HeatsSeries);
            chart1.Series.Add(CurrsSeries);
            #endregion

            chart1.Name = "chart1";
            chart1.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.BrightPastel;

            chart1.Location = new System.Drawing.Point(-0, 0);
            // The only link from the chart back to the page state: cursor moves update
            // SelectBoltNo.
            chart1.CursorPositionChanging += chart1_CursorPositionChanging;
        }

        /// <summary>
        /// Copies the inner plot rectangle, width and X position from SysParam into the upper area,
        /// then mirrors them onto the lower area so both plots keep the same plotting region and X
        /// alignment. Heights stay at 50, with the lower area at Y 50. Example: PositionX 5 and
        /// PositionWidth 90 give both areas X 5 and width 90.
        /// </summary>
        public void UpdateChartArea()
        {
            ChartArea HeatOffsetsChartArea = chart1.ChartAreas["HeatOffsets"];
            ChartArea HeatsChartArea = chart1.ChartAreas["Heats"];

            HeatOffsetsChartArea.InnerPlotPosition.X = (float)sysparam.InnerPlotPositionX;
            HeatOffsetsChartArea.InnerPlotPosition.Width = (float)sysparam.InnerPlotPositionWidth;
            HeatOffsetsChartArea.InnerPlotPosition.Y = (float)sysparam.InnerPlotPositionY;
            HeatOffsetsChartArea.InnerPlotPosition.Height = (float)sysparam.InnerPlotPositionHeight;
            HeatOffsetsChartArea.Position.Height = 50;
            HeatOffsetsChartArea.Position.Width = (float)sysparam.PositionWidth;
            HeatOffsetsChartArea.Position.X = (float)sysparam.PositionX;
            HeatOffsetsChartArea.Position.Y = 0;
            HeatsChartArea.Position.Height = HeatOffsetsChartArea.Position.Height;
            HeatsChartArea.Position.Width = HeatOffsetsChartArea.Position.Width;
            HeatsChartArea.Position.X = HeatOffsetsChartArea.Position.X;
            HeatsChartArea.Position.Y = 50;
            HeatsChartArea.InnerPlotPosition.X = HeatOffsetsChartArea.InnerPlotPosition.X;
            HeatsChartArea.InnerPlotPosition.Width = HeatOffsetsChartArea.InnerPlotPosition.Width;
            HeatsChartArea.InnerPlotPosition.Y = HeatOffsetsChartArea.InnerPlotPosition.Y;
            HeatsChartArea.InnerPlotPosition.Height = HeatOffsetsChartArea.InnerPlotPosition.Height;

        }
        /// <summary>
        /// NewPosition is a double. The cast truncates it, so a cursor at 3.7 gives 3.
        /// </summary>
        void chart1_CursorPositionChanging(object sender, CursorEventArgs e)
        {
            SelectBoltNo = (int)e.NewPosition;
        }

        /// <summary>
        /// Only BoltIsStable matters here, because stability decides the markers on the thickness
        /// line.
        /// </summary>
        void MHeatBuf_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BoltIsStable")
            {
                DataBindAll_Thicks();
            }
        }

        void MHeatCell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Kp")
            {
                // Maps the fixed primary range onto AxisY2 by dividing by Kp and rounding.
                // Example: Kp 2.5 gives 50/2.5 = 20 and -50/2.5 = -20, so AxisY2 runs from -20 to
                // 20.
                chart1.ChartAreas["HeatOffsets"].AxisY2.Maximum = Math.Round(chart1.ChartAreas["HeatOffsets"].AxisY.Maximum / mHeatCell.Kp);
                chart1.ChartAreas["HeatOffsets"].AxisY2.Minimum = Math.Round(chart1.ChartAreas["HeatOffsets"].AxisY.Minimum / mHeatCell.Kp);
            }
            else if (e.PropertyName == "ThickPercents")
            {
                DataBindAll_Thicks();
            }
            else if (e.PropertyName == "Heats")
            {
                // The heat cell's Heats array feeds the Currs line, not the Heats columns. The
                // columns come from PreHeats through DataBindAll_Heats.
                DataBindAll("Currs", mHeatCell.Heats);
            }
            else if (e.PropertyName == "Offsets")
            {
                // Offsets are drawn as the upper columns.
                DataBindAll("HeatOffsets", mHeatCell.Offsets);
            }
            else if (e.PropertyName == "PreHeats" || e.PropertyName == "Bads")
            {
                // The column heights and colours depend on both PreHeats and Bads, so a change to
                // either rebuilds the whole series.
                DataBindAll_Heats();
            }
        }
        /// <summary>
        /// 参数变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void mFeedbackHeatService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ChannelCnt")
            {
                // Only rescales the X axes. Existing points are not rebuilt.
                UpdateAxisX(mFeedback.ChannelCnt);
            }
        }

        /// <summary>
        /// 图形绑定
        /// </summary>
        private void DataBindAll(string series_string, int[] datas)
        {
            // A divisor of 1 leaves each value unchanged when it is plotted.
            double timeUint = 1;
            // Replaces every point, so the series always mirrors the array passed in, with one
            // point per element at X = index + 1.
            chart1.Series[series_string].Points.Clear();
            for (int i = 0; i < datas.Count(); i++)
            {
                chart1.Series[series_string].Points.AddXY((1 + i), datas[i] / timeUint);
                // Index i matches the point just added because the series was cleared first.
                DataPoint punt = chart1.Series[series_string].Points[i];
                // Elements equal to MyBase.NULL_VALUE are still added, keeping the X positions,
                // but are marked empty so the chart treats them as gaps.
                if (datas[i] == Misc.MyBase.NULL_VALUE)
                    punt.IsEmpty = true;
                else
                    punt.IsEmpty = false;
            }
            
        }
        /// <summary>
        /// Averages the per-bolt ThickPercents into one point per channel and marks channels with
        /// no stable bolt. The series is cleared first, so a null ThickPercents or one whose length
        /// differs from NBolts leaves the line empty.
        /// </summary>
        private void DataBindAll_Thicks()
        {
            Series thickSeries = chart1.Series["Thicks"];
            thickSeries.Points.Clear();
            if (mHeatCell.ThickPercents == null) return;
            if (mHeatCell.ThickPercents.Count() != mFeedback.NBolts) return;

            // Bolts per channel by integer division. Example: NBolts 60 and ChannelCnt 20 give 3,
            // so channel 0 covers bolts 0..2 and channel 1 covers bolts 3..5.
            int nPerChannel = mFeedback.NBolts / mFeedback.ChannelCnt;
            for (int i = 0; i < mFeedback.ChannelCnt; i++)
            {
                
                // A channel counts as stable if at least one of its bolts is stable. A null
                // BoltIsStable leaves every channel unstable, and bolt numbers past its end are
                // skipped.
                bool isStable = false;
                if (mHeatBuf.BoltIsStable != null)
                {
                    for (int j = 0; j < nPerChannel; j++)
                    {
                        int boltno = i * nPerChannel + j;
                        if (boltno < mHeatBuf.BoltIsStable.Count())
                        {
                            if (mHeatBuf.BoltIsStable[boltno])
                            {
                                isStable = true;
                                break;
                            }
                        }
                    }
                }

                // Passes the first and last bolt index of the channel. For channel 1 with 3 bolts
                // per channel these are 3 and 5.
                int value = MyMath.Avg(mHeatCell.ThickPercents, i * nPerChannel, (i + 1) * nPerChannel - 1);
                thickSeries.Points.AddXY((1 + i), value);
                DataPoint punt = thickSeries.Points[i];
                // An average that MyBase.ISVALIDATA rejects stays in place as a gap, so later
                // points keep their X positions.
                if (MyBase.ISVALIDATA(value))
                    punt.IsEmpty = false;
                else
                    punt.IsEmpty = true;
                // A cross marker shows a channel with no stable bolt. Stable channels get no
                // marker.
                if (!isStable)
                {
                    punt.MarkerStyle = MarkerStyle.Cross;
                }
                else
                {
                    punt.MarkerStyle = MarkerStyle.None;
                }
            }
        }
        /// <summary>
        /// Rebuilds the heat columns, one per channel, from PreHeats and colours them by Bads. The
        /// series is cleared first, so nothing is drawn unless both arrays exist and each has
        /// ChannelCnt entries.
        /// </summary>
        private void DataBindAll_Heats()
        {
            Series heatsSeries = chart1.Series["Heats"];
            heatsSeries.Points.Clear();
            if (mFeedback.Bads == null) return;
            if (mFeedback.Bads.Count() != mFeedback.ChannelCnt) return;
            if (mHeatCell.PreHeats == null) return;
            if (mHeatCell.PreHeats.Count() != mFeedback.ChannelCnt) return;

            for (int i = 0; i < mFeedback.ChannelCnt; i++)
            {
                // A bad channel with zero pre-heat is drawn at 100, the top of the lower axis.
                // Every other channel is drawn at its own pre-heat value.
                if (mFeedback.Bads[i] && mHeatCell.PreHeats[i] == 0)
                {
                    heatsSeries.Points.AddXY((1 + i), 100);

                }
                else
                {
                    heatsSeries.Points.AddXY((1 + i), mHeatCell.PreHeats[i]);
                }
                
                DataPoint punt = heatsSeries.Points[i];
                // Colours: red for a bad channel with zero pre-heat, blue for a channel not
                // flagged bad, and violet for a bad channel that still has a pre-heat.
                if (mFeedback.Bads[i] && mHeatCell.PreHeats[i] == 0)
                {
                    punt.Color = Color.Red;
                }
                else if (!mFeedback.Bads[i])
                {
                    punt.Color = Color.FromArgb(65, 140, 240);
                }
                else
                {
                    punt.Color = Color.Violet;
                }
            }
        }
        /// <summary>
        /// 设置横坐标
        /// </summary>
        /// <param name="cnt"></param>
        private void UpdateAxisX(int cnt)
        {
            chart1.ChartAreas["Heats"].AxisX.Minimum = 0;
            chart1.ChartAreas["Heats"].AxisX.Maximum = (cnt + 1);
            chart1.ChartAreas["HeatOffsets"].AxisX.Minimum = 0;
            chart1.ChartAreas["HeatOffsets"].AxisX.Maximum = (cnt + 1);
        }

        private void button_info_click(object sender, RoutedEventArgs e)
        {

        }

        private void button_add_click(object sender, RoutedEventArgs e)
        {
            // Converts the cursor position to an index by subtracting 1 and raises that offset by
            // one Step.
            mHeatCell.ModifyOffset(SelectBoltNo - 1, mFeedback.Step);
        }

        private void button_sub_click(object sender, RoutedEventArgs e)
        {
            // Same index rule as button_add_click, but lowers the offset by one Step.
            mHeatCell.ModifyOffset(SelectBoltNo - 1, -mFeedback.Step);
        }

        private void button_undo_click(object sender, RoutedEventArgs e)
        {
            mFeedback.Undo();
        }

        private void button_cal_click(object sender, RoutedEventArgs e)
        {
            mHeatCell.Cal();
        }

        private void button_baseup_click(object sender, RoutedEventArgs e)
        {
            // Shifts the base up by one Step, and button_basedown_click shifts it down by the same
            // Step.
            mHeatCell.ModifyBase(mFeedback.Step);
        }

        private void button_basedown_click(object sender, RoutedEventArgs e)
        {
            mHeatCell.ModifyBase(-mFeedback.Step);
        }

        private void button_apply_click(object sender, RoutedEventArgs e)
        {
            // Sends the edited heats to the heat cell. The chart refreshes only when the resulting
            // change events arrive.
            mHeatCell.HeatApply();
        }

        private void button_save_click(object sender, RoutedEventArgs e)
        {
            // The dialog is prefilled with the current product name. Saving happens only when
            // ShowDialog returns true.
            Window_Save w = new Window_Save();
            w.FileName = mFeedback.HeatsProductName;
            var ret = w.ShowDialog();
            if (ret == true)
            {
                // An empty name, any character from GetInvalidFileNameChars, or more than 30
                // characters shows a 2-second warning and saves nothing.
                if (string.IsNullOrEmpty(w.FileName))
                {
                    Window_WarningTip.Show("异常", "产品名称 为空", TimeSpan.FromSeconds(2));
                    return;
                }
                // The name is checked against file-name rules, since it is passed to SaveHeats.
                var invalids = System.IO.Path.GetInvalidFileNameChars();
                foreach (var invalid in invalids)
                {
                    if (w.FileName.Contains(invalid))
                    {
                        Window_WarningTip.Show("异常", "产品名称 含有非法字符 " + invalid, TimeSpan.FromSeconds(2));
                        return;
                    }
                }
                if (w.FileName.Length > 30)
                {
                    Window_WarningTip.Show("异常", "产品名称 > 30字符", TimeSpan.FromSeconds(2));
                    return;
                }

                mFeedback.SaveHeats(w.FileName);
                Window_Tip.Show("加载成功", w.FileName, TimeSpan.FromSeconds(2));
            }
        }

        private void button_load_click(object sender, RoutedEventArgs e)
        {
            // The load dialog gets the feedback client itself, and its result is not checked here.
            Window_Load w = new Window_Load();
            w.Init(mFeedback);
            w.ShowDialog();
        }

        private void button_enable_click(object sender, RoutedEventArgs e)
        {
            // Requests the opposite of the current IsAuto, so each click flips the state the
            // service reports.
            mFeedback.SetEnable(!mFeedback.IsAuto);
        }

        private void button_checkenable_click(object sender, RoutedEventArgs e)
        {
            // Same toggle pattern as button_enable_click, applied to CheckEnable.
            mFeedback.SetCheckEnable(!mFeedback.CheckEnable);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            // Raises nothing when no handler is attached.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        private void button_graphset_click(object sender, RoutedEventArgs e)
        {
            // Uses the NavigationService stored in the application properties. If none is stored,
            // or it is another type, the click does nothing.
            var ns = Application.Current.Properties["NavigationService"] as NavigationService;
            if (ns != null)
            {
                ns.Navigate(new Page_Setup());
            }
        }

        private void button_clear_h_click(object sender, RoutedEventArgs e)
        {
            // Clears the offsets only when lpress.IsOK is false. This keeps the plain click apart
            // from the LongClick handler set in Init, which clears the pre-heats.
            if (!lpress.IsOK)
                mHeatCell.ClearOffsets();
        }
    }
}
