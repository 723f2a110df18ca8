/*
 * Turns the fixed-point measurement stream into a rolling trend. Each time-grid event from
 * FixService averages raw samples over the configured interval, smooths those averages with a
 * moving window, and appends the scaled results to a history buffer and a chart series. Init must
 * run first, because it stores the service, the settings and the chart points and subscribes the
 * handler. Statistics and a status line are recomputed per batch and exposed through
 * change-notifying properties. CSV export is accepted only while paused and runs on a separate
 * thread that reports through a callback.
 */
using LANROTEC.Thick.Base.Client;
using LANROTEC.Thick.Base.Common;
using Misc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms.DataVisualization.Charting;
using FObjBase;
using System.Text;

namespace ThickTcpUiInWindow.UIModule
{
    public class FixGraphManager : ISaveManager, INotifyPropertyChanged
    {
        private FixService mFixService;

        public FixGraphItemParam graphparam;
        /// <summary>
        /// History of smoothed values in display units (raw average divided by 100), capped at
        /// graphparam.Len. It feeds the statistics, the CSV export and GetData.
        /// </summary>
        private List<double> mDatas = new List<double>();

        /// <summary>
        /// Chart series supplied by Init. It holds one point per value when Len is at most 2000;
        /// otherwise it holds group averages, capped at 2000 points.
        /// </summary>
        private DataPointCollection mPoints; 

        private string savepath;
        public string SavePath
        {
            get { return savepath; }
            set
            {
                if (savepath != value)
                {
                    savepath = value;
                    NotifyPropertyChanged("SavePath");
                }
            }
        }

        private int autoTaget;
        public int AutoTarget
        {
            get
            {
                return autoTaget;
            }
            set
            {
                if (autoTaget != value)
                {
                    autoTaget = value;
                    NotifyPropertyChanged("AutoTarget");
                }
            }
        }

