/*
 * Samples reference AD readings at fixed scan positions. Up to three SampleCell entries each
 * average the grid data in a window around their Position, filtered through their TempFilter. Two
 * SampleFeature regions, one per direction, can first align the scan against stored gage data by
 * correlation, shifting every sample window. Check counts Timer up to Interval to signal that a
 * sample is due. Do fills AD, or -1 on failure, and resets Timer only when every enabled cell
 * holds a positive AD. Settings persist through SaveToXmlHepler.
 */
using System;
using System.ComponentModel;
using System.Linq;
using LANROTEC.Thick.Base.IService;
using Misc;
using BriveNia;

namespace LANROTEC.Thick.Base.Server
{
    /// <summary>
    /// Configuration (Enable, JustForCheck, OrgAD, Position) is saved. AD, Direction and TempF are
    /// runtime state, and AD is -1 while no valid sample exists.
    /// </summary>
    public class SampleCell : IService.ISampleCell, INotifyPropertyChanged, ISaveToXml
    {
        bool enable;
        bool justForCheck;
        int orgad;
        int position;
        int ad;
        int sampleValue;
        /// <summary>
        /// A plain field: changes raise no PropertyChanged, and the field is not saved.
        /// Init(scanbegin, scanend) recomputes it.
        /// </summary>
        public DIRECTION Direction;
        public bool Enable
        {
            get { return enable; }
            set
            {
                if (value != enable)
                {
                    enable = value;
                    NotifyPropertyChanged("Enable");
                }
            }
        }
        public bool JustForCheck
        {
            get { return justForCheck; }
            set
            {
                if (value != justForCheck)
                {
                    justForCheck = value;
                    NotifyPropertyChanged("JustForCheck");
                }
            }
        }
        public int OrgAD
        {
            get { return orgad; }
            set
            {
                if (value != orgad)
                {
                    orgad = value;
                    NotifyPropertyChanged("OrgAD");
                }
            }
        }
        public int Position
        {
            get { return position; }
            set
            {
                if (value != position)
                {
                    position = value;
                    NotifyPropertyChanged("Position");
                }
            }
        }
        public int AD
        {
            get { return ad; }
            set
            {
                if (value != ad)
                {
                    ad = value;
                    NotifyPropertyChanged("AD");
                }
            }
        }
        public int SampleValue
        {
            get { return sampleValue; }
            set
            {
                if (value != sampleValue)
                {
                    sampleValue = value;
                    NotifyPropertyChanged("SampleValue");
                }
            }
        }
        public TempFilter TempF = new TempFilter();
        public string[] GetSavePropertyNames()
        {
            return new string[] { "Enable", "JustForCheck", "OrgAD", "Position" };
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

    public class SampleFeature : IService.ISampleFeature, INotifyPropertyChanged, ISaveToXml
    {
        bool enable;
        int startpos;
        int endpos;
        /// <summary>
        /// -1 until Do performs its first correlation.
        /// </summary>
        double maxRelevancy = -1;
        int maxOffset;
        int[] scanData;

        public bool Enable
        {
            get { return enable; }
            set
            {
                if (enable != value)
                {
                    enable = value;
                    NotifyPropertyChanged("Enable");
                }
            }
        }
        public int StartPos
        {
            get { return startpos; }
            set
            {
                if (startpos != value)
                {
                    startpos = value;
                    NotifyPropertyChanged("StartPos");
                }
            }
        }
        public int EndPos
        {
            get { return endpos; }
            set
            {
                if (endpos != value)
                {
                    endpos = value;
                    NotifyPropertyChanged("EndPos");
                }
            }
        }
        public double MaxRelevancy
        {
            get { return maxRelevancy; }
            set
            {
                if (maxRelevancy != value)
                {
                    maxRelevancy = value;
                    NotifyPropertyChanged("MaxRelevancy");
                }
            }
        }
        public int MaxOffset
        {
            get { return maxOffset; }
            set
            {
                if (maxOffset != value)
                {
                    maxOffset = value;
                    NotifyPropertyChanged("MaxOffset");
                }
            }
        }
        /// <summary>
        /// Unlike the other setters, this one notifies even when the same array is assigned.
        /// </summary>
        public int[] ScanData { get { return scanData; } set { scanData = value; NotifyPropertyChanged("ScanData"); } }

        public SampleFeature()
        {
            Enable = false;
        }

        public string[] GetSavePropertyNames()
        {
            return new string[] { "Enable", "StartPos", "EndPos" };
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

    public class GSample : IGetSampleService, INotifyPropertyChanged, ISaveToXml
    {
        bool enable;
        int interval;
        /// <summary>
        /// Counts up to Interval in Check, and Do or DoFix resets it to 0 once all enabled samples
        /// are valid.
        /// </summary>
        int timer;
        uint velocity;
        /// <summary>
        /// Half-width of each sample window, in position units.
        /// </summary>
        int range;
        int window;
        IGageInfoService mGageInfo;
        QuaviVo7 quavivo;
        string param_path;
        public bool Enable
        {
            get { return enable; }
            set
            {
                if (enable != value)
                {
                    enable = value;
                    NotifyPropertyChanged("Enable");
                }
            }
        }
        public int Interval
        {
            get { return interval; }
            set
            {
                if (interval != value)
                {
                    interval = value;
                    NotifyPropertyChanged("Interval");
                }
            }
        }
        public int Timer
        {
            get { return timer; }
            protected set
            {
                timer = value;
                NotifyPropertyChanged("Timer");
            }
        }
        public uint Velocity
        {
            get { return velocity; }
            set
            {
                if (velocity != value)
                {
                    velocity = value;
                    NotifyPropertyChanged("Velocity");
                }
            }
        }
        public int Range
        {
            get { return range; }
            set
            {
                if (range != value)
                {
                    range = value;
                    NotifyPropertyChanged("Range");
                }
            }
        }
        public int Window
        {
            get { return window; }
            set
            {
                if (window != value)
                {
                    window = value;
                    NotifyPropertyChanged("Window");
                }
            }
        }

        /// <summary>
        /// Fixed at three entries, all created as SampleCell by the constructor; the casts to
        /// SampleCell elsewhere rely on this.
        /// </summary>
        ISampleCell[] samples = new ISampleCell[3];
        public ISampleCell[] Samples { get { return samples; } }

        /// <summary>
        /// Extra margin in position units on each side of a feature region, used for the
        /// correlation search and for GetSampleRange.
        /// </summary>
        int search;
        public int Search
        {
            get { return search; }
            set
            {
                if (search != value)
                {
                    search = value;
                    NotifyPropertyChanged("Search");
                }
            }
        }
        /// <summary>
        /// Index 0 serves DIR_NEGATIVE and index 1 serves DIR_POSITIVE, both here and in Do.
        /// </summary>
        ISampleFeature[] features = new ISampleFeature[2];
        public ISampleFeature[] Features { get { return features; } }

        public GSample(QuaviVo7 quavivo, IGageInfoService gageInfo) : this(quavivo, gageInfo, "gsample.xml") { }
        /// <summary>
        /// Position pulses per grid cell. The constructor binds it to quavivo.
        /// </summary>
        int posOfGrid = 10;
        public int PosOfGrid
        {
            get { return posOfGrid; }
            set
            {
                if (posOfGrid != value)
                {
                    posOfGrid = value;
                    NotifyPropertyChanged("PosOfGrid");
                }
            }
        }

        public event SampleChangedEventHandler SampleChangedEvent;
        public GSample(QuaviVo7 quavivo, IGageInfoService gageInfo, string param_path)
        {
            this.param_path = param_path;
            this.quavivo = quavivo;
            mGageInfo = gageInfo;
            // Binds PosOfGrid to the QuaviVo7 property of the same name, which is why it is not
            // saved.
            Misc.BindingOperations.SetBinding(quavivo, "PosOfGrid", this, "PosOfGrid");
            Enable = true;
            Interval = 5;
            Range = 100;
            Velocity = 200;
            Window = 3;

            Samples[0] = new SampleCell() { Enable = true, Position = 0, OrgAD = 0, Direction = DIRECTION.DIR_POSITIVE };
            Samples[1] = new SampleCell() { Enable = false, Position = 2006, OrgAD = 30000, Direction = DIRECTION.DIR_NEGATIVE };
            Samples[2] = new SampleCell() { Enable = false, Position = 0, OrgAD = 0, Direction = DIRECTION.DIR_NEGATIVE };
            foreach (var item in Samples)
                ((SampleCell)item).TempF.SetWindow(Window);

            Search = 100;
            Features[0] = new SampleFeature() { StartPos = 0, EndPos = 0 };
            Features[1] = new SampleFeature() { StartPos = 2000, EndPos = 2100 };
            // The handler is attached before Load, so a Window that Load sets through the property
            // setter also reaches the filters.
            PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(GSample_PropertyChanged);
            // Load runs last, so saved values override the defaults above.
            Load();
        }

        void GSample_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Window")
            {
                foreach (var item in Samples)
                    ((SampleCell)item).TempF.SetWindow(Window);
            }
        }

        public bool Load()
        {
            return SaveToXmlHepler.Load(param_path, this);
        }
        public void Save()
        {
            SaveToXmlHepler.Save(param_path, this);
        }
        /// <summary>
        /// Each cell takes the direction of whichever scan end is nearer; a tie gives DIR_NEGATIVE.
        /// Example: with scan 0..4000 and Position 2006, the distances are 2006 and 1994, so the
        /// cell gets DIR_NEGATIVE. Setting Timer to Interval makes the next Check return true.
        /// </summary>
        public virtual void Init(int scanbegin, int scanend)
        {
            foreach (SampleCell item in Samples)
            {
                int pos = item.Position;
                if (Math.Abs(pos - scanbegin) < Math.Abs(pos - scanend))
                    item.Direction = DIRECTION.DIR_POSITIVE;
                else
                    item.Direction = DIRECTION.DIR_NEGATIVE;
                item.AD = -1;
                item.TempF.ResetSampleFailure();
            }
            Timer = Interval;
        }
        /// <summary>
        /// Same reset as the other overload, but the directions stay as they are.
        /// </summary>
        public void Init()
        {
            foreach (SampleCell item in Samples)
            {
                item.AD = -1;
                item.TempF.ResetSampleFailure();
            }
            Timer = Interval;
        }

        /// <summary>
        /// Returns false when no sample is enabled. Otherwise it increments Timer until it reaches
        /// Interval, then returns true on every call until Do or DoFix resets it. Example with
        /// Interval 5 starting from Timer 0: five calls return false, and the sixth returns true.
        /// </summary>
        public virtual bool Check()
        {
            var q = from s in Samples
                    where s.Enable == true
                    select s;
            if (q.Count() < 1)
            {
                return false;
            }
            if (Timer < Interval)
            {
                Timer++;
                return false;
            }
            return true;
        }
        public Misc.Range GetSampleRange(DIRECTION direction)
        {
            int start, end;
            if(GetSampleRange(direction, out start, out end))
            {
                return new Misc.Range() { Begin = start, End = end };
            }
            return null;
        }
        /// <summary>
        /// Returns the span covering every enabled cell window [Position − Range, Position + Range]
        /// for the direction, together with that direction's feature region if it is enabled. The
        /// span is widened by Search on both ends when the feature is enabled. Example: one cell at
        /// 2006 with Range 100 and no feature gives 1906..2106. Returns false, with start and end
        /// at 0, when nothing contributes.
        /// </summary>
        public virtual bool GetSampleRange(DIRECTION direction, out int start, out int end)
        {
            start = 0;
            end = 0;
            bool flag = false;
            int min = 0, max = 0;
            int index = 0;
            if (direction == DIRECTION.DIR_POSITIVE)
                index = 1;
            if (Features[index].Enable)
            {
                min = Features[index].StartPos;
                max = Features[index].EndPos;
                flag = true;
            }
            foreach (SampleCell item in Samples)
            {
                if (item.Enable && item.Direction == direction)
                {
                    int start1 = item.Position - Range;
                    int end1 = item.Position + Range;
                    if (flag == false)
                    {
                        min = start1;
                        max = end1;
                        flag = true;
                    }
                    else
                    {
                        if (min > start1)
                            min = start1;
                        if (max < end1)
                            max = end1;
                    }
                }
            }
            if (flag == true)
            {
                if (Features[index].Enable)
                {
                    min -= Search;
                    max += Search;
                }
                start = min;
                end = max;
            }
            return flag;
        }

        /// <summary>
        /// Every enabled sample window and every enabled feature region, including Search, must lie
        /// within 0..PosLen−1; otherwise Do does nothing.
        /// </summary>
        protected bool CheckParamIsValid()
        {
            foreach (var item in Samples)
            {
                if (!item.Enable)
                    continue;
                if (item.Position - Range < 0 || item.Position + Range >= quavivo.PosLen)
                    return false;
            }
            foreach (var item in Features)
            {
                if (!item.Enable)
                    continue;
                if (item.StartPos - Search < 0 || item.EndPos + Search >= quavivo.PosLen)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the whole grid from grid 0, so grid_start is 0.
        /// </summary>
        public void Do(DIRECTION direction)
        {
            int[] buf;
            quavivo.GetGrid(direction, 0, quavivo.PosLen/quavivo.PosOfGrid, out buf);
            Do(direction, 0, buf);
        }
        /// <summary>
        /// buf holds grid values with buf[0] being grid grid_start. flag marks a failed pass: once
        /// it is set, every later enabled sample for this direction also gets AD −1 and a reset
        /// filter.
        /// </summary>
        public virtual void Do(DIRECTION direction, int grid_start, int[] buf)
        {
            bool flag = false;
            if (!CheckParamIsValid()) return;

            int pos_of_feat = 0;
            int index = 0;
            if (direction == DIRECTION.DIR_NEGATIVE)
                index = 0;
            else
                index = 1;
            SampleFeature item1 = Features[index] as SampleFeature;
            if (item1.Enable == true)
            {
                //recognize the gage-lines
                if (mGageInfo.DataOK)
                {
                    int start = item1.StartPos;
                    int end = item1.EndPos;
                    int posOfGrid = quavivo.PosOfGrid;

                    int gridbegin = start / posOfGrid;
                    int gridend = end / posOfGrid;
                    // Example: StartPos 2000, EndPos 2100, Search 100 and PosOfGrid 10 give grids
                    // 200..210 and a search of 10 grids.
                    int search_grid = Search / posOfGrid;

                    int[] gridDatas;
                    if (direction == DIRECTION.DIR_NEGATIVE)
                        gridDatas = mGageInfo.ForwData.ToArray();
                    else
                        gridDatas = mGageInfo.BackwData.ToArray();

                    int copystart = gridbegin - search_grid;
                    int copyend = gridend + search_grid;
                    // With the example numbers, grids 190..220 are copied, 31 values in all.
                    int copylen = copyend - copystart + 1;
                    item1.ScanData = new int[copylen];
                    Array.Copy(buf, copystart - grid_start, item1.ScanData, 0, copylen);

                    //relevancy:
                    double relevancy = 0;
                    int index_offset = 0;
                    // Correlates the 11 reference grids against the scan at shifts 0..19, which
                    // correspond to offsets −10..9 grids. Relevancy starts at 0, so only a
                    // positive correlation can be chosen.
                    for (int i = 0; i < search_grid * 2; i++)
                    {
                        double dd = MyMath.Correl(gridDatas, gridbegin, item1.ScanData, i, gridend - gridbegin + 1);
                        if (dd > relevancy)
                        {
                            relevancy = dd;
                            index_offset = i - search_grid;
                        }
                    }
                    item1.MaxRelevancy = relevancy;
                    item1.MaxOffset = index_offset * posOfGrid;
                    // A best correlation of 0.8 or below fails the whole pass for this direction.
                    if (relevancy > 0.8)
                        pos_of_feat = index_offset;
                    else
                    {
                        flag = true;
                    }
                }
            }
            int ad;
            for (int i = 0; i < Samples.Count(); i++)
            {
                var item = Samples[i] as SampleCell;
                var tf = item.TempF;
                if (item.Direction == direction && item.Enable)
                {
                    ad = -1;
                    if (flag == false)
                    {
                        //at grid-counting
                        int posOfGrid = quavivo.PosOfGrid;
                        // Example: Position 2006, Range 100, PosOfGrid 10 and a feature offset of
                        // 0 give center grid 200. The average then runs from grid 190 to grid 209,
                        // relative to grid_start.
                        int center_grid = item.Position / posOfGrid;
                        int range_grid = Range / posOfGrid;
                        int center = center_grid + pos_of_feat;
                        int len_grid = range_grid;

                        int start_grid = center - len_grid;
                        int sum_grid = len_grid * 2;
                        int index2 = start_grid - grid_start;
                        int end_grid = index2 + sum_grid - 1;
                        ad = MyMath.Avg(buf, index2, end_grid);
                        if (!MyBase.ISVALIDATA(ad))
                        {
                            flag = true;
                        }
                        else
                        {
                            ad = tf.CalSampleAD(ad);
                            if (tf.IsSampleFailure())
                            {
                                flag = true;
                            }
                        }
                    }
                    if (flag == true)
                    {
                        tf.ResetSampleFailure();
                        ad = -1;
                    }
                    item.AD = ad;
                }
            }
            if (SampleChangedEvent != null)
                SampleChangedEvent(this);
            // A failed pass leaves Timer untouched, so the next Check returns true again.
            if (flag) return;

            // Checks cells of both directions; an AD of 0 counts as not yet sampled here.
            if (Samples.All<ISampleCell>(s => { return ((!s.Enable) || (s.AD > 0)); }))
                Timer = 0;
        }

        /// <summary>
        /// Always true when sampling is disabled. An AD of 0 passes here even though Do would not
        /// reset Timer for it.
        /// </summary>
        public virtual bool OK()
        {
            if(Enable)
            {
                foreach (var s in Samples)
                {
                    if (s.Enable && s.AD < 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Sets one cell's AD to the plain average of buf, without the filter or a direction check;
        /// an index out of range is ignored.
        /// </summary>
        public void DoFix(int idx, int[] buf)
        {
            if (idx >= Samples.Count()) return;
            if (idx < 0) return;

            int ad = MyMath.Avg(buf);
            var s = Samples[idx] as SampleCell;
            s.AD = ad;

            if (SampleChangedEvent != null)
                SampleChangedEvent(this);
            if (Samples.All<ISampleCell>(sp => { return ((!sp.Enable) || (sp.AD > 0)); }))
                Timer = 0;
        }
        /// <summary>
        /// Velocity and PosOfGrid are not saved. PosOfGrid comes through the binding to quavivo.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[] { "Enable", "Interval", "Range", "Window", "OnePointIsOffset", "Samples", "Search", "Features" };
        }
        /// <summary>
        /// Runs before the first instance constructor, so all three types are registered before the
        /// Load call there.
        /// </summary>
        static GSample()
        {
            SaveToXmlHepler.Regist(typeof(GSample));
            SaveToXmlHepler.Regist(typeof(SampleCell));
            SaveToXmlHepler.Regist(typeof(SampleFeature));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        /// <summary>
        /// Only saves; the new settings take effect without further steps.
        /// </summary>
        public void Apply()
        {
            Save();
        }
    }
}
