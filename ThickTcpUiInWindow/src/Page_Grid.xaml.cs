/*
 * Gauge scan chart page: Init receives the gauge, init-parameter and dynamic-area objects from the
 * caller and creates its own connected grid service. The get button fetches one grid for the
 * current direction and draws it into the selected chart series; with AutoChange on, it then moves
 * to the next series and flips the direction. The page binds to itself, and its own
 * PropertyChanged handler rebuilds the chart series when SeriesCnt changes and turns PPDistance
 * into ADLag. The save button writes all series as CSV columns, and the motion buttons send
 * StartP2 commands to the gauge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;

using LANROTEC.Thick.Base.Client;
using System.Net;
using LANROTEC.Thick.Base.Common;
using System.ComponentModel;
using LANROTEC.ControlLibrary;
using LANROTEC.Thick.Base.IService;
using Misc;
using FObjBase;
using System.IO;
namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Page_Grid.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Grid : Page,INotifyPropertyChanged
    {
        QuaviVoService quavivo;
        ITDGageService gage;
        IInitParamService initparam;
        DynArea dynarea;

        /// <summary>
        /// Hands out line colors in a fixed cycle of nine. Its index is static, so the cycle is
        /// shared by every Page_Grid and continues across pages instead of restarting.
        /// </summary>
        private class SeriesColor
        {
            static List<Color> c;
            static int color_index = 0;
            static SeriesColor()
            {
                c = new List<Color>();

                c.Add(Color.Blue);

                c.Add(Color.Red);

                c.Add(Color.Green);

                c.Add(Color.Orange);

                c.Add(Color.Olive);

                c.Add(Color.Pink);

                c.Add(Color.Purple);

                c.Add(Color.SeaGreen);

                c.Add(Color.Tomato);

            }
            public static Color GetColor()
            {
                Color co = c[color_index];
                color_index++;

                // Wraps after the ninth color, so the tenth series created gets Blue again.
                if (color_index >= c.Count) color_index = 0;
                return co;
            }
         }

        DIRECTION _direction;
        public DIRECTION Direction
        {
            get
            {
                return _direction;
            }
            set
            {
                  if (_direction== value) return;
                  // DOING is rejected silently, so the bound direction can only ever be FORW or
                  // BACKW, or its initial default.
                  if (value == DIRECTION.DOING) return;
                _direction = value;
                NotifyPropertyChanged("Direction");

            }
        }

        bool autochange = false;
        public bool AutoChange
        {
            get { return autochange; }
            set
            {
                if (value == autochange) return;
                autochange = value;
                 NotifyPropertyChanged("AutoChange");

            }
        }

        //序列总数
        int _seriescnt = 4;
        public int SeriesCnt
        {
          get { return _seriescnt; }
          set
          {
              if (_seriescnt == value) return;
              // Values below 1 are clamped to 1 so there is always at least one series to draw
              // into. The second comparison is needed because clamping can turn the value back
              // into the current count.
              if (value < 1) value = 1;
              if (_seriescnt != value)
              {
                  _seriescnt = value;
                  NotifyPropertyChanged("SeriesCnt");

              }
          }
        }
        //当前序列标号
        int serieIndex = 0;
        public int SerieIndex
        {
            get { return serieIndex; }
            set
            {
                // Values are clamped to the range from 0 to SeriesCnt-1, so
                // chart1.Series[SerieIndex] stays in range. Example: with 4 series, setting 7
                // stores 3 and setting -2 stores 0.
                if (serieIndex != value)
                {
                    if (value < 0) serieIndex = 0;
                    else if (value >= SeriesCnt) serieIndex = SeriesCnt - 1;
                    else serieIndex = value;

                    NotifyPropertyChanged("SerieIndex");
                }
            }
        }

        //自动扫描的位置系统延时
        int adlag = 0;
        public int ADLag
        {
            get
            {
                return adlag;
            }
            // Only the PPDistance handler sets this value; the protected setter keeps bindings
            // from writing it directly.
            protected set
            {
                if (adlag != value)
                { 
                    adlag = value;
                    NotifyPropertyChanged("ADLag");
            
                }
            
            }
        }

        //数据扫描单笔移动距离
        int ppdistance = 0;
        public int PPDistance
        {
            get { return ppdistance; }
            set
            {
                if (ppdistance != value)
                {
                    ppdistance = value;
                    NotifyPropertyChanged("PPDistance");
                }
            }
        }

        //系列名称
        int _seriesname = 0;

        public Page_Grid()
        {
            InitializeComponent();
            // Must run before SetSeriesCnt, because the new series refer to the "Default" chart
            // area and legend created here.
            InitializeComponent2();
            this.DataContext = this;
            SetSeriesCnt(chart1);
            // Subscribed after the first SetSeriesCnt, so the startup series count does not go
            // through this handler.
            this.PropertyChanged += new PropertyChangedEventHandler(Page_grid_PropertyChanged);
        }

        void Page_grid_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SeriesCnt")
            {
                // Resets the selected series to 0 before rebuilding, so an index left over from a
                // larger count never points past the new series list.
                this.SerieIndex = 0;
                SetSeriesCnt(chart1);
            }
            else if (e.PropertyName == "PPDistance")
            {
                // Reads initparam, which Init assigns, so PPDistance must not change before Init
                // has run.
                uint vj = initparam.VJOG;
                double r1 = initparam.Encoder1_mmpp;//Encoder1_mmpp in mm/pulse;
                double s1 = initparam.Speed1Scale;

                //convert from PPDistance to ADLag
                double v1 = vj * s1 * r1/*1000 mm/s*/ / 1000/*m/s*/ * 60/*m/min*/;//v1 in 米/分钟
                // Example: VJOG 1000, Speed1Scale 1 and Encoder1_mmpp 0.1 give v1 = 6; a
                // PPDistance of 1000 then gives lag = 1000 × 0.1 / 6 × 60 = 1000 and ADLag 500.
                int lag = (int)((PPDistance * r1) / v1 * 60);
                this.ADLag = lag / 2;//the actual lag is ad lag * 2
            }
        }

        void SetSeriesCnt(Chart Chart1)
        {
            // Removes the oldest series from the front and adds new ones at the end, so surviving
            // series keep their data; the colors of new series continue the shared cycle.
            while (SeriesCnt < Chart1.Series.Count)
            {
                Chart1.Series.RemoveAt(0);
            }
            while (SeriesCnt > Chart1.Series.Count)
            {
                Series series1 = new Series();
                series1.BorderColor = Color.FromArgb(180, 26, 59, 105);

                series1.BorderWidth = 3;
                series1.ChartArea = "Default";
                series1.ChartType = SeriesChartType.Line;
                series1.Color = SeriesColor.GetColor();
                series1.Legend = "Default";
                series1.Name = "Series" + _seriesname.ToString();
                _seriesname++;
                series1.ShadowColor = System.Drawing.Color.Black;
                series1.ShadowOffset = 2;
                Chart1.Series.Add(series1);

            }
        }
        void InitializeComponent_chart2(Chart Chart1)
        {
            // Builds the single chart area and the legend, both named "Default", which every
            // series created in SetSeriesCnt refers to by name.
            ChartArea chartArea1 = new ChartArea();
            Legend legend1 = new Legend();
            Chart1.BackColor = System.Drawing.Color.Transparent;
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
            // Turns on the user cursor and selection on both axes, so the user can select a range
            // on the chart to zoom into.
            chartArea1.CursorX.IsUserEnabled = true;
            chartArea1.CursorX.IsUserSelectionEnabled = true;
            chartArea1.CursorX.SelectionColor = System.Drawing.SystemColors.Highlight;
            chartArea1.CursorY.IsUserEnabled = true;
            chartArea1.CursorY.IsUserSelectionEnabled = true;
            chartArea1.CursorY.SelectionColor = System.Drawing.SystemColors.Highlight;
            chartArea1.Name = "Default";
            // Manual positioning at 100% of width and height makes the plot area fill the whole
            // chart.
            chartArea1.Position.Auto = false;
            chartArea1.Position.Height = 100F;
            chartArea1.Position.Width = 100F;
            chartArea1.Position.X = 0F;
            chartArea1.Position.Y = 0F;
            chartArea1.ShadowColor = System.Drawing.Color.Transparent;
            Chart1.ChartAreas.Add(chartArea1);
            legend1.Name = "Default";

            legend1.BackColor = System.Drawing.Color.Transparent;
            legend1.Enabled = true;
            legend1.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            legend1.IsTextAutoFit = true;
            legend1.Position.Auto = true;
            Chart1.Legends.Add(legend1);
            Chart1.Name = "Chart1";
        }
        void InitializeComponent2()
        {

            InitializeComponent_chart2(chart1);

        }

        /// <summary>
        /// Only quavivo is created and disposed by this page; gage, initparam and dynarea come from
        /// the caller.
        /// </summary>
        public void Init(IPEndPoint serverep, DynArea dynarea, ITDGageService gage, IInitParamService initparam)
        {    
            // Only quavivo is created and disposed by this page; gage, initparam and dynarea stay
            // owned by the caller.
            this.gage = gage;
            this.dynarea = dynarea;
            this.initparam = initparam;
            quavivo = new QuaviVoService();

            FObjSys.Current.Connect_to_Another_OBJSys(serverep, quavivo.ID);

            // Only the position text block binds to dynarea; the rest of the page binds to the
            // page itself.
            this.textblock_position.DataContext = dynarea;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Disposes only quavivo; the objects passed into Init are left to their owner.
            quavivo.Dispose();
        }
  

        void DataBindAll(Series series, int[] grid,int PosOfGrid)
        {
            // The series is cleared first so that point index i matches grid index i, which the
            // IsEmpty step relies on. Example: PosOfGrid 10 puts grid[3] at X = 30.
            series.Points.Clear();
            for (int i = 0; i < grid.Length; i++)
            {
                series.Points.AddXY(i*PosOfGrid, grid[i]);
                if (!MyBase.ISVALIDATA(grid[i]))
                {
                    // Invalid readings stay as points but are marked empty, so the line shows a
                    // gap there instead of a spike.
                    series.Points[i].IsEmpty = true;
                }
               
            }
        }

        void SetAxisYRange(Chart chart, int[] grid)
        {
            // The Y range is computed only from valid values; if there are none, the axis keeps
            // its previous limits.
            var mapdata=grid.Where(g=>MyBase.ISVALIDATA(g));

            if (mapdata.Count() > 0)
            {
                double max = mapdata.Max();
                double min = mapdata.Min();

                    chart1.ChartAreas[0].AxisY.Maximum = max;
                    chart1.ChartAreas[0].AxisY.Minimum = min;
            }

        }



        private void button_back_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }

 
        private void button_get_Click(object sender, RoutedEventArgs e)
        {
            // The target series is captured before the asynchronous request, so the reply fills
            // the series chosen at click time even though AutoChange moves SerieIndex right after.
            Series target = chart1.Series[SerieIndex];
            quavivo.GetGrid(Direction, (object AsyncState, object retData) =>
            {
                GridInfo grid=(GridInfo)retData;
                
                DataBindAll(target,grid.data,quavivo.PosOfGrid);
                SetAxisYRange(chart1, grid.data);
            },null);
            
            //自动方向改变
            if (AutoChange)
            {
                // Advances to the next series, wrapping to 0 after the last one, and flips FORW
                // and BACKW so alternate scans go to alternate series.
                if (SerieIndex + 1 >= SeriesCnt) SerieIndex = 0;
                else this.SerieIndex++;

                if (Direction == DIRECTION.FORW) Direction = DIRECTION.BACKW;
                else Direction = DIRECTION.FORW;
            }

        }

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog s = new System.Windows.Forms.SaveFileDialog();
            s.AddExtension = true;
            s.DefaultExt = "csv";//Excel 文件格式来存储数据
            s.Filter = "*.csv|csv";
            // The default file name is the current time as yyyyMMdd_HHmmss, and the file is
            // written in GB2312 encoding.
            s.FileName = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            if (s.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
            string FileName = s.FileName;//解析后文件名

            StreamWriter sw = new StreamWriter(FileName, false, Encoding.GetEncoding("GB2312"));

            // The row count is the server grid length divided by PosOfGrid, but the loop stops
            // early once Series[0] runs out of points.
            for (int i = 0; i < quavivo.PosLen / quavivo.PosOfGrid; i++)//这个数据是出自板形服务端的 获取当前的数据组
            {
                if (i >= this.chart1.Series[0].Points.Count) break;
                string temp = "";

                // The first column is the X value taken from Series[0], and each series adds one
                // more column.
                temp = this.chart1.Series[0].Points[i].XValue.ToString();//行号
                for (int j = 0; j < this.chart1.Series.Count; j++)//组号
                {
                    // The comma is written even for missing or invalid points, so columns stay
                    // aligned. Example: with three series, a row can read "30,5,,7".
                    temp += ",";
                    if (i < chart1.Series[j].Points.Count)
                    {
                        if (MyBase.ISVALIDATA((int)this.chart1.Series[j].Points[i].YValues[0]))
                            temp += this.chart1.Series[j].Points[i].YValues[0].ToString();
                    }
                }

                sw.WriteLine(temp);

            }
            sw.Flush();
            sw.Close();

            Window_Tip.Show("成功", "保存到路径 " + FileName, TimeSpan.FromSeconds(2));
        }

        private void button_stop_Click(object sender, RoutedEventArgs e)//紧急停止扫描过程
        {
            // Sends the stop mode to the gauge; the buttons below send the ORG, FORW_PP and
            // BACKW_PP modes through the same call.
            gage.StartP2(STARTP2_MODE.STOP);
        }

        private void button_org_Click(object sender, RoutedEventArgs e)
        {
            gage.StartP2(STARTP2_MODE.ORG);
        }

        private void button_forw_Click(object sender, RoutedEventArgs e)
        {
            gage.StartP2(STARTP2_MODE.FORW_PP);
        }

        private void button_backw_Click(object sender, RoutedEventArgs e)
        {
            gage.StartP2(STARTP2_MODE.BACKW_PP);
        }

    }
}