        private string state;
        public string State
        {
            get
            {
                return state;
            }
            set
            {
                if (state != value)
                {
                    state = value;
                    NotifyPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// Placeholder shown until the first completed interval, when AddPoint replaces it.
        /// </summary>
        private string calstate = "Max:null Min:null Avg:null 2σ:null";
        public string CalState
        {
            get
            {
                return calstate;
            }
            set
            {
                if (calstate != value)
                {
                    calstate = value;
                    NotifyPropertyChanged("CalState");
                }
            }
        }

        /// <summary>
        /// Statistics over the whole mDatas history, recomputed in AddPoint. Sigma is the sample
        /// standard deviation, dividing by count - 1.
        /// </summary>
        private double Avg;
        private double Max;
        private double Min;
        private double Sigma;

        /// <summary>
        /// While true the time-grid handler drops incoming data, and Save is allowed to write the
        /// file.
        /// </summary>
        private bool isPaused = false;
        public bool IsPaused
        {
            get
            {
                return isPaused;
            }
            set
            {
                if (isPaused != value)
                {
                    isPaused = value;
                    NotifyPropertyChanged("IsPaused");
                }
            }
        }

        /// <summary>
        /// The settings object is kept by reference, so later changes to its Interval, Mix or Len
        /// take effect on the next event.
        /// </summary>
        public void Init(FixService fixService, FixGraphItemParam bulkGraphItemFix, DataPointCollection points)
        {
            mFixService = fixService;
            this.graphparam = bulkGraphItemFix;
            mPoints = points;
            mFixService.RegistTimeGridEvent(new LANROTEC.Thick.Base.IService.TimeGridEventHandler(mFixService_TimeGridEvent));
        }

        /// <summary>
        /// Resets every buffer, including the partial interval in intervalSamples and pendingChartValues, so the next point
        /// starts a fresh interval; mixWindow (the moving-average window) is kept.
        /// </summary>
        public void Clear()
        {
            mDatas.Clear();
            mPoints.Clear();
            intervalSamples.Clear();
            pendingChartValues.Clear();
            intervalElapsed = TimeSpan.Zero;
        }

        /// <summary>
        /// Chart values waiting to be averaged into a single point when Len exceeds 2000. A partial
        /// group carries over between calls.
        /// </summary>
        List<double> pendingChartValues = new List<double>();

        /// <summary>
        /// Raw samples and their summed duration for the interval in progress. Both persist across
        /// events, so one interval can span several events.
        /// </summary>
        List<int> intervalSamples = new List<int>();
        TimeSpan intervalElapsed = TimeSpan.Zero;

        /// <summary>
        /// The last Mix interval averages, in raw units, used for the moving average. Clear keeps
        /// this list, so smoothing after Clear still includes older averages.
        /// </summary>
        List<int> mixWindow = new List<int>();//使用均值滤波

        void mFixService_TimeGridEvent(object sender, TimeGridEventArgs e)
        {
            //缩放系数
            const double factor = 100.0;

            // Paused data is discarded, not buffered. Samples already in intervalSamples stay
            // there and are averaged together with those that arrive after the pause.
            if (IsPaused) return;

            //间隔限制1..3000
            if (graphparam.Interval < 1) graphparam.Interval = 1;
            else if (graphparam.Interval > 3000) graphparam.Interval = 3000;

            //移动平均值限制1.。100次
            if (graphparam.Mix < 1) graphparam.Mix = 1;
            else if (graphparam.Mix > 100) graphparam.Mix = 100;

            //存储数据点限制
            if (graphparam.Len < 100) graphparam.Len = 100;
            else if (graphparam.Len > 100000) graphparam.Len = 100000;

            // The clamps above write back through the settings' setters, so bound editors show the
            // corrected values. newPoints collects the smoothed values completed during this
            // event.
            List<double> newPoints = new List<double>();

            //抽出间隔
            TimeSpan interval;
            // Intervals under 10 are scaled by 1.28, so 5 gives 64000 ticks (6.4 ms). Intervals of
            // 10 and above are plain milliseconds, so 100 gives 100 ms.
            if (graphparam.Interval < 10)
                interval = TimeSpan.FromTicks((long)(graphparam.Interval * TimeSpan.TicksPerMillisecond * 1.28));
            else
                interval = TimeSpan.FromTicks(graphparam.Interval * TimeSpan.TicksPerMillisecond);

            //求均值
            for (int i = 0; i < e.data.Length; i++)
            {
                // Each sample adds e.ts to the elapsed time, so e.ts is the duration of one
                // sample. With an e.ts of 12800 ticks and a 64000-tick interval, the fifth sample
                // closes the interval.
                intervalSamples.Add(e.data[i]);
                intervalElapsed = intervalElapsed + e.ts;
                int data = MyBase.NULL_VALUE;

                //当前间隔时间超过线程配置的间隔时间就会计算平均值
                if (intervalElapsed >= interval)
                {
                    data = MyMath.Avg(intervalSamples.ToArray());
                    intervalSamples.Clear();
                    // Subtracting instead of zeroing carries the overshoot into the next interval,
                    // so interval boundaries do not drift; for example, 7 ms elapsed against a 6.4
                    // ms interval leaves 0.6 ms.
                    intervalElapsed = intervalElapsed - interval;

                    // If the interval average is not valid data, no point is produced and the
                    // moving window is unchanged, but the interval's raw samples are still
                    // discarded.
                    if (MyBase.ISVALIDATA(data))
                    {
                        mixWindow.Add(data);
                        while (mixWindow.Count > graphparam.Mix) mixWindow.RemoveAt(0);

                        // The window average is divided by 100; for example, a window of 1200,
                        // 1210 and 1220 gives 12.1.
                        newPoints.Add(mixWindow.Average() / factor);
                    }
                }
            }

            // Status text and AddPoint run only when at least one interval completed during this
            // event.
            if (newPoints.Count > 0)
            {
                //实时刷新时间和滤波算法
                State = e.time.ToString("HH:mm:ss") + " / ";
                // This branch immediately overwrites the preceding State assignment. It mirrors
                // the interval scaling, so small settings show the scaled time rather than the raw
                // setting.
                if (graphparam.Interval >= 10)
                    State = e.time.ToString("HH:mm:ss") + " / " + interval.TotalMilliseconds.ToString("F0") + "ms";
                else
                    State = e.time.ToString("HH:mm:ss") + " / " + (graphparam.Interval * 1.28).ToString() + "ms";

                AddPoint(newPoints);
            }
        }

        /// <summary>
        /// 粗实现
        /// </summary>
        /// <param name="data"></param>
        void AddPoint(List<double> data)
        {
            // Appends the new values, then trims the oldest ones so that mDatas never exceeds Len.
            foreach (double value in data)
                mDatas.Add(value);//mDatas是一个double类型的集合，用来存储粗值

            if (mDatas.Count > graphparam.Len)
                mDatas.RemoveRange(0, mDatas.Count - graphparam.Len);

            // Mean of this batch only, scaled back by 100 and truncated to int; a single value of
            // 12.5 gives 1250.
            AutoTarget = (int)(data.Average() * 100);
            Max = mDatas.Max(); Min = mDatas.Min(); Avg = mDatas.Average();//获取最大最小平均值
            double v = mDatas.Sum(p => Math.Pow(p - Avg, 2));
            double count = mDatas.Count();
            Sigma = Math.Sqrt(v / (count - 1));

            // The statistics cover the whole history, not just the visible chart, and are shown to
            // one decimal place.
            CalState = "Max:" + Max.ToString("F1") + " Min:" + Min.ToString("F1") + " Avg:" + Avg.ToString("F1") + " 2σ:" + (Sigma * 2).ToString("F1");

            // Up to a Len of 2000 the chart mirrors mDatas point for point. Above that,
            // consecutive values are averaged in groups of Len / 2000 (integer division) and the
            // chart keeps 2000 points. For example, Len 5000 groups values in pairs and shows the
            // last 4000 values.
            if (graphparam.Len <= 2000)
            {
                foreach (double value in data)
                    mPoints.Add(new double[] { value });

                while (mPoints.Count > graphparam.Len)
                    mPoints.RemoveAt(0);
            }
            else
            {
                int len = graphparam.Len / 2000;
                foreach (double value in data)
                {
                    pendingChartValues.Add(value);
                    if (pendingChartValues.Count >= len)
                    {
                        mPoints.Add(new double[] { pendingChartValues.Average() });
                        pendingChartValues.Clear();
                    }
                }

                while (mPoints.Count > 2000)
                    mPoints.RemoveAt(0);
            }
        }

        /// <summary>
        /// Keeps the directory of the current SavePath and replaces the file name with a timestamp.
        /// When SavePath has no directory part, it falls back to drive C. Call this before Save to
        /// get a new file name.
        /// </summary>
        public void PreSave()
        {
            string dir = Path.GetDirectoryName(SavePath);
            if (string.IsNullOrEmpty(dir))
            {
                dir = "C:";
            }
            SavePath = dir + "\\" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv";
        }

        /// <summary>
        /// 抽出采集数据点并将集合导出到指定的.csv文件中
        /// </summary>
        /// <param name="AsyncDelegate"></param>
        /// <param name="AsyncState"></param>
        public void Save(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            // Save is refused unless paused: the callback gets false and nothing is written. Only
            // while paused does the handler leave mDatas unchanged during the export.
            if (!IsPaused)
            {
                if (AsyncDelegate != null)
                    AsyncDelegate.Invoke(AsyncState, false);

                return;
            }

            // The callback and its state are stored in fields for the worker thread. A second Save
            // started before the first one finishes replaces them.
            mAsyncDelegate = AsyncDelegate;
            mAsyncState = AsyncState;

            Thread t = new Thread(new ThreadStart(Output));
            t.Start();
        }
        AsyncCBHandler mAsyncDelegate;
        object mAsyncState;

        /// <summary>
        /// Overwrites the target file with a header and one row per stored value. The time column
        /// starts at 0 and advances by the effective interval, so Interval 100 gives 0.0, 100.0,
        /// 200.0. The callback receives true on success and false on any exception.
        /// </summary>
        private void Output()
        {
            string path = SavePath;

            try
            {
                using (StreamWriter stream = new StreamWriter(path, false, Encoding.GetEncoding("GB2312")))
                {
                    double interval = graphparam.Interval;
                    // Applies the same 1.28 scaling as the event handler, so the time column
                    // matches the sampling spacing.
                    if (interval < 10) interval *= 1.28;
                    double time = 0;
                    stream.WriteLine("时间(ms),数据");
                    foreach (double value in mDatas)
                    {
                        stream.WriteLine(time.ToString("F1") + "," + value.ToString("F1"));
                        time += interval;
                    }
                    stream.Flush();
                    stream.Close();
                }

                if (mAsyncDelegate != null)
                    mAsyncDelegate.Invoke(mAsyncState, true);
            }
            catch (Exception)
            {
                if (mAsyncDelegate != null)
                    mAsyncDelegate.Invoke(mAsyncState, false);
            }
        }

        /// <summary>
        /// Returns a copy of the history together with the spacing between values. The spacing uses
        /// the same 1.28 scaling for settings under 10 as the event handler.
        /// </summary>
        public double[] GetData(out TimeSpan interval)
        {
            double[] destData = mDatas.ToArray();
            long ticks;
            if (graphparam.Interval < 10)
                ticks = (long)(graphparam.Interval * 1.28 * TimeSpan.TicksPerMillisecond);
            else
                ticks = graphparam.Interval * TimeSpan.TicksPerMillisecond;
            interval = TimeSpan.FromTicks(ticks);
            return destData;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
    }
}
