/*
 * Cleans a thickness frame by blanking grid cells whose readings are low or unstable, together
 * with a margin around them. DoFrameFilter copies the frame into rejectdats at start_grid, smooths
 * it into filterdats, measures local spread into sigmadats and marks cells in bfilterdats. It then
 * sets each marked run, plus a Range2 margin, to NULL_VALUE. When Enable is true the cleaned
 * values go back into the caller's frame, while the arrays are exposed for display either way.
 * Array sizes follow PosLen / PosOfGrid and are rebuilt when either changes.
 */
using System;
using LANROTEC.Thick.Base.IService;
using System.ComponentModel;
using Misc;

namespace LANROTEC.Thick.Base.Server
{
    public class Reject : IRejectService, INotifyPropertyChanged,ISaveToXml
    {

        public bool Enable
        {
            get
            {
                return enable;
            }
            set
            {
                if (enable != value)
                {
                    enable = value;
                    NotifyPropertyChanged("Enable");
                }
                
            }
        }
        public int Number
        {
            get
            {
               return number;
            }
            set
            { 
                if (number != value)
                {
                    number = value;
                    NotifyPropertyChanged("Number");
                }
               
                
            }
        }
        
        public double ThresholdRatio
        {
            get
            {
                return threshold_ratio;
            }
            set
            {
                if (threshold_ratio != value)
                {
                    threshold_ratio = value;
                    NotifyPropertyChanged("ThresholdRatio");
                }
            }
        }
        
        public bool IsPercent
        {
            get
            {
                return ispercent;
            }
            set
            {
                if (ispercent != value)
                {
                    ispercent = value;
                    NotifyPropertyChanged("IsPercent");
                }
            }
        }
        
        public double PSigma
        {
            get
            {
                return psigma;
            }
            set 
            { 
                if (psigma != value)
                {
                    psigma = value;
                    NotifyPropertyChanged("PSigma");
                }
            }
        }
        
        public int Sigma
        {
            get 
            {
                return sigma;
            }
            set
            {
                if (sigma != value)
                {
                    sigma = value;
                    NotifyPropertyChanged("Sigma");
                }
            }
        }
        
        public int Range1
        {
            get
            {
                return range1;
            }
            set
            {
                if (range1 != value)
                {
                    range1 = value;
                    NotifyPropertyChanged("Range1");

                }
            }
        }
        
        public int Range2
        {
            get
            {
                return range2;
            }
            set
            { 
                if (range2 != value)
                {
                    range2 = value;
                    NotifyPropertyChanged("Range2");
                }
                
            }
        }
        
        /// <summary>
        /// Target changes only as a copy of the target passed to the last DoFrameFilter call.
        /// </summary>
        public int Target
        {
            get
            {
                return target;
            }
            private set
            {
                if (target != value)
                {
                    target = value;
                    NotifyPropertyChanged("Target");
                }
            }
        }
        public int PosLen
        {
            get
            {
                return poslen;
            }
            set
            {
                if (poslen != value)
                {
                    poslen = value;
                    NotifyPropertyChanged("PosLen");
                }
            }
        }
        public int PosOfGrid
        {
            get
            {
                return posofgrid;
            }
            set
            {
                if (posofgrid != value)
                {
                    posofgrid = value;
                    NotifyPropertyChanged("PosOfGrid");
                }
            }
        }
        private bool enable;
        int number;
        double threshold_ratio;
        bool ispercent;
        double psigma;
        int sigma;
        int range1;
        int range2;
        int target;

        /// <summary>
        /// These defaults give 8900 / 10 = 890 cells per array.
        /// </summary>
        int poslen=8900;
        int posofgrid=10;
        bool[] bfilterdats;
        int[] filterdats;
        int[] rejectdats;
        int[] sigmadats;
        /// <summary>
        /// This is the length of all four working arrays. It is set by Resize and is the upper
        /// bound for every index in Clear and DoFrameFilter.
        /// </summary>
        public int dats_len;
        public int[] FilterDatas
        {
            get
            {
                return filterdats;
            }
        }
        public int[] RejectDatas
        {
            get 
            {
                return rejectdats;
            }
        }
        public int[] SigmaDatas
        {
            get
            {
                return sigmadats;
            }
        }
        /// <summary>
        /// Resets every cell, including those a frame does not cover, so values from an earlier
        /// frame do not carry into the next.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < dats_len; i++)
                filterdats[i] = MyBase.NULL_VALUE;
            for (int i = 0; i < dats_len; i++)
                rejectdats[i] = MyBase.NULL_VALUE;
            for (int i = 0; i < dats_len; i++)
                sigmadats[i] = MyBase.NULL_VALUE;

