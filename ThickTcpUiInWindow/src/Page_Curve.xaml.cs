/*
 * Shows a list of curve points, each an AD reading paired with a Value, in a data grid, and plots
 * them on a Windows Forms chart. Init creates the curve service, connects it to the server, binds
 * the page and grid to it and subscribes to its changes. A "Flag" change, an added cell or any
 * property change on an added cell redraws the whole chart through DataBindAll, and removing cells
 * redraws it as well. The scale button rescales every AD by a ratio, and the apply button sends
 * the service's data after a password check. Init must run before unload or any button, because
 * every handler uses mCurveService and only Init sets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Specialized;
using System.Windows.Threading;
using LANROTEC.ControlLibrary;
using LANROTEC.Thick.Base.Common;
using System.Windows.Forms.DataVisualization.Charting;

namespace ThickTcpUiInWindow
{
    public partial class Page_Curve : Page
    {
#region field

        /// <summary>
        /// Holds the Curves list that feeds both the grid and the chart. It is created in Init and
        /// disposed in Page_Unloaded.
        /// </summary>
        LANROTEC.Thick.Base.Client.CurveService mCurveService;
        
#endregion

#region prop
#endregion

#region Init

        public Page_Curve()
        {
            InitializeComponent();
            // Runs after InitializeComponent so that chart1 from the XAML already exists when the
            // area, legend and series are added.
            InitializeComponent2();
        }
        void InitializeComponent2()
        {
            #region Check_Chart_Initial

            //屏幕打印控件的背景色设置为透明，这样可以利用打印控件自己的背景色，效果更好
            chart1.Name = "chart1";

            // These parts link by name: the series points at area "Default" and legend "Default",
            // and DataBindAll looks the series up as "Series 1". Renaming any of them must be
            // matched in both places.
            ChartArea chartArea2 = new ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend2 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series2 = new System.Windows.Forms.DataVisualization.Charting.Series();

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
            // The legend is added but stays hidden.
            legend2.Enabled = false;
            legend2.Font = new System.Drawing.Font("Trebuchet MS", 8.25F, System.Drawing.FontStyle.Bold);
            legend2.IsTextAutoFit = false;
            this.chart1.Legends.Add(legend2);

            //---------------------- 表格 Series2 的属性 ----------------------------
            series2.Name = "Series 1";
            series2.BorderColor = System.Drawing.Color.FromArgb(180, 26, 59, 105);
            series2.BorderWidth = 3;
            series2.ChartArea = "Default";
            series2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
            series2.Color = System.Drawing.Color.FromArgb(220, 65, 140, 240);
            series2.Legend = "Default";
            series2.MarkerSize = 8;
            series2.MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Circle;
            series2.ShadowColor = System.Drawing.Color.Black;
            series2.ShadowOffset = 2;
            // X is a double because DataBindAll divides Value by 100.0, and Y holds the integer
            // AD.
            series2.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Double;
            series2.YValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Int32;
            this.chart1.Series.Add(series2);
            chart1.BackColor = System.Drawing.Color.Transparent;

            #endregion
        } 
        void button_apply_Click(object sender, RoutedEventArgs e)
        {
            // Apply runs and the tip shows only when the password window grants level1; otherwise
            // nothing is sent.
            if (Window_Password.Authorize(WINDOW_PASSWORD_USERLEVEL.level1))
            {
                mCurveService.Apply();
                Window_Tip.Show("应用成功", null, TimeSpan.FromSeconds(2));   
            }
        }
        public void Init(System.Net.IPEndPoint serverep)
        {
            mCurveService = new LANROTEC.Thick.Base.Client.CurveService();
            // Links the new service object, by its ID, to the object system at serverep, so its
            // bound data comes from that server.
            FObjBase.FObjSys.Current.Connect_to_Another_OBJSys(serverep, mCurveService.ID);

            this.DataContext = mCurveService;
            datagrid.ItemsSource = mCurveService.Curves;

            mCurveService.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(mCurveService_PropertyChanged);
            mCurveService.Curves.CollectionChanged += new NotifyCollectionChangedEventHandler(Curves_CollectionChanged);
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        void mCurveService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only "Flag" triggers a redraw; other service property changes are ignored here.
            if (e.PropertyName == "Flag")
            {
                DataBindAll();
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Disposes the service that Init created.
            mCurveService.Dispose();
        }
#endregion
        /// <summary>
        /// Fires for any property of any cell added after Init, so editing one AD or Value in the
        /// grid redraws the whole chart.
        /// </summary>
        void _c_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DataBindAll();
        }
        void Curves_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // For Add, the new cells are subscribed before the single redraw. Replace, Move and
            // Reset actions leave the chart as it is.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (CurveCell _c in e.NewItems)
                {
                    _c.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_c_PropertyChanged);
                }
                DataBindAll();
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // DataBindAll runs once for each removed cell.
                foreach (CurveCell _c in e.OldItems)
                {
                    DataBindAll();
                }
            }
        }
        /// <summary>
        /// Rebuilds the series from scratch. Each cell becomes a marked point at (Value/100, AD).
        /// Between a cell and the next one, unmarked filler points step AD by 100 toward the next
        /// AD, with x taken from AD2Value. Example: ADs 1000 then 1250 give fillers at 1100 and
        /// 1200; the step to 1300 is at or past 1250, so it stops.
        /// </summary>
        void DataBindAll()
        {
            chart1.Series["Series 1"].Points.Clear();
            for (int i = 0; i < mCurveService.Curves.Count(); i++)
            {
                int y = mCurveService.Curves[i].AD;
                int x = mCurveService.Curves[i].Value;
                this.chart1.Series["Series 1"].Points.AddXY(x / 100.0, y);

                // The last cell has no successor, so it gets no fillers.
                if (i + 1 > mCurveService.Curves.Count() - 1)
                    continue;
                //插值，步长100
                int n = 100;
                bool flag = true;
                // flag true means stepping down. Equal ADs also take this branch: the first step
                // lands at or below the next AD and breaks, so no fillers are added.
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
                        y += n;
                        if (y >= mCurveService.Curves[i + 1].AD)
                            break;
                    }
                    // Converts the filler's AD to a value with the service's AD2Value in OrgAD
                    // mode. The result is in the same units as Value, hence the same /100 below.
                    x = mCurveService.AD2Value(y, AD2ValueFlag.OrgAD);
                    this.chart1.Series["Series 1"].Points.AddXY(x / 100.0, y);
                    // Removes the marker from the point just added, so circles show only at the
                    // real cells.
                    this.chart1.Series["Series 1"].Points[this.chart1.Series["Series 1"].Points.Count()-1].MarkerStyle = MarkerStyle.None;
                }
            }
        }
        private void button_scale_Click(object sender, RoutedEventArgs e)
        {
            // Needs at least two cells; with zero or one, the button does nothing.
            if (mCurveService.Curves.Count > 1)
            {
                Window_ADScale _w = new Window_ADScale();
                // Old and New both start at the first cell's AD for the user to edit.
                _w.Old = mCurveService.Curves[0].AD;
                _w.New = mCurveService.Curves[0].AD;
                _w.Owner = COMMON.GetWindow(this);
                if (_w.ShowDialog() == true)
                {
                    // Skips the change when nothing changed or either value is zero, which avoids
                    // dividing by zero and setting every AD to zero.
                    if (_w.Old != _w.New && _w.New != 0 && _w.Old != 0)
                    {
                        // Example: Old 2000 and New 2200 give _r = 1.1, so an AD of 1500 becomes
                        // 1650. The int cast drops any fraction.
                        double _r = (double)_w.New / (double)_w.Old;
                        for (int i = 0; i < mCurveService.Curves.Count(); i++)
                        {
                            mCurveService.Curves[i].AD = (int)(_r * (mCurveService.Curves[i].AD));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fixes the generic EnumToIsCheckedConverter to CurveType, giving a non-generic type that XAML
    /// resources can name.
    /// </summary>
    public class CurveTypeConverter : ThickTcpUiInWindow.Converter.EnumToIsCheckedConverter<CurveType>
    {
        public CurveTypeConverter()
        {
        }
    }

    /// <summary>
    /// Same pattern as CurveTypeConverter, but for CurveCorrectWay.
    /// </summary>
    public class CurveCorrectWayConverter : ThickTcpUiInWindow.Converter.EnumToIsCheckedConverter<CurveCorrectWay>
    {
        public CurveCorrectWayConverter()
        {
        }
    }
}
