/*
 * View model for a live flow chart. It wraps a BufferWindow over the weighing client's FlowList
 * and copies the current window into Values, thinned to at most 200 points, with BeginTime and
 * EndTime set from those points. Call InitData once after construction; until then the buffer,
 * client and parameters are null. Changes to the buffer's Record are deferred through
 * Poll_JustOnce into ToValues. UpdateAxisYTarget then refreshes the per-item readouts and
 * AxisYTarget, and each change to AxisYTarget recomputes the Y bounds in Update_y. When the buffer
 * stops keeping the newest data, a one-second timer counts down ten ticks and moves the buffer
 * back to the newest data.
 */
using LANROTEC.OBJComponents.Client;
using LANROTEC.Weight.Client;
using LANROTEC.Weight.Common;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using Misc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace LANROTEC.Weight.UI.Client.UIModule
{
    /// <summary>
    /// 流量数据模型
    /// </summary>
    public class FlowGraphModelView : INotifyPropertyChanged
    {
        /// <summary>
        /// Mark numbers passed with this to Poll_JustOnce. They keep the deferred Y-target job and
        /// the Values rebuild as separate scheduled jobs.
        /// </summary>
        private const int MARKNO_UPDATE_Y = 0;
        private const int MARKNO_TOVALUES = 1;

        /// <summary>
        /// 自动保持最新记时器[设置并维护 AutoKeepNewestTimeRemaining 属性]
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Taken from TDGage.Current in InitData. It supplies FlowList for the buffer, the Items
        /// list used to build series, and Accessory for the Y target.
        /// </summary>
        private WeightSystemClient weightSystemClient;

        /// <summary>
        /// 用于维护采集的缓冲区
        /// </summary>
        public BufferWindow<LanrotecData_Flow> bufferWindow;

        /// <summary>
        /// The shared SysParam graph parameters: window size, Y range mode and Y half-range.
        /// </summary>
        public FlowGraphParams graphParams;



        /// <summary>
        /// 限定 Chart 中的显示点数。
        /// </summary>
        /// <remarks>
        /// 用于防止在数据源很多时，实时刷新画面导致耗时太多，画面刷新过慢。
        /// </remarks>
        private const int ValuesCap = 200;

        /// <summary>
        /// 自动保持 最新 的周期计数器
        /// </summary>
        public int AutoKeepNewestTimeRemaining
        {
            get { return _AutoKeepNewestTimeRemaining; }
            set
            {
                // Raises PropertyChanged only on a real change, so the per-second countdown
                // notifies once per tick.
                if (_AutoKeepNewestTimeRemaining == value) return;
                _AutoKeepNewestTimeRemaining = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AutoKeepNewestTimeRemaining)));
            }
        }
        /// <summary>
        /// 自动保持 最新 的周期。建议和 log 周期等同。
        /// </summary>
        private const int AutoKeepNewestTimeCounter = 10;
        /// <summary>
        /// Seconds left before the timer calls MoveNewest. Newest, Next and Pre reset it to 10, so
        /// each navigation restarts the countdown.
        /// </summary>
        private int _AutoKeepNewestTimeRemaining;

        /// <summary>
        /// 获取或设置图表的具体数据
        /// </summary>
        /// <value>
        /// The values.
        /// </value>
        public ChartValues<LanrotecData_Flow> Values
        {
            get { return _Values; }
            set
            {
                if (Equals(_Values, value)) return;
                _Values = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Values)));
            }
        }
        private ChartValues<LanrotecData_Flow> _Values;
        /// <summary>
        /// 从数据集合中读取数据到 Values 集合
        /// </summary>
        private int values_i;

        /// <summary>
        /// Switched between ConfigurationAll, which plots Total, and a per-item mapper built in
        /// SelectABC.
        /// </summary>
        public CartesianMapper<LanrotecData_Flow> Mapper
        {
            get { return _Mapper; }
            set
            {
                if (Equals(_Mapper, value)) return;
                _Mapper = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Mapper)));
            }
        }
        private CartesianMapper<LanrotecData_Flow> _Mapper;


        /// <summary>
        /// Y轴(实时流速)的颜色
        /// </summary>
        /// <value>
        /// The stroke.
        /// </value>
        public Brush Stroke
        {
            get { return _Stroke; }
            set
            {
                if (Equals(_Stroke, value)) return;
                _Stroke = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Stroke)));
            }
        }
        private Brush _Stroke;


        /// <summary>
        /// 获取或设置具体格式化DateTime的函数
        /// </summary>
        /// <value>
        /// The date time formatter.
        /// </value>
        public Func<double, string> DateTimeFormatter
        {
            get { return _DateTimeFormatter; }
            set
            {
                if (Equals(_DateTimeFormatter, value)) return;
                _DateTimeFormatter = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DateTimeFormatter)));
            }
        }
        private Func<double, string> _DateTimeFormatter;

        public Func<double, string> YFormatter
        {
            get { return _YFormatter; }
            set
            {
                if (Equals(_YFormatter, value)) return;
                _YFormatter = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(YFormatter)));
            }
        }
        private Func<double, string> _YFormatter;

        /// <summary>
        /// Centre of the fixed Y range. It is written by the TotalFlowSetting link made in InitData
        /// and by UpdateAxisYTarget. The handler added in InitData calls Update_y on every change.
        /// </summary>
        public double AxisYTarget
        {
            get { return _AxisYTarget; }
            set
            {
                if (_AxisYTarget == value) return;
                _AxisYTarget = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AxisYTarget)));
            }
        }
        private double _AxisYTarget;
        /// <summary>
        /// Y轴最大值
        /// </summary>
        public double MaxValue
        {
            // double.NaN while the Y range is automatic; otherwise AxisYTarget plus AxisYRange.
            get { return _MaxValue; }
            set
            {
                if (_MaxValue == value) return;
                _MaxValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaxValue)));
            }
        }
        /// <summary>
        /// Y轴最大值
        /// </summary>
        private double _MaxValue;
        /// <summary>
        /// Y轴最小值
        /// </summary>
        public double MinValue
        {
            get { return _MinValue; }
            set
            {
                if (_MinValue == value) return;
                _MinValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MinValue)));
            }
        }
        private double _MinValue;

        /// <summary>
        /// 数据采集的开始时间
        /// 也是最旧时间
        /// </summary>
        public DateTime BeginTime
        {
            get { return _BeginTime; }
            set
            {
                // Set by ToValues from the first shown point, or DateTime.MinValue when nothing is
                // shown.
                if (DateTime.Equals(_BeginTime, value)) return;
                _BeginTime = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BeginTime)));
            }
        }
        /// <summary>
        /// last begin time of BufferWindow.Record
        /// </summary>
        private DateTime _BeginTime;
        /// <summary>
        /// 数据采集的结束时间
        /// 也是最新时间
        /// </summary>
        public DateTime EndTime
        {
            get { return _EndTime; }
            set
            {
                if (DateTime.Equals(_EndTime, value)) return;
                _EndTime = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EndTime)));
            }
        }
        /// <summary>
        /// last end time  of BufferWindow.Record
        /// </summary>
        private DateTime _EndTime;


        /// <summary>
        /// One entry per item of weightSystemClient.Items, in the same order, so an entry's Index
        /// matches its position in each record's Items.
        /// </summary>
        public ObservableCollection<FlowGraphModelView_Item> Items { get; private set; }

        public double TotalFlow
        {
            get { return _TotalFlow; }
            set
            {
                if (_TotalFlow == value) return;
                _TotalFlow = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalFlow)));
            }
        }
        private double _TotalFlow;


        public FlowGraphModelView()
        {
            this.Items = new ObservableCollection<FlowGraphModelView_Item>();
            // X is the record time in ticks and Y is the total flow. DateTimeFormatter turns the
            // tick value back into a time.
            this.ConfigurationAll = Mappers.Xy<LanrotecData_Flow>()
                .X(value => value.Time.Ticks)   //use DateTime.Ticks as X
                .Y(value => value.Total);
            Init();
        }

        private CartesianMapper<LanrotecData_Flow> ConfigurationAll;
        /// <summary>
        /// Values must exist before InitData calls ToValues, which clears it and refills it.
        /// </summary>
        private void Init()
        {
            //let's set how to display the Y and X values
            DateTimeFormatter = value => new DateTime((long)value).ToString("HH:mm:ss");
            // One decimal place, so 12.34 is shown as "12.3".
            YFormatter = value => value.ToString("F1");

            //and the series to show

            Values = new ChartValues<LanrotecData_Flow>();

        }
        /// <summary>
        /// The order of these steps matters. The buffer is built before ToValues, the Record
        /// handler and the Update_y handlers. The timer is created before the buffer's
        /// PropertyChanged subscription, because that handler starts and stops it.
        /// </summary>
        public void InitData()
        {
            this.graphParams = SysParam.Current.GraphParams;
            this.weightSystemClient = TDGage.Current.mWeighterCsService;

            this.bufferWindow = new BufferWindow<LanrotecData_Flow>(weightSystemClient.FlowList, graphParams.WindowSize);


            // Links graphParams.WindowSize with bufferWindow.Size by property name.
            BindingOperations.SetBinding(graphParams, "WindowSize", bufferWindow, "Size");


            // Links the client's TotalFlowSetting to AxisYTarget, which drives the fixed Y range.
            BindingOperations.SetBinding(weightSystemClient.Accessory, "TotalFlowSetting", this, "AxisYTarget");

            ToValues();
            this.bufferWindow.Record.CollectionChanged += (s, e) =>
            {
                // Rebuilding is deferred and keyed by MARKNO_TOVALUES rather than done inside the
                // collection event.
                FObjBase.PollModule.Current.Poll_JustOnce(() =>
                {
                    ToValues();
                }, this, MARKNO_TOVALUES);
            };

            // Starts in the same all-items state that SelectAll restores: black stroke and the
            // Total mapper.
            Stroke = new SolidColorBrush(Colors.Black);
            Mapper = ConfigurationAll;


            BindingSeries();
            // Re-checks the series items whenever the client resets its item list.
            weightSystemClient.ResetItemsEvent += BindingSeries;

            //刷新 Y 范围
            Update_y();

            this.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "AxisYTarget")
                    Update_y();
            };

            // Either a mode switch or a new half-range recomputes MaxValue and MinValue.
            this.graphParams.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsAxisYRangeAuto")
                {
                    Update_y();
                }
                else if (e.PropertyName == "AxisYRange")
                {
                    Update_y();
                }
            };


            // Ticks once per second but is only started when the buffer leaves keep-newest mode.
            this.timer = new DispatcherTimer();
            this.timer.Interval = TimeSpan.FromSeconds(1);
            this.timer.Tick += Timer_Tick;
            this.bufferWindow.PropertyChanged += BufferWindow_PropertyChanged;
        }


        private void Record_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    if (bufferWindow.Size <= ValuesCap)
                        foreach (var item in e.NewItems)
                        {
                            Values.Add((LanrotecData_Flow)item);
                        }
                    else
                    {
                        foreach (var item in e.NewItems)
                        {
                            values_i++;
                            if (values_i > (bufferWindow.Size / ValuesCap))
                            {
                                values_i -= (bufferWindow.Size / ValuesCap);
                                Values.Add((LanrotecData_Flow)item);
                            }

                        }
                    }
                    while (Values.Count() > this.bufferWindow.Size)
                        Values.RemoveAt(0);
                    //更新 Y 
                    UpdateAxisYTarget();
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    values_i = 0;
                    Values.Clear();
                    break;

            }
        }


        /// <summary>
        /// Worked case: the counter is reset to 10, then ten ticks bring it to 0. The window then
        /// jumps to the newest data and the counter goes back to 10.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            AutoKeepNewestTimeRemaining--;
            if (AutoKeepNewestTimeRemaining <= 0)
            {
                AutoKeepNewestTimeRemaining = AutoKeepNewestTimeCounter;
                this.bufferWindow.MoveNewest();
            }
        }

        /// <summary>
        /// Leaving keep-newest mode starts a fresh countdown of 10 and the timer; returning to it
        /// stops the timer.
        /// </summary>
        private void BufferWindow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsKeepNewest")
            {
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
        /// 绑定曲线集合到数据源上
        /// </summary>
        private void BindingSeries()
        {
            // Rebuilds only when the counts differ. With equal counts, the existing entries keep
            // their titles, colours and visibility.
            if (Items.Count != weightSystemClient.Items.Count)
            {
                Items.Clear();
                for (int i = 0; i < weightSystemClient.Items.Count; i++)
                {
                    // New entries start Hidden, so no single item is selected and the Y centre
                    // falls back to the total.
                    var item = new FlowGraphModelView_Item()
                    {
                        Title = weightSystemClient.Items[i].Number,
                        Fill = weightSystemClient.Items[i].Color,
                        Visibility = Visibility.Hidden,
                        Index = i,
                    };
                    Items.Add(item);

                }

                UpdateAxisYTarget();
            }
        }

        private void ToValues()
        {
            // Up to 200 records are copied as they are. Larger windows are sampled at evenly
            // spaced indexes.
            if (bufferWindow.Record.Count <= ValuesCap)
            {
                Values.Clear();
                Values.AddRange(bufferWindow.Record);
            }
            else
            {
                Values.Clear();
                var temp = new List<LanrotecData_Flow>();
                for (int i = 0; i < ValuesCap; i++)
                {
                    // Integer index. With 1000 records, j is 0, 5, 10, … 995, so every fifth
                    // record is shown and records 996 to 999 fall between samples.
                    int j = i * bufferWindow.Record.Count / ValuesCap;
                    temp.Add(bufferWindow.Record[j]);
                }
                Values.AddRange(temp);
            }

            // The time span and Y target follow the shown points only. An empty window resets both
            // times to DateTime.MinValue.
            if (Values.Count() > 0)
            {
                BeginTime = Values.First().Time;
                EndTime = Values.Last().Time;
                //更新 Y
                UpdateAxisYTarget();
            }
            else
            {
                BeginTime = DateTime.MinValue;
                EndTime = DateTime.MinValue;
            }
        }

        private void Update_y()
        {
            // In automatic mode both bounds become NaN, leaving them unset.
            if (graphParams.IsAxisYRangeAuto)
            {
                MaxValue = double.NaN;
                MinValue = double.NaN;
            }
            else
            {
                // Example: with a target of 150 and a range of 20, the axis spans 130 to 170.
                MaxValue = this.AxisYTarget + graphParams.AxisYRange;
                MinValue = this.AxisYTarget - graphParams.AxisYRange;
            }
        }
        private void UpdateAxisYTarget()
        {
            // Deferred under MARKNO_UPDATE_Y. It reads the latest shown point when it runs.
            FObjBase.PollModule.Current.Poll_JustOnce(() =>
            {

                if (Values.Count() == 0) return;
                var m = Values.Last();
                // Copies each item's flow from the newest record into Items by position. Items
                // must hold at least as many entries as the record.
                for (int i = 0; i < m.Items.Count(); i++)
                {
                    Items[i].Value = m.Items[i].Flow;
                }
                this.TotalFlow = m.Total;

                //设置 Y 的中心值
                var y_center = TotalFlow;
                try
                {
                    // First throws when no item is visible. The catch then leaves the centre at
                    // the total flow.
                    var item = Items.First(i => i.Visibility == System.Windows.Visibility.Visible);
                    if (item != null)
                        y_center = item.Value;
                }
                catch { }

                // The cast truncates the centre, so 152.7 becomes 152.
                this.AxisYTarget = (int)y_center;
            }, this, MARKNO_UPDATE_Y);
        }


        public void Newest()
        {
            // Resets the auto-return countdown so a user who is browsing gets a full 10 seconds
            // after each move.
            this.AutoKeepNewestTimeRemaining = AutoKeepNewestTimeCounter;
            bufferWindow.MoveNewest();
        }


        public void Next()
        {
            this.AutoKeepNewestTimeRemaining = AutoKeepNewestTimeCounter;
            bufferWindow.MoveNextPage();
        }

        public void Pre()
        {
            this.AutoKeepNewestTimeRemaining = AutoKeepNewestTimeCounter;
            bufferWindow.MovePrePage();
        }


        /// <summary>
        /// Hides every item and plots the total again in black.
        /// </summary>
        public void SelectAll()
        {
            foreach (FlowGraphModelView_Item item in Items)
            {
                item.Visibility = System.Windows.Visibility.Hidden;
            }
            Stroke = new SolidColorBrush(Colors.Black);
            Mapper = ConfigurationAll;

            UpdateAxisYTarget();
        }
        /// <summary>
        /// Shows only the chosen item, draws in its colour, and plots its flow by Index.
        /// </summary>
        public void SelectABC(FlowGraphModelView_Item item)
        {

            foreach (FlowGraphModelView_Item i in Items)
            {
                if (i == item)
                {
                    //選中
                    i.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    //未选中
                    i.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            Stroke = item.Fill;
            Mapper = (new GetMapperOfLanrotecData_Flow(item.Index)).GetCartesianMapper();

            UpdateAxisYTarget();
        }

        /// <summary>
        /// Keeps the item index in a field so the Y function plots a fixed position in each
        /// record's Items.
        /// </summary>
        private class GetMapperOfLanrotecData_Flow
        {
            private int Index = 0;
            public GetMapperOfLanrotecData_Flow(int index)
            {
                Index = index;
            }
            public CartesianMapper<LanrotecData_Flow> GetCartesianMapper()
            {
                return Mappers.Xy<LanrotecData_Flow>()
                .X(value => value.Time.Ticks)   //use DateTime.Ticks as X
                .Y(Y_func);
            }

            private double Y_func(LanrotecData_Flow value)
            {
                // A record with too few items gives NaN. For example, index 3 on a record with 2
                // items yields NaN instead of an exception.
                if (Index < value.Items.Count())
                    return value.Items[Index].Flow;
                else
                    return double.NaN;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copies the handler to a local first, so a handler removed between the check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
    }
}