            for (int i = 0; i < dats_len; i++)
                bfilterdats[i] = false;
        }
        // 用于测试滤杂算法效果
        public void Test()
        {
            // Builds a flat 6000 frame with a 0..99 ramp over cells 200..299, so dats_len must
            // exceed 299. All values stay above the 6100 * 0.93 = 5673 threshold, so any blanking
            // comes from the sigma test alone.
            int[] inputFrame = new int[dats_len];
            for (int i = 0; i < inputFrame.Length; i++)
            {
                inputFrame[i] = 6000;
            }
            for (int i = 200; i < 300; i++)
            {
                inputFrame[i] += i-200;
            }
            DoFrameFilter(6100, 0, inputFrame);
        }


        /// <summary>
        /// 参数文件保存位置
        /// </summary>
        string param_path = @"reject.xml";
        
        
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public Reject()

        {
            SetDefault();
            this.PropertyChanged += new PropertyChangedEventHandler(Reject_PropertyChanged);
        }
        

        /// <summary>
        /// A null or empty path keeps reject.xml. Defaults are set before Load, and the resize
        /// handler is attached last, so only SetDefault's Resize sizes the arrays during
        /// construction.
        /// </summary>
        public Reject(string param_path)
        {
            if(!string.IsNullOrEmpty( param_path ))
                this.param_path = param_path;
            SetDefault();
            Load();
            this.PropertyChanged += new PropertyChangedEventHandler(Reject_PropertyChanged);
        }
        void SetDefault()
        {
            Enable= false;
            Number =1;
            ThresholdRatio = 0.93;

            Range1 = 10; // 10 mm
            Range2 = Range1;
            Sigma = 80;

            // This is integer division, so PosOfGrid must be non-zero and a remainder is dropped;
            // for example, 8905 / 10 gives 890.
            int size = PosLen / PosOfGrid;
            Resize(size);
        }

        /// <summary>
        /// Replaces all four arrays, so earlier results are discarded and each cell starts as
        /// NULL_VALUE or false.
        /// </summary>
        void Resize(int size)
        {
            dats_len = size;
            filterdats = new int[dats_len];
            rejectdats = new int[dats_len];
            sigmadats = new int[dats_len];
            bfilterdats = new bool[dats_len];
            Clear();
        }

