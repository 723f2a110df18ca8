/*
 * Keeps two calibration curve groups for a scanning sensor, records each group from averaged scan
 * passes, and uses them to rescale raw AD readings by grid position. A scan started through Start
 * runs in the base motion class. Each EndEvent folds one pass into the per-direction running
 * average in tempData through DataEnd, DataPosEvent reports progress within a pass, and
 * FinishEvent copies the result into the selected group through Make and saves it. Settings and
 * curves persist to a GB2312 CSV, with an XML fallback when loading. PosLen / PosOfGrid gives the
 * grid count shared by every curve, and ValidBegin and ValidEnd (mm) choose the span that group
 * averages are taken over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using BriveNia;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using Misc;
using System.IO;

namespace LANROTEC.Thick.Base.Server
{
    /// <summary>
    /// 扫描传感器校准类
    /// </summary>
    public class GM_ScanCorr : GM_ScanMotion2, IScanCorrService, System.ComponentModel.INotifyPropertyChanged, ISaveToXml
    {


        /// <summary>
        /// When false, CorrectADs and CorrectAD return their input unchanged; Start(int) clears it
        /// before recording a curve.
        /// </summary>
        bool _enable = false;
        /// <summary>
        /// 曲线扫描值校准开关
        /// </summary>
        public bool Enable
        {
            get
            {
                return _enable;
            }
            set
            {
                if (_enable != value)
                {
                    _enable = value;
                    this.NotifyPropertyChanged("Enable");
                }
            }
        }
        /// <summary>
        /// Smooth(int) uses this value directly as a half-window in grids, but Make divides it by
        /// PosOfGrid first: 16 with PosOfGrid 8 gives a half-window of 2, and any value below
        /// PosOfGrid gives 0, so no smoothing.
        /// </summary>
        int _smoothfactor = 1;
        /// <summary>
        /// 平滑度
        /// </summary>
        public int SmoothFactor
        {
            get
            {
                return _smoothfactor;
            }
            set
            {
                if (_smoothfactor != value)
                {

                    _smoothfactor = value;
                    this.NotifyPropertyChanged("SmoothFactor");
                }
            }
        }
        /// <summary>
        /// Start copies this into ScanCnt, and progress counts a full run as 2 * ScanTimer pass
        /// ends.
        /// </summary>
        int scanTimer = 2;
        /// <summary>
        /// 曲线扫描次数（次）
        /// </summary>
        public int ScanTimer
        {
            get
            {
                return scanTimer;
            }
            set
            {
                if (scanTimer != value)
                {
                    scanTimer = value;
                    this.NotifyPropertyChanged("ScanTimer");
                }
            }
        }



        /// <summary>
        /// Divided by PosOfGrid to get the first grid of the averaging span; MakeValid raises
        /// negative values to 0.
        /// </summary>
        int validbegin = 0;
        /// <summary>
        /// 有效段起点（mm）
        /// </summary>
        public int ValidBegin
        {
            get
            {
                return validbegin;
            }
            set
            {
                if (validbegin != value)
                {
                    validbegin = value;
                    NotifyPropertyChanged("ValidBegin");
                }
            }
        }

        /// <summary>
        /// MakeValid lowers it to PosLen - 1 once it reaches PosLen. If ValidBegin / PosOfGrid is
        /// not below ValidEnd / PosOfGrid, every span user falls back to the whole curve.
        /// </summary>
        int validend = 8000;

        /// <summary>
        /// 有效段终点（mm）
        /// </summary>
        public int ValidEnd
        {
            get
            {
                return validend;
            }
            set
            {
                if (validend != value)
                {
                    validend = value;
                    this.NotifyPropertyChanged("ValidEnd");
                }
            }
        }


        /// <summary>
        /// Divisor that turns mm positions into grid indices; Start overwrites it from mQuaviVo.
        /// </summary>
        int _posofgrid = 8;

        /// <summary>
        /// 曲线位置点极性间隔
        /// </summary>
        public int PosOfGrid
        {
            get
            {
                return _posofgrid;
            }
            set
            {
                if (_posofgrid != value)
                {
                    _posofgrid = value;
                }
                NotifyPropertyChanged("PosOfGrid");
            }
        }

        /// <summary>
        /// Together with PosOfGrid this fixes the curve length: the defaults give 9000 / 8 = 1125
        /// grid points. Start overwrites it from mQuaviVo.
        /// </summary>
        int _poslen = 9000;

        /// <summary>
        /// 曲线位置点总长度
        /// </summary>
        public int PosLen
        {
            get
            {
                return _poslen;
            }
            set
            {
                if (_poslen != value)
                {
                    _poslen = value;
                }
                NotifyPropertyChanged("PosLen");
            }
        }


        /// <summary>
        /// There are exactly two groups, and each public index is clamped or mapped to 0 or 1
        /// before it is used, except in Smooth(int). CorrectAD uses the two groups as two reference
        /// curves.
        /// </summary>
        ScanCorrGroup[] _groups = { new ScanCorrGroup(), new ScanCorrGroup() };

        /// <summary>
        /// 曲线扫描校准组0
        /// </summary>
        public IScanCorrGroup Group0
        {
            get { return _groups[0]; }
        }
        /// <summary>
        /// 曲线扫描校准组1
        /// </summary>
        public IScanCorrGroup Group1
        {
            get { return _groups[1]; }
        }
        /// <summary>
        /// 曲线扫描校准组
        /// </summary>
        public ScanCorrGroup[] Groups
        {
            get
            {
                return _groups;
            }
        }

        /// <summary>
        /// 曲线扫描校准组的索引属性
        /// </summary>
        public int CurrGroupIndex
        {
            get
            {
                return _currGroupIndex;
            }
            set
            {
                _currGroupIndex = value;
                this.NotifyPropertyChanged("CurrGroupIndex");
            }
        }

        int _progress = 0;
        /// <summary>
        /// 进度
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            // Progress also drives Ing: 0 marks a scan as running, and 100 or more marks it as
            // finished.
            set
            {
                _progress = value;
                if (value == 0)
                    Ing = true;
                else if(value>=100)
                    Ing = false;
                this.NotifyPropertyChanged("Progress");
            }
        }


        /// <summary>
        /// Selects the group that Make writes into; Make treats any nonzero value as 1.
        /// </summary>
        int _currGroupIndex;

        /// <summary>
        /// CSV path for both LoadCSV and SaveCSV; a relative path resolves against the current
        /// working directory.
        /// </summary>
        string param_path = "scancorr.csv";

        bool _ing;
        
        /// <summary>
        /// 判断是否正在扫描
        /// </summary>
        public bool Ing
        {
            get { return _ing; }
            set
            {
                _ing = value;
                NotifyPropertyChanged("Ing");
            }
        }

        public GM_ScanCorr(QuaviVo7 quavivo)
            : this(quavivo, "scancorr.csv")
        {        
        }


       
        /// <summary>
        /// The order matters: curves are loaded, then resized to the grid count, then averaged.
        /// </summary>
        public GM_ScanCorr(QuaviVo7 quavivo,string param_path)
            : base(quavivo)
        {
            GMState = CTRL_STATE.CORR;
            if (!string.IsNullOrEmpty(param_path))
                this.param_path = param_path;
            Load();
            MakeValid();
            // The averages are not stored in the CSV, so they are calculated from the loaded curves.
            UpdateAvg();
            CurrGroupIndex = 0;

            // The handlers are attached only after loading, so the ValidBegin and ValidEnd changes
            // made by Load and MakeValid do not trigger UpdateAvg; it is called once explicitly
            // instead.
            PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ScanCorr_PropertyChanged);

            DataPosEvent += new EndEventHandler(pollCorrect_DataPosEvent);
            EndEvent += new EndEventHandler(pollCorrect_EndEvent);
            FinishEvent += new EventHandler(pollCorrect_FinishEvent);
        }

       
        
        /// <summary>
        /// Scratch curves for the scan in progress: index 0 is forward, index 1 is backward, and
        /// each holds PosLen / PosOfGrid entries allocated by Start.
        /// </summary>
        private int[][] tempData = new int[2][];
        /// <summary>
        /// Counts pass ends of both directions together. It is the weight of the stored value in
        /// DataEnd's average and the numerator of progress.
        /// </summary>
        int tempDataCnt = 0;

        /// <summary>
        /// Trims or pads all four curves to exactly PosLen / PosOfGrid entries, so every grid index
        /// below that count is in range for each list. With 1125 grids, a 1200-entry list loses
        /// entries 1125 to 1199, and a 1000-entry list gains 125 NULL_VALUE entries.
        /// </summary>
        void MakeValid()
        {
            int maxgridcnt = PosLen / PosOfGrid;


            List<List<int>> _lists = new List<List<int>>();
            // The group properties return the live lists, so RemoveRange and Add below change the
            // groups themselves.
            _lists.Add(Group0.ForwDatas);
            _lists.Add(Group0.BackwDatas);
            _lists.Add(Group1.ForwDatas);
            _lists.Add(Group1.BackwDatas);

            for (int i = 0; i < _lists.Count(); i++)
            {
                int offset = maxgridcnt;
                List<int> _list = _lists[i];
                int off = _list.Count() - maxgridcnt;
                if (off > 0)
                {
                    _list.RemoveRange(offset, off);
                }
                else if (off < 0)
                {
                    for (int j = 0; j < -off; j++)
                    {
                        _list.Add(MyBase.NULL_VALUE);
                    }
                }
            }


            // These setters raise PropertyChanged, but during construction the UpdateAvg handler
            // is not yet attached.
            if (ValidBegin < 0)
                ValidBegin = 0;

            if (ValidEnd >= PosLen)
                ValidEnd = PosLen - 1;
        }

        int _progress_cnt = 0;
        private DIRECTION _progress_direction = DIRECTION.Forw;
        /// <summary>
        /// Converts the current grid into a share of the whole run. A forward pass is measured from
        /// grid 0 and a backward pass from the last grid. With ScanTimer 2, 1125 grids, one pass
        /// already done and a forward pass at grid 450: passProgress = 40, so Progress = (100 + 40)
        /// / 4 = 35.
        /// </summary>
        void pollCorrect_DataPosEvent(object obj, MiniGridEventArgs e)
        {
            int maxgridcnt = PosLen / PosOfGrid;

            if (e.direction == DIRECTION.Forw)
            {
                int passProgress = e.grid_start * 100 / maxgridcnt;
                Progress = (100 * tempDataCnt + passProgress) / (2 * ScanTimer);
            }
            else
            {
                int passProgress = (maxgridcnt - e.grid_start) * 100 / maxgridcnt;
                Progress = (100 * (tempDataCnt) + passProgress) / (2 * ScanTimer);
            }
        }

        /// <summary>
        /// Keeps both group averages in step with the valid span whenever either end of it is
        /// edited.
        /// </summary>
        void ScanCorr_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ValidBegin" || e.PropertyName == "ValidEnd")
            {
                UpdateAvg();
            }
        }

        /// <summary>
        /// 对传感器进行矫正
        /// </summary>
        /// <param name="index">曲线组索引</param>
        public void Smooth(int index)
        {
            // Unlike Make, this passes SmoothFactor without dividing it by PosOfGrid, then writes
            // the smoothed curves to the CSV.
            Groups[index].Smooth(SmoothFactor);
            Save();
        }


        /// <summary>
        /// 开始曲线扫描
        /// </summary>
        /// <returns></returns>
        public override bool Start()
        {
            // If base.Start refuses, the scratch buffers and progress are left untouched.
            bool result = base.Start();
            if (!result)
                return false;


            // Setting Progress to 0 also sets Ing to true.
            Progress = 0;
            ScanCnt = ScanTimer;
            // The grid settings come from the device object, so the scratch buffers match the scan
            // about to run.
            PosOfGrid = mQuaviVo.PosOfGrid;
            PosLen = mQuaviVo.PosLen;
            int maxgridcnt = PosLen / PosOfGrid;
            tempData[0] = new int[maxgridcnt];
            tempData[1] = new int[maxgridcnt];

            // Filling with NULL_VALUE means DataEnd stores the first valid sample of each grid
            // unchanged instead of averaging it with an empty slot.
            for (int i = 0; i < maxgridcnt; i++)
            {
                tempData[0][i] = MyBase.NULL_VALUE;
                tempData[1][i] = MyBase.NULL_VALUE;
            }
            tempDataCnt = 0;


            // Motion is started through Start2 only after the buffers and counters have been
            // prepared.
            return base.Start2();
        }


        /// <summary>
        /// 开始曲线扫描
        /// </summary>
        public void Start(int index)
        {
            // Correction is switched off for the new recording, and an out-of-range index is
            // clamped to 0 or 1.
            Enable = false;
            if (index < 0)
                index = 0;
            if (index > 1)
                index = 1;
            CurrGroupIndex = index;
            Start();
        }

        /// <summary>
        /// 停止曲线扫描
        /// </summary>
        public override void Stop()
        {
            // Progress does not reach 100 when a scan is stopped early, so Ing is cleared here.
            base.Stop();
            Ing = false;
        }

        /// <summary>
        /// 清除指定的曲线组
        /// </summary>
        /// <param name="index">索引位置</param>
        public void Clear(int index)
        {
            if (index < 0)
                index = 0;
            if (index > 1)
                index = 1;
            // The cleared group is written to the CSV straight away.
            Groups[index].Clear();
            Save();
        }

       

        /// <summary>
        /// 应用曲线数据
        /// </summary>
        public void Apply()
        {
            // Settings and curves already live in memory, so applying them only means persisting
            // them.
            Save();
        }

        void pollCorrect_FinishEvent(object sender, EventArgs e)
        {
            // Make always returns true, so a finished scan is always saved. Setting Progress to
            // 100 then clears Ing.
            if (Make())
                Save();
            Progress = 100;
        }

      

        void pollCorrect_EndEvent(object obj, MiniGridEventArgs e)
        {
            DataEnd(e.direction, e.posOfGrid, e.grid_start, e.buf);
        }



        /// <summary>
        /// Folds one pass into the running curve for its direction. A grid that already holds a
        /// valid value and receives a valid sample becomes (old * tempDataCnt + new) / (tempDataCnt
        /// + 1): with tempDataCnt 1, old 100 and new 110 the result is 105. A valid sample over an
        /// empty slot is stored as is, and an invalid sample leaves the slot alone.
        /// </summary>
        void DataEnd(DIRECTION direction, int posOfGrid, int start_grid, int[] dat)
        {
            int dirIndex = 0;
            if (direction == DIRECTION.Backw)
                dirIndex = 1;

            int startPoint = start_grid * posOfGrid;

            for (int i = 0; i < dat.Length; i++)
            {
                int pos = i + start_grid;
                // Samples beyond the grid count are dropped.
                if (pos >= tempData[dirIndex].Length)
                {
                    break;
                }
                if (MyBase.ISVALIDATA(tempData[dirIndex][pos]) && MyBase.ISVALIDATA(dat[i]))
                {
                    tempData[dirIndex][pos] = (tempData[dirIndex][pos] * tempDataCnt + dat[i]) / (tempDataCnt + 1);
                }
                else if (MyBase.ISVALIDATA(dat[i]))
                    tempData[dirIndex][pos] = dat[i];
            }

            // The counter is shared by both directions, so it rises on every pass end.
            tempDataCnt++;
            Progress = (100 * tempDataCnt) / (ScanTimer * 2);
        }

        /// <summary>
        /// Turns the mm span into inclusive grid indices and averages both groups over it.
        /// ValidBegin 0, ValidEnd 8000 and PosOfGrid 8 give grids 0 to 1000; an empty or inverted
        /// span uses 0 to PosLen / PosOfGrid - 1.
        /// </summary>
        void UpdateAvg()
        {
            int _begin = ValidBegin / PosOfGrid;
            int _end = ValidEnd / PosOfGrid;
            if (_begin >= _end)
            {
                _begin = 0;
                _end = PosLen / PosOfGrid - 1;
            }
            for (int i = 0; i < 2; i++)
            {
                Groups[i].CalAvg(_begin, _end);
            }
        }

        /// <summary>
        /// 生成曲线数据
        /// </summary>
        /// <returns>成功返回true，反之返回false</returns>
        bool Make()
        {
            // Copies the averaged scan into the selected group, smooths it with SmoothFactor /
            // PosOfGrid, and recomputes only that group's average, because ScanCorrGroup.Make
            // reset it to NULL_VALUE.
            int index = CurrGroupIndex;
            if (index != 0)
                index = 1;
            Groups[index].Make(tempData[0], tempData[1]);
            Groups[index].Smooth(SmoothFactor / PosOfGrid);

            int _begin = ValidBegin / PosOfGrid;
            int _end = ValidEnd / PosOfGrid;
            if (_begin >= _end)
            {
                _begin = 0;
                _end = PosLen / PosOfGrid - 1;
            }
            Groups[index].CalAvg(_begin, _end);
            return true;
        }


        /// <summary>
        /// 根据设置的曲线数据进行AD校正
        /// </summary>
        /// <param name="direction">扫描方向</param>
        /// <param name="start_grid">每段起点位置</param>
        /// <param name="dat">每段AD数据</param>
        public void CorrectADs(DIRECTION direction, int start_grid, int[] dat)
        {
            // Corrects the buffer in place; element j belongs to grid start_grid + j.
            if (Enable)
            {
                for (int j = 0; j < dat.Length; j++)
                {
                    int grid = start_grid+j;
                    dat[j] = CorrectAD(direction, grid, dat[j]);
                }
            }
        }

        /// <summary>
        /// 根据特定的曲线进行特定位置的AD校正
        /// </summary>
        /// <param name="direction">扫描方向</param>
        /// <param name="grid">特定位置点</param>
        /// <param name="ad">原始AD</param>
        /// <returns>校正后的AD</returns>
        public int CorrectAD(DIRECTION direction, int grid, int ad)
        {
            // Returns the reading unchanged when it or the grid is invalid or correction is off;
            // only the forward lists are checked for the presence of curves.
            if (!MyBase.ISVALIDATA(ad) || !MyBase.ISVALIDATA(grid) || Enable == false)
                return ad;

            if (Groups[0].ForwDatas.Count() == 0
                && Groups[1].ForwDatas.Count() == 0)
            {
                return ad;
            }
            int count = 0;
            // When both groups have a curve, the shorter length decides the clamp. The curves of
            // group 1 are indexed by the same grid.
            if (Groups[0].ForwDatas.Count() > 0 && Groups[1].ForwDatas.Count() > 0)
                count = Math.Min(Groups[0].ForwDatas.Count(), Groups[1].ForwDatas.Count());
            else if (Groups[0].ForwDatas.Count() > 0)
                count = Groups[0].ForwDatas.Count();
            else
                count = Groups[1].ForwDatas.Count();

            int _begin = ValidBegin / PosOfGrid;
            int _end = ValidEnd / PosOfGrid;
            if (_begin >= _end)
            {
                _begin = 0;
                _end = PosLen / PosOfGrid - 1;
            }

            // Only one bound is applied. A grid below 0 becomes 0, one at or past count becomes
            // count - 1, and only otherwise is the valid span enforced. With count 1125 and span 0
            // to 1000, grid 1100 becomes 1000, while grid 1200 becomes 1124.
            if (grid < 0)
                grid = 0;
            else if (grid >= count)
                grid = count - 1;
            else if (grid < _begin)
                grid = _begin;
            else if (grid > _end)
                grid = _end;


            int r0_ad = MyBase.NULL_VALUE;
            int r1_ad = MyBase.NULL_VALUE;
            int r0_avg = Groups[0].AvgAD;
            int r1_avg = Groups[1].AvgAD;
            // Each group gives its curve value at this grid for the scan direction, or NULL_VALUE
            // when that group has no curve.
            if (direction == DIRECTION.Forw)
            {
                if (Groups[0].ForwDatas.Count > 0)
                    r0_ad = Groups[0].ForwDatas[grid];
                if (Groups[1].ForwDatas.Count > 0)
                    r1_ad = Groups[1].ForwDatas[grid];
            }
            else if (direction == DIRECTION.Backw)
            {
                if (Groups[0].BackwDatas.Count > 0)
                    r0_ad = Groups[0].BackwDatas[grid];
                if (Groups[1].BackwDatas.Count > 0)
                    r1_ad = Groups[1].BackwDatas[grid];
            }
            else
            {
                // For any other direction value, the forward and backward curve values are
                // averaged. If only the backward value is valid it is used, and if only the
                // forward value is valid it stays in r0_ad or r1_ad.
                int r0_ad1 = MyBase.NULL_VALUE;
                int r1_ad1 = MyBase.NULL_VALUE;
                if (Groups[0].ForwDatas.Count > 0)
                {
                    r0_ad = Groups[0].ForwDatas[grid];
                    r0_ad1 = Groups[0].BackwDatas[grid];
                }
                if (Groups[1].ForwDatas.Count > 0)
                {
                    r1_ad = Groups[1].ForwDatas[grid];
                    r1_ad1 = Groups[1].BackwDatas[grid];
                }
                //两个曲线至少有一个值是合法的
                if (MyBase.ISVALIDATA(r0_ad) && MyBase.ISVALIDATA(r0_ad1))
                    r0_ad = (r0_ad + r0_ad1) / 2;
                else if (MyBase.ISVALIDATA(r0_ad1))
                    r0_ad = r0_ad1;
                if (MyBase.ISVALIDATA(r1_ad) && MyBase.ISVALIDATA(r1_ad1))
                    r1_ad = (r1_ad + r1_ad1) / 2;
                else if (MyBase.ISVALIDATA(r1_ad1))
                    r1_ad = r1_ad1;
            }

            // Both groups have a value. p is the relative spread of their averages: averages 1000
            // and 1100 give 100 / 2100 ≈ 0.05, so only group 0 is used.
            if (MyBase.ISVALIDATA(r0_ad) && MyBase.ISVALIDATA(r1_ad))
            {
                double p = Math.Abs(r0_avg - r1_avg) / ((double)(r0_avg + r1_avg));
                if (p < 0.2)
                {
                    // Scaling by avg / curve value maps a reading equal to the curve value at this
                    // grid onto the group's average, which flattens position-dependent offsets.
                    // The int cast truncates.
                    double ratio = (double)r0_avg / (double)r0_ad;
                    ad = (int)(ratio * ad);
                }
                else
                {
                    // The ratio equals r1_ratio when ad equals r1_ad and changes linearly with ad
                    // at slope (r0_ratio - r1_ratio) / (r0_avg - r1_avg). For r0_avg 2000, r0_ad
                    // 1900, r1_avg 1000, r1_ad 1050 and ad 1500: ratio ≈ 0.1003 × 450 / 1000 +
                    // 0.9524 ≈ 0.9975, so ad becomes 1496.
                    double r0_ratio = (double)r0_avg / r0_ad;
                    double r1_ratio = (double)r1_avg / r1_ad;
                    double ratio = (r0_ratio - r1_ratio) * ((double)ad - r1_ad) / (r0_avg - r1_avg) + r1_ratio;
                    ad = (int)(ratio * ad);
                }
            }
            else if (MyBase.ISVALIDATA(r0_ad))
            {
                // Only one group has a valid value at this grid, so that group alone scales the
                // reading.
                double ratio = (double)r0_avg / r0_ad;
                ad = (int)(ratio * ad);
            }
            else if (MyBase.ISVALIDATA(r1_ad))
            {
                double ratio = (double)r1_avg / r1_ad;
                ad = (int)(ratio * ad);
            }

            return ad;
        }
        /// <summary>
        /// 加载曲线数据
        /// </summary>
        public bool Load()
        {
            // If the CSV fails, the result comes from the XML file, whose name is fixed whatever
            // param_path is. Settings parsed before the CSV failure stay applied.
            if (!LoadCSV())
                return SaveToXmlHepler.Load("scancorr.xml", this);

            return true;
        }
        /// <summary>
        /// 保存曲线数据
        /// </summary>
        public void Save()
        {
            // Only the CSV is written; the XML file is never written here.
            SaveCSV();
        }

        /// <summary>
        /// Writes five key,value lines, a blank line, a header row, and then one row per grid with
        /// position i * PosOfGrid followed by the four curves. Invalid or missing values become
        /// empty cells. Any exception is swallowed, so a failed write is not reported.
        /// </summary>
        void SaveCSV()
        {
            try
            {
                // The false argument overwrites the file rather than appending to it.
                using (StreamWriter sw = new StreamWriter(this.param_path, false, System.Text.Encoding.GetEncoding("GB2312")))
                {
                    sw.WriteLine("Enable" + "," + Enable.ToString());
                    sw.WriteLine("ScanTimer" + "," + ScanTimer.ToString());
                    sw.WriteLine("SmoothFactor" + "," + SmoothFactor.ToString());
                    sw.WriteLine("PosOfGrid" + "," + this.PosOfGrid.ToString());
                    sw.WriteLine("PosLen" + "," + PosLen.ToString());
                    sw.WriteLine();

                    int PosOfGrid = this.PosOfGrid;
                    int maxgridcnt = PosLen / PosOfGrid;

                    //写标题行
                    StringBuilder titlesb = new StringBuilder();
                    titlesb.Append("position");
                    titlesb.Append(",Group0_forw");
                    titlesb.Append(",Group0_backw");
                    titlesb.Append(",Group1_forw");
                    titlesb.Append(",Group1_backw");
                    sw.WriteLine(titlesb.ToString());
                    for (int i = 0; i < maxgridcnt; i++)
                    {
                        //写曲线数据组
                        StringBuilder sb = new StringBuilder();
                        sb.Append((i * PosOfGrid).ToString());
                        sb.Append(",");
                        if (i < Group0.ForwDatas.Count)
                        {
                            int value = Group0.ForwDatas[i];
                            if (MyBase.ISVALIDATA(value))
                                sb.Append(value.ToString());
                        }
                        sb.Append(",");
                        if (i < Group0.BackwDatas.Count)
                        {
                            int value = Group0.BackwDatas[i];
                            if (MyBase.ISVALIDATA(value))
                                sb.Append(value.ToString());
                        }
                        sb.Append(",");
                        if (i < Group1.ForwDatas.Count)
                        {
                            int value = Group1.ForwDatas[i];
                            if (MyBase.ISVALIDATA(value))
                                sb.Append(value.ToString());
                        }
                        sb.Append(",");
                        if (i < Group1.BackwDatas.Count)
                        {
                            int value = Group1.BackwDatas[i];
                            if (MyBase.ISVALIDATA(value))
                                sb.Append(value.ToString());
                        }
                        sw.WriteLine(sb.ToString());
                    }
                    sw.Flush();
                    sw.Close();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reads in two phases: key,value settings until the "position" header, then one data row
        /// per grid. Keys are matched by prefix, and lines with fewer than two fields, such as the
        /// blank separator, are ignored. A value that does not parse returns false at once.
        /// </summary>
        bool LoadCSV()
        {
            try
            {
                bool getvalue = true;
                using (StreamReader sr = new StreamReader(this.param_path, System.Text.Encoding.GetEncoding("GB2312")))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        string[] words = line.Split(',');

                        if (getvalue)
                        {
                            if (words.Count() >= 2)
                            {
                                if (words[0].StartsWith("Enable"))
                                {
                                    bool result;
                                    if (bool.TryParse(words[1], out result))
                                        Enable = result;
                                    else
                                        return false;
                                }
                                else if (words[0].StartsWith("ScanTimer"))
                                {
                                    int result;
                                    if (int.TryParse(words[1], out result))
                                        ScanTimer = result;
                                    else
                                        return false;
                                }
                                else if (words[0].StartsWith("SmoothFactor"))
                                {
                                    int result;
                                    if (int.TryParse(words[1], out result))
                                        SmoothFactor = result;
                                    else
                                        return false;
                                }
                                else if (words[0].StartsWith("PosOfGrid"))
                                {
                                    int result;
                                    if (int.TryParse(words[1], out result))
                                        PosOfGrid = result;
                                    else
                                        return false;
                                }
                                else if (words[0].StartsWith("PosLen"))
                                {
                                    int result;
                                    if (int.TryParse(words[1], out result))
                                        PosLen = result;
                                    else
                                        return false;
                                }
                                else if (words[0].StartsWith("position"))
                                {
                                    // The curves are emptied so that the data rows append from
                                    // grid 0. AvgAD is recomputed later by the constructor's
                                    // UpdateAvg.
                                    getvalue = false;
                                    Group0.AvgAD = MyBase.NULL_VALUE;
                                    Group0.ForwDatas.Clear();
                                    Group0.BackwDatas.Clear();
                                    Group1.AvgAD = MyBase.NULL_VALUE;
                                    Group1.ForwDatas.Clear();
                                    Group1.BackwDatas.Clear();
                                }
                            }
                        }
                        else
                        {
                            if (words.Count() < 1)
                            {
                                return true;
                            }
                            // Columns 1 to 4 feed the four curves in the order SaveCSV writes
                            // them, and the position column is ignored. Rows with fewer columns
                            // leave some lists shorter, which MakeValid pads in the constructor.
                            for (int i = 1; i < 5; i++)
                            {
                                if (i >= words.Count())
                                    break;
                                int result;
                                // An empty cell or a value that does not parse is loaded as
                                // NULL_VALUE, matching how SaveCSV writes invalid values.
                                if (string.IsNullOrEmpty(words[i]))
                                    result = MyBase.NULL_VALUE;
                                else
                                {
                                    if (!int.TryParse(words[i], out result))
                                        result = MyBase.NULL_VALUE;
                                }

                                switch (i)
                                {
                                    case 1:
                                        Group0.ForwDatas.Add(result);
                                        break;
                                    case 2:
                                        Group0.BackwDatas.Add(result);
                                        break;
                                    case 3:
                                        Group1.ForwDatas.Add(result);
                                        break;
                                    case 4:
                                        Group1.BackwDatas.Add(result);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // A missing or unreadable file lands here, which makes Load try the XML file.
                return false;
            }
            return true;
        }



        /// <summary>
        /// ValidBegin and ValidEnd are not listed here, and SaveCSV does not write them either.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[] { "Enable", "ScanTimer","SmoothFactor","PosOfGrid","PosLen","Group0","Group1" };
        }         
    }
}
