/*
 * Shows gauge profile data on a WinForms chart inside a WPF page, with overlays for sample points,
 * feature ranges and a border range. Init must run before the page loads: it creates three client
 * services and connects each to the server endpoint. Page_Loaded then subscribes to their property
 * changes. A change to the gauge Data redraws the forward and backward curves through DataBindAll,
 * while changes to sample, feature or border settings call update, which queues a redraw of the
 * strip lines and sample points. Unloading disposes all three services.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using System.ComponentModel;

using LANROTEC.ControlLibrary;
using Misc;

using FObjBase;
using System.Windows.Forms.DataVisualization.Charting;

using LANROTEC.Thick.Base;
using LANROTEC.Thick.Base.Client;
using LANROTEC.Thick.Base.IService;
using System.Net;


namespace ThickTcpUiInWindow
{
	/// <summary>
	/// Page_GageInfo.xaml 的交互逻辑
	/// </summary>
	public partial class Page_GageInfo : Page
	{
		/// <summary>
		/// Mark passed with this page to Poll_JustOnce in update; it is the only mark this page
		/// uses.
		/// </summary>
		private const int MARKNO_UPDATE = 1;
		GageInfoService mGageInfoService = null;
		GetSampleService mGetSampleService = null;
		BorderSearchService mBorderSearchService = null;


		public Page_GageInfo()
		{
			InitializeComponent();
			InitializeComponent2();
		}
		/// <summary>
		/// Must be called before the page loads, because Page_Loaded and Page_Unloaded use these
		/// services without null checks; each service is connected to the remote object system at
		/// the given endpoint by its own ID.
		/// </summary>
		public void Init(IPEndPoint serverep)
		{
			mGageInfoService = new GageInfoService();
			FObjSys.Current.Connect_to_Another_OBJSys(serverep, mGageInfoService.ID);
			mGetSampleService = new GetSampleService();
			FObjSys.Current.Connect_to_Another_OBJSys(serverep, mGetSampleService.ID);
			mBorderSearchService = new BorderSearchService();
			FObjSys.Current.Connect_to_Another_OBJSys(serverep, mBorderSearchService.ID);
		}
		
		/// <summary>
		/// Makes the gauge service the binding source and wires change notifications: only the
		/// gauge Data property triggers the full curve redraw, while enable and position changes on
		/// the other services trigger the overlay redraw in update.
		/// </summary>
		void Page_Loaded(object sender, RoutedEventArgs e1)
		{
			this.DataContext = mGageInfoService;
			mGageInfoService.PropertyChanged += (object s, PropertyChangedEventArgs e) =>
			{
				if (e.PropertyName == "Data")
				{
					DataBindAll();
				}
			};
			mGetSampleService.PropertyChanged += (object s, PropertyChangedEventArgs e) =>
			{
				if (e.PropertyName == "Enable")
				{
					update();
				}
			};
			// Handlers go on each sample cell present at load time; only Enable, Position and
			// OrgAD matter because those are what mGetSampleService_update plots.
			for (int i = 0; i < mGetSampleService.Samples.Count(); i++)
			{
				mGetSampleService.Samples[i].PropertyChanged += (object s, PropertyChangedEventArgs e) =>
				{
					if (e.PropertyName == "Enable" || e.PropertyName == "Position" || e.PropertyName == "OrgAD")
					{
						update();
					}
				};
			}
			// Enable, StartPos and EndPos are the feature values that decide whether and where a
			// feature strip is drawn.
			for (int i = 0; i < mGetSampleService.Features.Count(); i++)
			{
				mGetSampleService.Features[i].PropertyChanged += (object s, PropertyChangedEventArgs e) =>
				{
					if (e.PropertyName == "Enable" || e.PropertyName == "StartPos" || e.PropertyName == "EndPos")
					{
						update();
					}
				};
			}
			mBorderSearchService.PropertyChanged += (object s, PropertyChangedEventArgs e) =>
			{
				if (e.PropertyName == "Enable")
				{
					update();
				}
			};
			// Any property change of the border's valid range redraws, since both Begin and Width
			// feed the strip line.
			mBorderSearchService.Valid.PropertyChanged += (object s, PropertyChangedEventArgs e) =>
			{
				update();
			};
		}
		/// <summary>
		/// Builds the chart in code: one chart area and legend, both named Default, two line series
		/// for forward and backward data, and a point series for samples. DataBindAll addresses the
		/// line series by index 0 and 1, and the overlay code looks up the sample series by name,
		/// so the order of Series.Add and the names given here must be kept.
		/// </summary>
		void InitializeComponent2()
		{
			ChartArea ca1 = new ChartArea();
			Legend l1 = new Legend();
			Series s1 = new Series();
			Series s2 = new Series();
			Series s3 = new Series();
			chart1.BackColor = System.Drawing.Color.Transparent;
			ca1.Area3DStyle.Inclination = 15;
			ca1.Area3DStyle.IsClustered = true;
			ca1.Area3DStyle.IsRightAngleAxes = false;
			ca1.Area3DStyle.Perspective = 10;
			ca1.Area3DStyle.Rotation = 10;
			ca1.Area3DStyle.WallWidth = 0;
			ca1.AxisX.IsLabelAutoFit = false;
			ca1.AxisX.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
			ca1.AxisX.LineColor = System.Drawing.Color.FromArgb(64, 64, 64, 64);
			ca1.AxisX.MajorGrid.LineColor = System.Drawing.Color.FromArgb(64, 64, 64, 64);
			ca1.AxisX.ScrollBar.BackColor = System.Drawing.Color.AliceBlue;
			ca1.AxisX.ScrollBar.ButtonColor = System.Drawing.SystemColors.Control;
			ca1.AxisX.ScrollBar.LineColor = System.Drawing.Color.FromArgb(64, 64, 64);
			ca1.AxisY.LabelStyle.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
			ca1.AxisY.LineColor = System.Drawing.Color.FromArgb(64, 64, 64, 64);
			ca1.AxisY.MajorGrid.LineColor = System.Drawing.Color.FromArgb(64, 64, 64, 64);
			ca1.AxisY.ScrollBar.BackColor = System.Drawing.Color.AliceBlue;
			ca1.AxisY.ScrollBar.ButtonColor = System.Drawing.SystemColors.Control;
			ca1.AxisY.ScrollBar.LineColor = System.Drawing.Color.FromArgb(64, 64, 64);
			ca1.BackColor = System.Drawing.Color.FromArgb(64, 165, 191, 228);
			ca1.BackGradientStyle = GradientStyle.TopBottom;
			ca1.BackSecondaryColor = System.Drawing.Color.White;
			ca1.BorderColor = System.Drawing.Color.FromArgb(64, 64, 64, 64);
			// Lets the user place a cursor and drag a selection on both axes.
			ca1.CursorX.IsUserEnabled = true;
			ca1.CursorX.IsUserSelectionEnabled = true;
			ca1.CursorX.SelectionColor = System.Drawing.SystemColors.Highlight;
			ca1.CursorY.IsUserEnabled = true;
			ca1.CursorY.IsUserSelectionEnabled = true;
			ca1.CursorY.SelectionColor = System.Drawing.SystemColors.Highlight;
			// Fixed inner plot placement, in percent of the chart area, leaving a margin at the
			// left for the Y labels.
			ca1.InnerPlotPosition.Auto = false;
			ca1.InnerPlotPosition.Height = 75F;
			ca1.InnerPlotPosition.Width = 86.32634F;
			ca1.InnerPlotPosition.X = 11.21863F;
			ca1.InnerPlotPosition.Y = 3.96004F;
			ca1.Name = "Default";
			ca1.Position.Auto = false;
			ca1.Position.Height = 100F;
			ca1.Position.Width = 100F;
			ca1.Position.X = 0F;
			ca1.Position.Y = 0F;
			ca1.ShadowColor = System.Drawing.Color.Transparent;
			chart1.ChartAreas.Add(ca1);
			l1.BackColor = System.Drawing.Color.Transparent;
			l1.Enabled = true;
			l1.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
			l1.IsTextAutoFit = false;
			l1.Name = "Default";
			chart1.Legends.Add(l1);
			chart1.Name = "chart1";
			s1.BorderColor = System.Drawing.Color.DarkBlue;
			s1.BorderWidth = 3;
			s1.ChartArea = "Default";
			s1.ChartType = SeriesChartType.Line;
			s1.Color = System.Drawing.Color.Blue;
			s1.Legend = "Default";
			// Legend text comes from application resources; if the lookup throws, the empty catch
			// keeps the default legend text.
			s1.Name = "正向";
			try
			{
				s1.LegendText = Application.Current.FindResource("strForward") as string;
			}
			catch
			{
			}
			s1.ShadowColor = System.Drawing.Color.Black;
			s1.ShadowOffset = 2;
			chart1.Series.Add(s1);
			s2.BorderColor = System.Drawing.Color.DarkRed;
			s2.BorderWidth = 3;
			s2.ChartArea = "Default";
			s2.ChartType = SeriesChartType.Line;
			s2.Color = System.Drawing.Color.Red;
			s2.Legend = "Default";
			s2.Name = "反向";
			try
			{
				s2.LegendText = Application.Current.FindResource("strBackward") as string;
			}
			catch
			{
			}
			s2.ShadowColor = System.Drawing.Color.Black;
			s2.ShadowOffset = 2;
			chart1.Series.Add(s2);
			s3.Name = "样品";
			try
			{
				s3.LegendText = Application.Current.FindResource("strSample") as string;
			}
			catch
			{
			}
			s3.ChartArea = "Default";
			s3.ChartType = SeriesChartType.Point;
			s3.Color = System.Drawing.Color.Green;
			s3.BorderColor = System.Drawing.Color.DarkGreen;
			s3.BorderWidth = 3;
			s3.MarkerSize = 6;
			s3.MarkerStyle = MarkerStyle.Circle;
			s3.MarkerBorderColor = System.Drawing.Color.DarkGreen;
			s3.MarkerColor = System.Drawing.Color.Green;
			s3.ShadowColor = System.Drawing.Color.Black;
			s3.ShadowOffset = 2;
			s3.Legend = "Default";
			chart1.Series.Add(s3);
		}

		/// <summary>
		/// Plots ForwData and BackwData against position: point j sits at X = j * PosOfGrid, and
		/// the point count is PosLen / PosOfGrid, capped by the forward list length. Example:
		/// PosLen 1000 and PosOfGrid 10 give 100 points at X 0, 10, and so on up to 990.
		/// </summary>
		void DataBindAll()
		{
			string[] seriesname = new string[] { "正向", "反向" };
			List<int>[] dataArray = new List<int>[] { mGageInfoService.ForwData, mGageInfoService.BackwData };
			// A zero grid would divide by zero below, so the chart is left unchanged.
			if (mGageInfoService.PosOfGrid == 0) return;
			int count = mGageInfoService.PosLen / mGageInfoService.PosOfGrid;
			if (count > mGageInfoService.ForwData.Count) count = mGageInfoService.ForwData.Count;
			// Both bounds start as NULL_VALUE and are seeded from the first valid value of either
			// series, so the Y range covers the forward and backward data together.
			int minData = MyBase.NULL_VALUE, maxData = MyBase.NULL_VALUE;
			for (int i = 0; i < 2; i++)
			{
				chart1.Series[i].Points.Clear();
				for (int j = 0; j < count; j++)
				{
					int d = dataArray[i][j];
					int pos = j * mGageInfoService.PosOfGrid;
					chart1.Series[i].Points.AddXY(pos, d);
					// Invalid readings still get a point, so Points[j] stays aligned with j, but
					// they are marked empty so the chart does not draw them as real readings.
					if (!MyBase.ISVALIDATA(d))
					{
						chart1.Series[i].Points[j].IsEmpty = true;
					}
					else
					{
						if(!MyBase.ISVALIDATA(minData))
						{
							minData = d;
							maxData = d;
						}
						if (minData > d) minData = d;
						if (maxData < d) maxData = d;
					}
				}
			}
			// The Y axis is padded by a tenth of the data span on each side, then clamped to
			// 0..60000; for example, values 1000..2000 give 900..2100. When all valid values are
			// equal, or none is valid, the previous Y range stays.
			if(minData != maxData)
			{
				chart1.ChartAreas[0].AxisY.Maximum = maxData + (maxData - minData) / 10;
				chart1.ChartAreas[0].AxisY.Minimum = minData - (maxData - minData) / 10;
				if (chart1.ChartAreas[0].AxisY.Minimum < 0) chart1.ChartAreas[0].AxisY.Minimum = 0;
                if (chart1.ChartAreas[0].AxisY.Maximum > 60000) chart1.ChartAreas[0].AxisY.Maximum = 60000;
			}
			// X spans the full PosLen even when fewer points were plotted.
			chart1.ChartAreas[0].AxisX.Minimum = 0;
			chart1.ChartAreas[0].AxisX.Maximum = mGageInfoService.PosLen;
		}
		/// <summary>
		/// Defers the overlay redraw to PollModule; the callback clears all X strip lines first, so
		/// the border and feature helpers only add, with the border strip coming before the feature
		/// strips.
		/// </summary>
		void update()
		{
			PollModule.Current.Poll_JustOnce(() =>
			{
				StripLinesCollection sl = chart1.ChartAreas[0].AxisX.StripLines;
				sl.Clear();
				mBorderSearchService_update();
				mGetSampleService_update();
			}, this, MARKNO_UPDATE);
		}
		/// <summary>
		/// Adds one shaded strip starting at Valid.Begin and covering Valid.Width positions;
		/// Interval 0 draws it once instead of repeating it along the axis.
		/// </summary>
		private void mBorderSearchService_update()
		{
			StripLinesCollection sl = chart1.ChartAreas[0].AxisX.StripLines;
			if (mBorderSearchService.Enable)
			{
				StripLine sline = new StripLine();
				sline.BackColor = System.Drawing.Color.FromArgb(64, 191, 191, 191);
				sline.Interval = 0;
				sline.IntervalOffset = mBorderSearchService.Valid.Begin;
				sline.StripWidth = mBorderSearchService.Valid.Width;
				sl.Add(sline);
			}
		}
		/// <summary>
		/// Rebuilds the sample point series from the enabled cells (X = Position, Y = OrgAD) and
		/// adds a labelled strip for each enabled feature. The points are cleared before the Enable
		/// check, so disabled sampling leaves neither markers nor feature strips.
		/// </summary>
		private void mGetSampleService_update()
		{
			StripLinesCollection sl = chart1.ChartAreas[0].AxisX.StripLines;

			Series s = chart1.Series["样品"];
			s.Points.Clear();
			if (!mGetSampleService.Enable) return;
			for (int idx = 0; idx < mGetSampleService.Samples.Count(); idx++)
			{
				ISampleCell cel = mGetSampleService.Samples[idx];
				if (cel.Enable)
				{
					int data = cel.OrgAD;
					int pos = cel.Position;
					s.Points.AddXY(pos, data);
				}
			}
			for (int idx = 0; idx < mGetSampleService.Features.Count(); idx++)
			{
				ISampleFeature sf = mGetSampleService.Features[idx];
				if (sf.Enable)
				{
					StripLine sline = new StripLine();
					// The first feature is labelled as forward and every other index as backward;
					// the built-in text is used if the resource lookup throws.
					if(idx == 0)
					{
						try
						{
							sline.Text = Application.Current.FindResource("strForwFeature") as string;
						}
						catch
						{
							sline.Text = "正向特征";
						}
					}
					else
					{
						try
						{
							sline.Text = Application.Current.FindResource("strBackwFeature") as string;
						}
						catch
						{
							sline.Text = "反向特征";
						}
					}
					sline.TextOrientation = TextOrientation.Stacked;
					sline.BackColor = System.Drawing.Color.FromArgb(64, 191, 191, 191);
					sline.Interval = 0;
					sline.IntervalOffset = sf.StartPos;
					// EndPos is inclusive, so a feature from 100 to 199 is 100 positions wide.
					sline.StripWidth = sf.EndPos - sf.StartPos + 1;
					sl.Add(sline);
				}
			}
		}

		/// <summary>
		/// Disposes the three services created by Init.
		/// </summary>
		void Page_Unloaded(object sender, RoutedEventArgs e)
		{
            mGageInfoService.Dispose();
			mGetSampleService.Dispose();
			mBorderSearchService.Dispose();
		}
		/// <summary>
		/// Toggles the gauge service between running and stopped, but only after the password
		/// dialog grants level1; the else pairs with the inner if, so a refused authorization does
		/// nothing.
		/// </summary>
		private void button_start_Click(object sender, RoutedEventArgs e)
		{
			if (Window_Password.Authorize(WINDOW_PASSWORD_USERLEVEL.level1))
			if (mGageInfoService.IsRunning) mGageInfoService.Stop();
			else mGageInfoService.Start();
		}
	}
}