        void Reject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PosLen" || e.PropertyName == "PosOfGrid")
            {
                int size = PosLen / PosOfGrid;
                Resize(size);
            }
        }
        #region<IRejectService>
        public void Load()
        {
            SaveToXmlHepler.Load(param_path, this);
        }
        public void Save()
        {
            SaveToXmlHepler.Save(param_path, this);
        }

        public void Apply()
        {
            Save();
        }


        public void DoFrameFilter(int target, int start_grid, int[] frame)
        {
            Clear();
            int gridnum = frame.Length;
            // The copied span is clipped to end at dats_len. For example, start_grid 850 with a
            // 100-cell frame copies 40 cells.
            if (start_grid + gridnum > dats_len)
            {
                gridnum = dats_len - start_grid;
            }
            Array.Copy(frame, 0, rejectdats, start_grid, gridnum);                  //更新获取新的邻域均值

            // Each cell is averaged with Range1 / PosOfGrid neighbours on each side, clamped to
            // the array ends, so the defaults 10 / 10 give a 3-cell window. Neighbours outside the
            // copied span are the NULL_VALUE cells left by Clear.
            int delta_grid = Range1 / PosOfGrid;
            for (int i = start_grid; i < gridnum+start_grid; i++)
            {
                int start = i - delta_grid;
                int end = i + delta_grid;
                if (start < 0) start = 0;
                if (end >= dats_len) end = dats_len - 1;
                filterdats[i] = MyMath.Avg(rejectdats, start, end);
            }
            // Spread is measured on the smoothed values over Number cells on each side, which is 1
            // by default.
            for (int i = start_grid; i < gridnum + start_grid; i++)
            {
                int start = i - Number;
                int end = i + Number;
                if (start < 0) start = 0;
                if (end >= dats_len) end = dats_len - 1;
                sigmadats[i] = MyMath.Sigma(filterdats, start, end);
            }

            // A cell is marked when its raw value is valid and below target * ThresholdRatio,
            // truncated. For example, 6100 * 0.93 gives 5673.
            int threshold = (int)((double)target * ThresholdRatio);
            for (int i = start_grid; i < gridnum + start_grid; i++)
            {
                if (MyBase.ISVALIDATA(rejectdats[i]) && (rejectdats[i] < threshold))
                {
                    bfilterdats[i] = true;
                }
            }

            int sigma = Sigma;
            for (int i = start_grid; i < gridnum + start_grid; i++)
            {
                // A cell is also marked when its spread is invalid or above Sigma, which defaults
                // to 80, so an invalid spread marks the cell as well.
                if (!(MyBase.ISVALIDATA(sigmadats[i]) && (sigmadats[i] <= sigma)))
                {
                    bfilterdats[i] = true;
                }
            }

            // These hold the first and last cell of the open marked run, and -1 means no run is
            // open.
            int border1=-1, border2=-1;               //判断剔除的邻域边界
            int delta_grid2 = Range2 / PosOfGrid ; //原参数范围
            for (int i = start_grid; i < start_grid + gridnum; i++)
            {
                if (bfilterdats[i])  //是否达要剔除的要求
                {
                    if (border1 == -1)
                    {
                        border1 = i;
                    }
                    border2 = i;
                }
                else
                {
                    if (border1 != -1)
                    {
                        // A run closes at the first unmarked cell, is widened by Range2 /
                        // PosOfGrid cells on each side and is blanked. For example, run 200..205
                        // with the defaults blanks 199..206.
                        int start = border1 - delta_grid2;
                        int end = border2 + delta_grid2;//计算要剔除的范围
                       
                        if (start < 0) start = 0;
                        if (end >= dats_len) end = dats_len - 1;
                        for (int j = start; j <= end; j++)
                        {
                            rejectdats[j] = MyBase.NULL_VALUE;//剔除数据
                        }
                        border1 = -1;                       
                        // Scanning resumes after the blanked margin, so marked cells inside it do
                        // not start a new run.
                        i = end;//继续进行下一段数据的分析
                    }
                }
            }

            // A run still open at the end of the span is blanked in the same way.
            if (border1 != -1)//数据如果不为空，剔除
            {
                int start = border1 - delta_grid2;
                int end = border2 + delta_grid2;
                if (start < 0) start = 0;
                if (end >= dats_len) end = dats_len - 1;
                for (int j = start; j <= end; j++)
                {
                    rejectdats[j] = MyBase.NULL_VALUE;
                }
                border1 = -1;
            }

            // With Enable false the caller's frame is left as it was, and only the display arrays
            // show the filtering.
            if (Enable)
            {
                // 使用复制的数据进行滤杂后修改输入的frame
                Array.Copy(rejectdats, start_grid, frame, 0, gridnum);
                // Frame cells past gridnum had no room in the arrays, so they are returned as
                // NULL_VALUE.
                for (int i = gridnum; i < frame.Length; i++)
                {
                    // ++ 补齐本帧的为NULL_VALUE
                    frame[i] = MyBase.NULL_VALUE;
                }
            }
            // The arrays change in place and their properties have no setters, so their
            // notifications are raised here by name.
            Target = target;
            NotifyPropertyChanged("FilterDatas");
            NotifyPropertyChanged("RejectDatas");
            NotifyPropertyChanged("SigmaDatas");
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this,new PropertyChangedEventArgs(propertyName));
            }
        }

        #region<ISaveToXml>
        /// <summary>
        /// Only these five properties are listed for XML. Number, IsPercent, PSigma, PosLen and
        /// PosOfGrid are not among them.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            // !!!NOTICE!!!
            // 输出的xml要符合FLY.Thick.Models.Reject中的数据类型,目前有FLY.Admin和FLY.OperCenter都有FLY.Thick.Models.Reject 
            return new string[] {
                "Enable",
                "ThresholdRatio",
                "Range1",
                "Range2",
                "Sigma",
            };
        }
        #endregion
    }
}
