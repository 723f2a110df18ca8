/*
 * Finds the film edges in one probe scan by comparing each sample with an air-temperature AD
 * level, optionally moves those edges outward with a smoothed-gradient check, and stores the
 * result for each scan direction in micrometres. FindFilm is the entry point: it converts the
 * Valid range into sample indexes, runs the threshold search and the optional refinement, writes
 * the edge pair into border[0] or border[1], and recomputes Width and Mid. GetBorder,
 * GetBoltRange, GetBoltRange2 and GetScanRange then read those stored edges and shrink or widen
 * them by the sensor and safety distances. Property changes, including changes inside the nested
 * ranges, are raised through PropertyChanged, and the settings named in GetSavePropertyNames are
 * persisted to an XML file.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace LANROTEC.Thick.Base.Server
{
    /// <summary>
    /// 膜卷检查
    /// </summary>
    public class BorderSearch : LANROTEC.Thick.Base.IService.IBorderSearchService, INotifyPropertyChanged, Misc.ISaveToXml
    {
        /// <summary>
        /// 是否启动膜卷检查
        /// </summary>
        public bool Enable
        {
            get { return enable; }
            set 
            {
                // Only a real change raises the notification, so writing the same value again
                // stays silent; most setters here follow this pattern.
                if (enable != value)
                {
                    enable = value;
                    NotifyPropertyChanged("Enable");
                }
            }
        }
        /// <summary>
        /// 是否破损检查
        /// </summary>
        public bool IsBreakDetect
        {
            get { return isbreakdetect; }
            set
            {
                if (isbreakdetect != value)
                {
                    isbreakdetect = value;
                    NotifyPropertyChanged("IsBreakDetect");
                }
            }
        }

        /// <summary>
        /// 前后边界搜索的范围 单位 um
        /// </summary>
        public Misc.Range Valid//有效搜索范围
        {
            get { return valid; }
        }

        /// <summary>
        /// 后看膜边界
        /// </summary>
        public Misc.Range Border_Backw//后看梯度边界搜索
        {
            // Backward scans (反方向) write into border[1], so this range holds what FindFilm last
            // stored for that direction, or the NULL_VALUE marks left by Init.
            get { return border[1]; }
        }
        /// <summary>
        /// 前看膜边界
        /// </summary>
        public Misc.Range Border_Forw//前看梯度边界搜索
        {
            // Forward scans, and any direction other than 反方向, write into border[0].
            get { return border[0]; }
        }
        /// <summary>
        /// Set by FindFilm and Init: the averaged film width minus SensorWidth plus 1, in the same
        /// micrometre units as the borders.
        /// </summary>
        public int Width
        {
            get { return width; }
            protected set
            {
                if (width != value)
                {
                    width = value;
                    NotifyPropertyChanged("Width");
                }
            }
        }
        /// <summary>
        /// Centre of the film in micrometres; Init and Default reset it to Valid.Mid until a border
        /// is found.
        /// </summary>
        public int Mid
        {
            get { return mid; }
            protected set
            {
                if (mid != value)
                {
                    mid = value;
                    NotifyPropertyChanged("Mid");
                }
            }
        }
        /// <summary>
        /// 是否人工干预
        /// </summary>
        public bool TempADBySet
        {
            get { return tempADBySet; }
            // When true, new CurrTempAD readings are no longer copied into TempAD, so a manually
            // entered air level stays in force.
            set
            {
                if (tempADBySet != value)
                {
                    tempADBySet = value;
                    NotifyPropertyChanged("TempADBySet");
                }
            }
        }
        /// <summary>
        /// 实际空气温度AD
        /// </summary>
        public int CurrTempAD
        {
            get { return currtempad; }
            // Each change is mirrored into TempAD by BorderSearch_PropertyChanged unless
            // TempADBySet is on.
            set
            {
                if (currtempad != value)
                {
                    currtempad = value;
                    NotifyPropertyChanged("CurrTempAD");
                }
            }
        }
        /// <summary>
        /// 空气温度AD
        /// </summary>
        public int TempAD
        {
            // This is the air reference used by the threshold search: a valid sample counts as
            // film when it differs from this value by more than TempRange.
            get { return tempad; }
            set
            {
                if (tempad != value)
                {
                    tempad = value;
                    NotifyPropertyChanged("TempAD");
                }
            }
        }
        /// <summary>
        /// 温度差值
        /// </summary>
        public int TempRange
        {
            get { return temprange; }
            set
            {
                if (temprange != value)
                {
                    temprange = value;
                    NotifyPropertyChanged("TempRange");
                }
            }
        }

        /// <summary>
        /// 传感器中心到探头边缘距离 单位：um
        /// </summary>
        public int N
        {
            get { return n; }
            // Unlike most setters here, N, N2 and N3 raise PropertyChanged on every write, even
            // when the value is unchanged.
            set
            {
                n = value;
                NotifyPropertyChanged("N");
            }
        }
        /// <summary>
        /// 传感器宽度 单位：um
        /// </summary>
        public int SensorWidth
        {
            get { return sensorwidth; }
            set
            {
                if (sensorwidth != value)
                {
                    sensorwidth = value;
                    NotifyPropertyChanged("SensorWidth");
                }
            }
        }
        /// <summary>
        /// 探头到螺栓中心的安全距离 单位：um
        /// </summary>
        public int N2
        {
            get { return n2; }
            set
            {
                n2 = value;
                NotifyPropertyChanged("N2");
            }
        }
        /// <summary>
        /// 边界边缘向内缩进距离 单位：um
        /// </summary>
        public int N3
        {
            get { return n3; }
            set
            {
                n3 = value;
                NotifyPropertyChanged("N3");
            }
        }

        /// <summary>
        /// Holds the last scan laid out on the full probe grid, as filled by FindFilm; the setter
        /// is protected, so outside code can only read it.
        /// </summary>
        public int[] Datas
        {
            get { return datas; }
            protected set
            {
                datas = value;
            }
        }

        /// <summary>
        /// The handlers are attached after Default, so the default values are set before anyone
        /// listens; this constructor does not call Load and keeps the default file name.
        /// </summary>
        public BorderSearch()
        {
            Default();
            this.PropertyChanged += new PropertyChangedEventHandler(BorderSearch_PropertyChanged);
            Valid.PropertyChanged += new PropertyChangedEventHandler(Valid_PropertyChanged);
            Border_Forw.PropertyChanged += new PropertyChangedEventHandler(Border_Forw_PropertyChanged);
            Border_Backw.PropertyChanged += new PropertyChangedEventHandler(Border_Backw_PropertyChanged);
        }
        public BorderSearch(string param_path)
        {
            // A null or empty path keeps the default file name "bordersearch.xml".
            if (!string.IsNullOrEmpty(param_path))
                this.param_path = param_path;
            Default();
            this.PropertyChanged += new PropertyChangedEventHandler(BorderSearch_PropertyChanged);
            Valid.PropertyChanged += new PropertyChangedEventHandler(Valid_PropertyChanged);
            Border_Forw.PropertyChanged += new PropertyChangedEventHandler(Border_Forw_PropertyChanged);
            Border_Backw.PropertyChanged += new PropertyChangedEventHandler(Border_Backw_PropertyChanged);
            // Load runs after Default and after the handlers are attached, so values read from the
            // file are applied on top of the defaults.
            Load();
        }
        private void Default()
        {
            // Default TempAD of -1 replaces the 50000 field initializer, and Mid is taken from the
            // 1200..7400 um Valid range set just above.
            Enable = false;//默认关闭
            Valid.Begin = 1200;
            Valid.End = 7400;
            Init();
            TempAD = -1;
            N = 20;
            N2 = 400;
            N3 = 1000;
            SensorWidth = 250;
            Width = 0;
            Mid = Valid.Mid;
            TempRange = 500;
        }

        /// <summary>
        /// Each of these three handlers re-raises a change inside a nested range under the owning
        /// property's name, so a listener on this object also sees edits to that range's Begin or
        /// End.
        /// </summary>
        void Border_Backw_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("Border_Backw");
        }

        void Border_Forw_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("Border_Forw");
        }

        void Valid_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("Valid");
        }

        /// <summary>
        /// Keeps TempAD following the live air reading; once TempADBySet is true, TempAD keeps
        /// whatever value was last written to it.
        /// </summary>
        void BorderSearch_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrTempAD")
            {
                if(!TempADBySet)
                    TempAD = CurrTempAD;
            }
        }
       
        /// <summary>
        /// Index 0 is the forward-scan border and index 1 the backward-scan border, both in
        /// micrometres; NULL_VALUE in Begin marks a direction with no film found.
        /// </summary>
        protected Misc.Range[] border = new Misc.Range[2] { new Misc.Range(), new Misc.Range() };//搜索范围
        /// <summary>
        /// Only a getter exposes this range, but callers can still change its Begin and End through
        /// the returned object.
        /// </summary>
        private Misc.Range valid = new Misc.Range();

       /// <summary>
       /// 初始化
       /// </summary>
        public void Init()
        {
            // Clears both borders to NULL_VALUE, so GetScanRange falls back to the full Valid
            // range and GetBorder reports no film until FindFilm succeeds again.
            Border_Backw.Begin = Misc.MyBase.NULL_VALUE;
            Border_Backw.End = Misc.MyBase.NULL_VALUE;
            Border_Forw.Begin = Misc.MyBase.NULL_VALUE;
            Border_Forw.End = Misc.MyBase.NULL_VALUE;
            Width = 0;
            Mid = Valid.Mid;
        }
        /// <summary>
        /// 获取搜索范围
        /// </summary>
        /// <returns></returns>
        public Misc.Range GetScanRange()
        {
            // Wraps the out-parameter overload in a new Range.
            int posBegin, posEnd;
            GetScanRange(out posBegin, out posEnd);
            return new Misc.Range(){Begin = posBegin,End = posEnd};
        }
        /// <summary>
        /// 获取搜索范围
        /// </summary>
        /// <param name="posBegin"></param>
        /// <param name="posEnd"></param>
        public void GetScanRange(out int posBegin, out int posEnd)
        {
            // The next scan covers the known film plus N3 on each side, clamped to Valid; with no
            // border known it is Valid itself. For example, Valid 1200..7400, forward 2000..6000,
            // backward 2100..6100 and N3 1000 give the union 2000..6100, widened to 1000..7100,
            // and the begin clamps to 1200, so the result is 1200..7100.
            bool isborderforw = false;
            bool isborderbackw = false;
            // Only Begin is tested, so a border whose Begin is set counts as found whatever its
            // End holds.
            if (Border_Forw.Begin != Misc.MyBase.NULL_VALUE)
            {
                isborderforw = true;
            }
            if (Border_Backw.Begin != Misc.MyBase.NULL_VALUE)
            {
                isborderbackw = true;
            }

            int pb = valid.Begin;
            int pe = valid.End;
            if (isborderforw & isborderbackw)
            {
                pb = Math.Min(Border_Forw.Begin, Border_Backw.Begin) - N3;
                pe = Math.Max(Border_Forw.End, Border_Backw.End) + N3;
            }
            else if (isborderforw)
            {
                pb = Border_Forw.Begin - N3;
                pe = Border_Forw.End + N3;
            }
            else if (isborderbackw)
            {
                pb = Border_Backw.Begin - N3;
                pe = Border_Backw.End + N3;
            }

            if (pb < valid.Begin)
                pb = valid.Begin;
            if (pe > valid.End)
                pe = valid.End;

            posBegin = pb;
            posEnd = pe;
        }
        /// <summary>
        /// 空气温度判断
        /// </summary>
        /// <param name="dat"></param>
        /// <param name="pre"></param>
        /// <returns></returns>
        private bool IsNULL(int dat, bool pre)
        {
            // Returns true when the sample looks like air. With a known TempAD, a valid sample
            // within TempRange of it is air, and an invalid sample returns pre, the caller's
            // previous verdict. Without a TempAD, only an invalid sample counts as air.
            if (TempAD != Misc.MyBase.NULL_VALUE)
            {
                if (!Misc.MyBase.ISVALIDATA(dat))
                {
                    return pre;
                }
                if (Math.Abs(TempAD - dat) < TempRange)
                {
                    return true;
                }
            }
            else
            {
                if (!Misc.MyBase.ISVALIDATA(dat))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// 膜边界搜索通过阈值对比
        /// </summary>
        /// <param name="validbegin_grid">搜索起点 单位：采样点索引位置</param>
        /// <param name="validend_grid">搜索终点 单位：采样点索引位置</param>
        /// <param name="tempad">空气温度</param>
        /// <param name="temprange">温度差值</param>
        /// <param name="borderbegin_grid">膜起始边界 单位：采样点索引位置</param>
        /// <param name="borderend_grid">膜终止边界 单位：采样点索引位置</param>
        /// <returns></returns>
        protected bool FindFilm_Threshold(int[] dat, int validbegin_grid, int validend_grid, int tempad, int temprange,//input
            out int borderbegin_grid, out int borderend_grid)//output
        {
            // -1 marks an edge that has not been found yet. The comparisons below use the TempAD
            // and TempRange properties.
            borderbegin_grid = -1;
            borderend_grid = -1;
            // Scanning left from the middle, air samples are skipped until film is met. After
            // that, each film sample moves the begin outward, and the first air sample ends the
            // run. Invalid samples and indexes past the array end are skipped without ending a
            // run.
            int middle = (validbegin_grid + validend_grid) / 2;
            //向左扫描
            for (int i = middle; i >= validbegin_grid; i--)
            {
                if (i >= 0 && i < dat.Length)
                {
                    if (Misc.MyBase.ISVALIDATA(dat[i]))
                    {
                        if (Math.Abs(TempAD - dat[i]) > TempRange)
                        {
                            borderbegin_grid = i;
                            continue;
                        }
                        else
                        {
                            if (borderbegin_grid != -1)
                            {
                                break;
                            }
                        }
                    }
                }
                else if (i < 0)
                {
                    break;
                }
            }

            //向右扫描
            if (borderbegin_grid == -1)
            {
                // Reached only when nothing left of the middle was film; the first film sample to
                // the right becomes the begin.
                for (int i = middle; i <= validend_grid; i++)
                {
                    if (i >= 0 && i < dat.Length)
                    {
                        if (Misc.MyBase.ISVALIDATA(dat[i]))
                        {
                            if (Math.Abs(TempAD - dat[i]) > TempRange)
                            {
                                borderbegin_grid = i;
                                break;
                            }
                        }
                    }
                }
                if (borderbegin_grid == -1)
                    return false;//没有找到起始点
            }
            // From the begin, the end is the last film sample before the next air sample. Example:
            // TempAD 50000 and TempRange 500, with samples 50000, 50000, 48000, 48000, 48000,
            // 50000 at indexes 0..5. The middle is 2; the left scan takes 2 and stops at the air
            // at 1. This loop walks 2, 3 and 4 and stops at 5, giving 2..4.
            for (int i = borderbegin_grid; i <= validend_grid; i++)
            {
                if (i >= 0 && i < dat.Length)
                {
                    if (Misc.MyBase.ISVALIDATA(dat[i]))
                    {
                        if (Math.Abs(TempAD - dat[i]) > TempRange)
                        {
                            borderend_grid = i;
                            continue;
                        }
                        else
                        {
                            if (borderend_grid != -1)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            if (borderend_grid == -1)
                return false;//没有找到结束点
            return true;
        }
        /// <summary>
        /// 膜边界搜索
        /// </summary>
        /// <param name="sensor_grid">探头大小 单位：采样点索引个数</param>
        /// <param name="filter_grid">膜边界搜索中心扩展范围 单位：采样点索引范围</param>
        /// <param name="borderbegin_grid">膜起始边界 单位：采样点索引位置</param>
        /// <param name="borderend_grid">膜终止边界 单位：采样点索引位置</param>
        /// <returns></returns>
        private bool FindFilm_Break(int[] dat, int sensor_grid, int filter_grid,//inpout
            ref int borderbegin_grid, ref int borderend_grid)//output
        {
            // A sensor of two samples or fewer leaves the edges exactly as found.
            if (sensor_grid <= 2)
            {
                return true;
            }
            // Each smoothed value averages dat from i-half to i+half, so half is at least 1 to
            // give the window some width.
            int half = filter_grid / 2;
            if (half < 1)
                half = 1;
            //去除无效值
            int[] datafilter = new int[dat.Length];
            // Only the stretches outside the film, from 0 to begin and from end to the last
            // sample, each reaching half a window into the film, are smoothed; the entries
            // between stay 0.
            for (int i = 0; i <= borderbegin_grid + half && i < dat.Length; i++)
            {
                int begin = i - half;
                int end = i + half;
                // Near either end of the array the window is shifted inside it and keeps its
                // width; for example, half 1 at i 0 averages indexes 0..2.
                if (begin < 0)
                {
                    begin = 0;
                    end = begin + half * 2;
                }
                else if (end >= dat.Length - 1)
                {
                    end = dat.Length - 1;
                    begin = end - half * 2;
                }
                datafilter[i] = Misc.MyMath.Avg(dat, begin, end);
            }
            for (int i = Math.Max(borderend_grid - half, 0); i < dat.Length; i++)
            {
                int begin = i - half;
                int end = i + half;
                if (begin < 0)
                {
                    begin = 0;
                    end = begin + half * 2;
                }
                else if (end >= dat.Length - 1)
                {
                    end = dat.Length - 1;
                    begin = end - half * 2;
                }
                datafilter[i] = Misc.MyMath.Avg(dat, begin, end);
            }
            //起始破损检查
            int newborderbegin = borderbegin_grid;
            int newborderend = borderend_grid;
            // int.MaxValue serves as a no-value-yet mark, so the first product computed becomes
            // the starting minimum.
            double minVal = int.MaxValue;
            // Walks outward from the begin by up to sensor_grid samples. It follows the product of
            // the left and right differences of the smoothed curve while that product keeps
            // falling. The walk stops where the product stops falling, where a window would leave
            // the array, or where a smoothed value is invalid. newborderbegin is set before these
            // checks, so the stopping index itself becomes the new begin. If the first step out
            // does not fall, the begin still moves out by one sample.
            for (int i = borderbegin_grid; i >= borderbegin_grid - sensor_grid; i--)
            {
                newborderbegin = i;
                if (i - half < 0)
                {
                    break;
                }
                if (i + half >= dat.Length)
                {
                    break;
                }
                if (!Misc.MyBase.ISVALIDATA(datafilter[i - half]))
                {
                    break;
                }
                if (!Misc.MyBase.ISVALIDATA(datafilter[i + half]))
                {
                    break;
                }
                if (!Misc.MyBase.ISVALIDATA(datafilter[i]))
                {
                    break;
                }
                double val = (datafilter[i] - datafilter[i - half]) * (datafilter[i + half] - datafilter[i]);
                if (minVal == int.MaxValue)
                    minVal = val;
                else
                {
                    if (val < minVal)
                        minVal = val;
                    else
                    { break; }
                }
            }
            //结束破损检查
            minVal = int.MaxValue;
            // The same walk toward larger indexes moves the end outward by up to sensor_grid
            // samples.
            for (int i = borderend_grid; i <= borderend_grid + sensor_grid; i++)
            {
                newborderend = i;
                if (i - half < 0)
                {
                    break;
                }
                if (i + half >= dat.Length)
                {
                    break;
                }
                if (!Misc.MyBase.ISVALIDATA(datafilter[i - half]))
                {
                    break;
                }
                if (!Misc.MyBase.ISVALIDATA(datafilter[i + half]))
                {
                    break;
                }
                if (!Misc.MyBase.ISVALIDATA(datafilter[i]))
                {
                    break;
                }

                double val = (datafilter[i] - datafilter[i - half]) * (datafilter[i + half] - datafilter[i]);
                if (minVal == int.MaxValue)
                    minVal = val;
                else
                {
                    if (val < minVal)
                        minVal = val;
                    else
                    { break; }
                }
            }

            // The caller's edges are overwritten, and the method reports true on this path as well
            // as on the early exit.
            borderbegin_grid = newborderbegin;
            borderend_grid = newborderend;
            return true;
        }
        /// <summary>
        /// 膜边界搜索
        /// </summary>
        /// <param name="direction">前无片或后无片进行搜索边界</param>
        /// <param name="posOfGrid">采样点间隔 单位：um</param>
        /// <param name="gridBegin">数据起始位置在探针活动范围的索引位置，探针范围内的第gridbegin个数据 单位：采样点</param>
        /// <param name="dat">IN 当前工作站探头响应数组</param>
        /// <returns></returns>
        public virtual bool FindFilm(Misc.DIRECTION direction, int posOfGrid,//input
            int gridBegin, int[] dat)//input
        {
            // Datas is reallocated only when it is missing or too short, so it may be longer than
            // this scan. The loop rewrites every entry, padding with NULL_VALUE before gridBegin
            // and after the scan.
            if (Datas == null || Datas.Length < dat.Length + gridBegin)
            {
                int length = dat.Length + gridBegin;
                Datas = new int[length];
            }
            for (int i = 0; i < Datas.Length; i++)
            {
                if (i < gridBegin)
                    Datas[i] = Misc.MyBase.NULL_VALUE;
                else if (i >= gridBegin && i < gridBegin + dat.Length)
                    Datas[i] = dat[i - gridBegin];
                else
                    Datas[i] = Misc.MyBase.NULL_VALUE;
            }
            NotifyPropertyChanged("Datas");
            // Converts Valid from micrometres to indexes into dat; for example, Valid.Begin 1200
            // with posOfGrid 10 and gridBegin 20 gives 120 - 20 = 100.
            int validbegin_grid = Valid.Begin / posOfGrid - gridBegin;
            int validend_grid = Valid.End / posOfGrid - gridBegin;

            int beginindex;
            int endindex;
            // On failure here the method returns false and leaves both stored borders as they
            // were.
            if (!FindFilm_Threshold(dat, validbegin_grid, validend_grid, TempAD, TempRange,
                out beginindex,out endindex))
                return false;
            
            // The film must span at least three bolt safety distances plus one sensor width. With
            // the defaults N2 400 and SensorWidth 250 that is 1450 um, or 145 samples at posOfGrid
            // 10; a narrower film is rejected without storing a border.
            int sensor_grid = (N2 * 3 + SensorWidth) / posOfGrid;
            if (endindex - beginindex < sensor_grid)
                return false;
            
            if (IsBreakDetect)
            {
                // The refinement works on dat indexes, using the sensor width as the outward
                // search distance and N as the smoothing span. At posOfGrid 10 these are 250 / 10
                // = 25 samples and 20 / 10 = 2, so half becomes 1.
                int samplesensor_grid = SensorWidth / posOfGrid;
                int samplen_grid = N / posOfGrid;
                FindFilm_Break(dat, samplesensor_grid, samplen_grid, ref beginindex, ref endindex);
            }
            // 反方向 selects border[1], and every other direction stores into border[0]. The indexes
            // are shifted back by gridBegin and scaled to micrometres.
            int num = 0;
            if (direction == Misc.DIRECTION.反方向)
                num = 1;
            border[num].Begin = (beginindex+gridBegin)*posOfGrid;
            border[num].End = (endindex+gridBegin)*posOfGrid;

            // The other direction's border still holds whatever an earlier call or Init left.
            // Width and Mid therefore average both directions when both have a valid Begin, and
            // otherwise use the one that has.
            if (Misc.MyBase.ISVALIDATA(border[0].Begin) &&
                Misc.MyBase.ISVALIDATA(border[1].Begin))
            {
                Width = (border[0].Width + border[1].Width) / 2 - SensorWidth + 1;
                Mid = (border[0].Mid + border[1].Mid) / 2;
            }
            else if (Misc.MyBase.ISVALIDATA(border[0].Begin))
            {
                Width = border[0].Width - SensorWidth + 1;
                Mid = border[0].Mid;
            }
            else if (Misc.MyBase.ISVALIDATA(border[1].Begin))
            {
                Width = border[1].Width - SensorWidth + 1;
                Mid = border[1].Mid;
            }
            return true;
        }

        /// <summary>
        /// 带有安全距离的膜边界
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="posBegin"></param>
        /// <param name="posEnd"></param>
        public void GetBorder(Misc.DIRECTION direction, out int posBegin, out int posEnd)
        {
            // The requested direction's border is preferred, and the other one is used when its
            // Begin is invalid. A found border is then narrowed by half the sensor width on each
            // side; for example, 2000..6000 with SensorWidth 250 becomes 2125..5875. With no
            // border at all, the invalid values pass through unchanged.
            if (direction == Misc.DIRECTION.正方向)
            {
                posBegin = Border_Forw.Begin;
                posEnd = Border_Forw.End;
                if (!Misc.MyBase.ISVALIDATA(posBegin))
                {
                    posBegin = Border_Backw.Begin;
                    posEnd = Border_Backw.End;
                }
            }
            else
            {
                posBegin = Border_Backw.Begin;
                posEnd = Border_Backw.End;
                if (!Misc.MyBase.ISVALIDATA(posBegin))
                {
                    posBegin = Border_Forw.Begin;
                    posEnd = Border_Forw.End;
                }
            }
            if (Misc.MyBase.ISVALIDATA(posBegin))
            {
                posBegin = posBegin + SensorWidth / 2;
                posEnd = posEnd - SensorWidth / 2;
            }
        }
        /// <summary>
        /// 带有安全距离的膜边界
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public Misc.Range GetBorder(Misc.DIRECTION direction)
        {
            // Returns the same result as the out-parameter overload, packed into a new Range.
            int b, e;
            GetBorder(direction, out b, out e);
            return new Misc.Range() { Begin = b, End = e };
        }
        /// <summary>
        /// 带有安全距离的螺栓边界
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="posBegin"></param>
        /// <param name="posEnd"></param>
        public void GetBoltRange(Misc.DIRECTION direction, out int posBegin, out int posEnd)
        {
            // Moves each side a further half sensor plus N2 inward beyond GetBorder. With
            // SensorWidth 250 and N2 400, a border of 2000..6000 becomes 2125..5875 and then
            // 2650..5350.
            GetBorder(direction, out posBegin, out posEnd);
            if (Misc.MyBase.ISVALIDATA(posBegin))
            {
                posBegin = posBegin + (SensorWidth / 2 + N2);
                posEnd = posEnd - (SensorWidth / 2 + N2);
            }
        }
        /// <summary>
        /// 带有安全距离的螺栓边界
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public Misc.Range GetBoltRange(Misc.DIRECTION direction)
        {
            int b, e;
            GetBoltRange(direction, out b, out e);
            return new Misc.Range() { Begin = b, End = e };
        }

        /// <summary>
        /// 带有安全距离的螺栓边界
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="posBegin"></param>
        /// <param name="posEnd"></param>
        public void GetBoltRange2(Misc.DIRECTION direction, out int posBegin, out int posEnd)
        {
            // Moves each side inward by N2 alone beyond GetBorder, so 2000..6000 becomes
            // 2125..5875 and then 2525..5475.
            GetBorder(direction, out posBegin, out posEnd);
            if (Misc.MyBase.ISVALIDATA(posBegin))
            {
                posBegin = posBegin + N2;
                posEnd = posEnd - N2;
            }
        }
        /// <summary>
        /// 带有安全距离的螺栓边界
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public Misc.Range GetBoltRange2(Misc.DIRECTION direction)
        {
            int b, e;
            GetBoltRange2(direction, out b, out e);
            return new Misc.Range() { Begin = b, End = e };
        }

        public bool Load()
        {
            // Load and Save both go through SaveToXmlHepler with the same param_path.
            return Misc.SaveToXmlHepler.Load(param_path, this);
        }

        public bool Save()
        {
            return Misc.SaveToXmlHepler.Save(param_path, this);
        }
        public void Apply()
        {
            // Applying the settings means persisting them to the parameter file.
            Save();
        }
        private bool enable;
        int width;
        int mid;
        /// <summary>
        /// 温度差值
        /// </summary>
        private int temprange;
        /// <summary>
        /// 传感器中心到探头边缘距离 单位：um
        /// </summary>
        private int n;
        /// <summary>
        /// 传感器宽度 单位：um
        /// </summary>
        private int sensorwidth;
        /// <summary>
        /// 探头到螺栓中心的安全距离 单位：um
        /// </summary>
        private int n2;
        /// <summary>
        /// 边界边缘向内缩进距离 单位：um
        /// </summary>
        private int n3;

        bool isbreakdetect = true;
        /// <summary>
        /// 是否人工干预
        /// </summary>
        private bool tempADBySet = false;
        /// <summary>
        /// 实际空气温度AD
        /// </summary>
        private int currtempad = 50000;
        /// <summary>
        /// 空气温度AD
        /// </summary>
        private int tempad = 50000;
        private int[] datas = null;

        /// <summary>
        /// Relative file name, used unless the constructor is given a non-empty path.
        /// </summary>
        string param_path = "bordersearch.xml";

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached, so values set before the constructor
        /// subscribes produce no events.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        public const int MARKNO_SAVE = 1;//系统保存唯一编号

        public string[] GetSavePropertyNames()
        {
            // These are the properties written to and read from the XML file; the borders, Width,
            // Mid, CurrTempAD and Datas are not among them, so they are not restored from the
            // file.
            return new string[]
            {
                "Enable","Valid","TempADBySet","TempAD","TempRange","N","SensorWidth","N2","N3","IsBreakDetect"
            };
        }
    }
}
