/*
 * Keeps a buffer of recent thickness scans, each paired with the heater outputs, and judges
 * whether thickness and heating move together. Add checks each new scan for delay, rotation,
 * spread and average changes. It then compares the scan with the latest earlier scan that ended
 * before it began, counts the bolts whose thickness change matches the heat change scaled by Kp,
 * and stores the fraction in CurrR. Per-bolt stable and unstable records build up in mBoltData
 * until the angle or origin bolt changes. A one-shot auto search, armed by IsIntoAutoONo, looks
 * for the bolt shift and Kp that best link heat to thickness. Tuning settings persist to
 * heatbuf.xml.
 */
using LANROTEC.FeedbackRenZiJia.Common;
using LANROTEC.FeedbackRenZiJia.IService;
using LANROTEC.Thick.RemoteHistory;
using Misc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.ComponentModel;
using FObjBase;
using MyMath = LANROTEC.FeedbackRenZiJia.Common.MyMath;

namespace LANROTEC.FeedbackRenZiJia.Server
{
    public class HeatBuf : IHeatBuf, INotifyPropertyChanged, ISaveToXml
    {
        /// <summary>
        /// Weights passed to MyMath.Filter to spread each heater's effect over nearby bolts before
        /// heat and thickness are compared.
        /// </summary>
        private List<int> heatEffectCurve = new List<int>();
        public List<int> HeatEffectCurve
        {
            get { return heatEffectCurve; }
            set
            {
                // Reference comparison, so changing an item inside the same list raises no
                // notification.
                if (object.Equals(heatEffectCurve, value)) return;
                heatEffectCurve = value;
                NotifyPropertyChanged("HeatEffectCurve");
            }
        }

        /// <summary>
        /// Allowed per-bolt mismatch between thickness change and scaled heat change, in percent
        /// units, used when the heat actually changed. Reset to 2 if outside 1..10.
        /// </summary>
        private int stablerange = 2;
        public int StableRange
        {
            get
            {
                return stablerange;
            }
            set
            {
                if (stablerange != value)
                {
                    stablerange = value;
                    NotifyPropertyChanged("StableRange");
                }
            }
        }

        /// <summary>
        /// Mismatch band used when every heat difference is zero. It is also written into each
        /// bolt's ThickRange.
        /// </summary>
        private int stablerange0 = 2;
        public int StableRange0
        {
            get
            {
                return stablerange0;
            }
            set
            {
                if (stablerange0 != value)
                {
                    stablerange0 = value;
                    NotifyPropertyChanged("StableRange0");
                }
            }
        }

        /// <summary>
        /// Minimum fraction of stable bolts (CurrR) or best correlation (MaxR) that counts as
        /// correlated, kept in 0.1..0.9.
        /// </summary>
        private double thresholdR = 0.7;
        public double ThresholdR
        {
            get
            {
                return thresholdR;
            }
            set
            {
                if (thresholdR != value)
                {
                    thresholdR = value;
                    NotifyPropertyChanged("ThresholdR");
                }
            }
        }

        /// <summary>
        /// Minimum spread of the smoothed thickness difference that an auto search needs before its
        /// result is trusted.
        /// </summary>
        private int thresholdMaxMin = 8;
        public int ThresholdMaxMin
        {
            get
            {
                return thresholdMaxMin;
            }
            set
            {
                if (thresholdMaxMin != value)
                {
                    thresholdMaxMin = value;
                    NotifyPropertyChanged("ThresholdMaxMin");
                }
            }
        }

        /// <summary>
        /// Limit on two-sigma as a percent of mean thickness, above which a scan is marked
        /// ERROR_SIGMA_OVERSIZE. checkParamErr does not range-check it.
        /// </summary>
        private int thresholdSigmaMax = 20;
        public int ThresholdSigmaMax
        {
            get
            {
                return thresholdSigmaMax;
            }
            set
            {
                if (thresholdSigmaMax != value)
                {
                    thresholdSigmaMax = value;
                    NotifyPropertyChanged("ThresholdSigmaMax");
                }
            }
        }

        /// <summary>
        /// When true, UpdateR uses LocalKp instead of the Kp found by the auto search.
        /// </summary>
        private bool isUsedKp = false;
        public bool IsUsedLocalKp
        {
            get
            {
                return isUsedKp;
            }
            set
            {
                if (isUsedKp != value)
                {
                    isUsedKp = value;
                    NotifyPropertyChanged("IsUsedLocalKp");
                }
            }
        }

        private double localkp = 3;
        public double LocalKp
        {
            get
            {
                return localkp;
            }
            set
            {
                if (localkp != value)
                {
                    localkp = value;
                    NotifyPropertyChanged("LocalKp");
                }
            }
        }

        /// <summary>
        /// Time a heat change needs to reach the measured film. Scans taken sooner after HTime are
        /// treated as not yet showing the change.
        /// </summary>
        private TimeSpan delay = TimeSpan.FromSeconds(100);
        public TimeSpan Delay
        {
            get
            {
                return delay;
            }
            set
            {
                if (delay != value)
                {
                    delay = value;
                    NotifyPropertyChanged("Delay");
                }
            }
        }

        /// <summary>
        /// Arms a one-shot auto search. Add clears it after the next NORMAL scan, and the property
        /// handler turns that into a result.
        /// </summary>
        private bool isIntoAutoONo = false;
        public bool IsIntoAutoONo
        {
            get
            {
                return isIntoAutoONo;
            }
            set
            {
                if (isIntoAutoONo != value)
                {
                    isIntoAutoONo = value;
                    NotifyPropertyChanged("IsIntoAutoONo");
                }
            }
        }

        private EAutoONoResult autoONoResult = EAutoONoResult.Idle;
        public EAutoONoResult AutoONoResult
        {
            get
            {
                return autoONoResult;
            }
            set
            {
                if (autoONoResult != value)
                {
                    autoONoResult = value;
                    NotifyPropertyChanged("AutoONoResult");
                }
            }
        }

        /// <summary>
        /// Origin bolt found by the last auto search, wrapped into 1..BoltCnt, or -1 before any
        /// search.
        /// </summary>
        private int bestOrgBoltNo = -1;
        public int BestOrgBoltNo
        {
            get
            {
                return bestOrgBoltNo;
            }
            set
            {
                if (bestOrgBoltNo != value)
                {
                    bestOrgBoltNo = value;
                    NotifyPropertyChanged("BestOrgBoltNo");
                }
            }
        }

        private double bestkp = -1;
        public double BestKp
        {
            get
            {
                return bestkp;
            }
            set
            {
                if (bestkp != value)
                {
                    bestkp = value;
                    NotifyPropertyChanged("BestKp");
                }
            }
        }

        private double maxR = -1;
        public double MaxR
        {
            get
            {
                return maxR;
            }
            set
            {
                if (maxR != value)
                {
                    maxR = value;
                    NotifyPropertyChanged("MaxR");
                }
            }
        }

        private double maxmin = -1;
        public double MaxMin
        {
            get
            {
                return maxmin;
            }
            set
            {
                if (maxmin != value)
                {
                    maxmin = value;
                    NotifyPropertyChanged("MaxMin");
                }
            }
        }

        /// <summary>
        /// Callers compare this enum by sign: IsStable treats values above zero as stable,
        /// IsUnstable treats values below zero as unstable, and zero counts as neither.
        /// </summary>
        private STABILITY stability = STABILITY.IDLE;
        public STABILITY Stability
        {
            get
            {
                return stability;
            }
            protected set
            {
                if (stability != value)
                {
                    stability = value;
                    NotifyPropertyChanged("Stability");
                }
            }
        }

        /// <summary>
        /// Fraction of bolts judged stable in the last UpdateR pass, or -1 when the latest appended
        /// scan was not NORMAL.
        /// </summary>
        private double currR = -1;
        public double CurrR
        {
            get
            {
                return currR;
            }
            set
            {
                if (currR != value)
                {
                    currR = value;
                    NotifyPropertyChanged("CurrR");
                }
            }
        }
        /// <summary>
        /// Two-sigma of the latest scan as a percent of its mean, set before the scan is placed in
        /// the buffer.
        /// </summary>
        private double curr2Sigma = -1;
        public double Curr2Sigma
        {
            get
            {
                return curr2Sigma;
            }
            set
            {
                if (curr2Sigma != value)
                {
                    curr2Sigma = value;
                    NotifyPropertyChanged("Curr2Sigma");
                }
            }
        }

        private double currBreakUp = 50;
        public double CurrBreakUp
        {
            get
            {
                return currBreakUp;
            }
            set
            {
                if (currBreakUp != value)
                {
                    currBreakUp = value;
                    NotifyPropertyChanged("CurrBreakUp");
                }
            }
        }

        private DateTime currtime = DateTime.MinValue;
        public DateTime CurrTime
        {
            get
            {
                return currtime;
            }
            set
            {
                if (currtime != value)
                {
                    currtime = value;
                    NotifyPropertyChanged("CurrTime");
                }
            }
        }

        private DIRECTION currDirection = DIRECTION.FORWARD;
        public DIRECTION CurrDirection
        {
            get
            {
                return currDirection;
            }
            protected set
            {
                if (currDirection != value)
                {
                    currDirection = value;
                    NotifyPropertyChanged("CurrDirection");
                    NotifyPropertyChanged("CurrDirection ");
                }
            }
        }

        /// <summary>
        /// Bookmark number of the newest buffered scan. FirstBM assumes numbers run consecutively
        /// back from it.
        /// </summary>
        private int lastbm = 0;
        public int LastBM
        {
            get
            {
                return lastbm;
            }
            protected set
            {
                if (lastbm != value)
                {
                    lastbm = value;
                    NotifyPropertyChanged("LastBM");
                }
            }
        }

        private int firstbm = 0;
        public int FirstBM
        {
            get
            {
                return firstbm;
            }
            protected set
            {
                if (firstbm != value)
                {
                    firstbm = value;
                    NotifyPropertyChanged("FirstBM");
                }
            }
        }

        private bool[] boltIsStable;
        public bool[] BoltIsStable
        {
            get
            {
                return boltIsStable;
            }
            set
            {
                if (object.Equals(boltIsStable, value)) return;
                boltIsStable = value;
                NotifyPropertyChanged("BoltIsStable");
            }
        }

        private double kp = 3;
        public double Kp
        {
            get
            {
                return kp;
            }
            set
            {
                if (kp != value)
                {
                    kp = value;
                    NotifyPropertyChanged("Kp");
                }
            }
        }

        /// <summary>
        /// Bolt and channel counts default to 96 until Init supplies the real values.
        /// </summary>
        private int BoltCnt = 96;
        private int ChannelCnt = 96;
        private int BufSize = 60;
        /// <summary>
        /// Geometry of the last appended scan. A scan with another angle or origin bolt clears the
        /// per-bolt history, so the first scan after start-up does so unless it matches 1 and 355.
        /// </summary>
        private int orgBoltNo = 1;
        private double rAngle = 355;
        public History<LanrotecData_FeedbackHeat> mHistory;
        public RList<LanrotecData_FeedbackHeat> mData;
        /// <summary>
        /// One accumulator per bolt, created only in Init. Add, ClearBoltHeat and GetBoltHeatRecord
        /// dereference it, so Init must come first.
        /// </summary>
        public BoltHeat[] mBoltData;
        private string data_path = "heatbuf.csv";
        /// <summary>
        /// Loads saved settings before checkParamErr clamps them. The handler is attached last, so
        /// property sets made during loading and clamping never reach it.
        /// </summary>
        public HeatBuf()
        {
            mHistory = new History<LanrotecData_FeedbackHeat>("history");
            mHistory.SaveRows = 100;
            mData = new RList<LanrotecData_FeedbackHeat>(BufSize);
            Load();
            checkParamErr();
            PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(HeatBuf_PropertyChanged);
        }

        /// <summary>
        /// Puts loaded values that fall outside their ranges back to the field defaults.
        /// </summary>
        private void checkParamErr()
        {
            if (StableRange < 1 || StableRange > 10)
            {
                StableRange = 2;
            }
            if (StableRange0 < 1 || StableRange0 > 10)
            {
                StableRange0 = 2;
            }
            if (ThresholdR < 0.1 || ThresholdR > 0.9)
            {
                ThresholdR = 0.7;
            }
            if (ThresholdMaxMin < 2 || ThresholdMaxMin > 20)
            {
                ThresholdMaxMin = 8;
            }
            if (LocalKp < 1 || LocalKp > 20)
            {
                LocalKp = 3;
            }
        }

        /// <summary>
        /// Entering the auto search clears the result to Idle. If the search is switched off while
        /// still Idle, meaning no scan produced a result, it is reported as Err_Break.
        /// </summary>
        private void HeatBuf_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsIntoAutoONo")
            {
                if (IsIntoAutoONo)
                {
                    AutoONoResult = EAutoONoResult.Idle;
                }
                else
                {
                    if (AutoONoResult == EAutoONoResult.Idle)
                        AutoONoResult = EAutoONoResult.Err_Break;
                }
            }
        }

        #region IHeatBuf
        /// <summary>
        /// Resizes the per-bolt accumulators and empties the buffer. Existing bolt records are
        /// discarded rather than resized.
        /// </summary>
        public void Init(int boltCnt, int channelCnt)
        {
            BoltCnt = boltCnt;
            ChannelCnt = channelCnt;
            mBoltData = new BoltHeat[BoltCnt];
            for (int b = 0; b < BoltCnt; b++)
            {
                mBoltData[b] = new BoltHeat();
            }
            mData.Clear();
            mHistory.Flush();
        }

        public bool IsStable()
        {
            if (Stability > 0) return true;
            return false;
        }

        public bool IsUnstable()
        {
            if (Stability < 0) return true;
            return false;
        }

        /// <summary>
        /// Returns null when the buffer is empty, otherwise the thickness array of the newest
        /// buffered scan.
        /// </summary>
        public int[] GetThicks()
        {
            if (mData.Count() == 0) return null;
            return mData.Last().Thicks;
        }

        /// <summary>
        /// Returns true only when the scan is newer than everything buffered and is appended. An
        /// older scan is inserted in place, or replaces one with the same Time, and false is
        /// returned without updating stability, history or bookmarks.
        /// </summary>
        public bool Add(DateTime time, DateTime endtime, DIRECTION direction, TimeSpan period, int rotateCnt, int orgBoltNo, double rAngle, double filmLength, int[] thicks, DateTime htime, int[] heats)
        {
            // Both arrays must match the counts from Init, or the scan is rejected without being
            // stored.
            if (thicks.Count() != BoltCnt)
                return false;
            if (heats.Count() != ChannelCnt)
                return false;

            LanrotecData_FeedbackHeat d = new LanrotecData_FeedbackHeat()
            {
                Time = time,
                EndTime = endtime,
                Direction = direction,
                RotatePeriod = period,
                RotateCnt = rotateCnt,
                OrgBoltNo = orgBoltNo,
                RAngle = rAngle,
                FilmLength = filmLength,

                Thicks = thicks,
                HTime = htime,
                Heats = heats
            };

            // Runs before the ordering check, so CurrBreakUp and Curr2Sigma reflect every accepted
            // scan, including ones later inserted out of order.
            UpdateStable1(d);
            if (mData.Count() > 0)
            {
                // Walks from newest to oldest. A time earlier than the item keeps walking, and
                // reaching index 0 inserts at the front. A time later than the newest item breaks
                // out to the append path. A later time at any other position inserts just after
                // that item.
                for (int i = 0; i < mData.Count(); i++)
                {
                    int index = mData.Count() - 1 - i;
                    LanrotecData_FeedbackHeat item = mData[index];
                    if (time < item.Time)
                    {
                        if (index == 0)
                        {
                            mData.Insert(0, d);
                            return false;
                        }
                    }
                    else if (item.Time == time)
                    {
                        mData[index] = d;
                        return false;
                    }
                    else
                    {
                        if (index == mData.Count() - 1)
                            break;
                        mData.Insert(index + 1, d);
                        return false;
                    }
                }
            }

            // A different angle or origin bolt means bolts no longer line up with earlier scans,
            // so accumulated per-bolt records are dropped.
            if (d.RAngle != this.rAngle || d.OrgBoltNo != this.orgBoltNo)
            {
                ClearBoltHeat();
                this.rAngle = d.RAngle;
                this.orgBoltNo = d.OrgBoltNo;
            }

            // Only scans that passed UpdateStable1 are compared with history. While the auto
            // search is armed and scans keep failing, it stays armed until a NORMAL scan arrives.
            if (d.Stability != STABILITY.NORMAL)
            {
                CurrR = -1;
            }
            else
            {
                if (IsIntoAutoONo)
                {
                    UpdateAutoONo(d);
                    // Clearing the flag fires HeatBuf_PropertyChanged. UpdateAutoONo has already
                    // set a non-Idle result on every path, so that result is kept.
                    IsIntoAutoONo = false;
                }
                else
                {
                    UpdateStable2(d);
                }
            }

            // Public state is published only after the comparison, because UpdateStable2 and
            // UpdateAutoONo may still change d.Stability, d.Thicks and d.OrgBoltNo.
            Stability = d.Stability;
            CurrDirection = d.Direction;
            CurrTime = d.Time;
            mHistory.Add(d);
            mData.RAdd(d);
            LastBM = mData.GetLastNo();
            // For example, a last number of 120 with 60 buffered scans gives a FirstBM of 61.
            FirstBM = LastBM + 1 - mData.Count();

            return true;
        }

        /// <summary>
        /// Appends only the newest row when the CSV already exists. Otherwise it writes a header
        /// and every buffered row.
        /// </summary>
        private void SaveData()
        {
            if (File.Exists(data_path))
            {
                using (StreamWriter sw = new StreamWriter(data_path, true, Encoding.GetEncoding("GB2312")))
                {
                    sw.WriteLine(mData.Last().ToString());
                    sw.Flush();
                    sw.Close();
                }
            }
            else
            {
                using (StreamWriter sw = new StreamWriter(data_path, false, Encoding.GetEncoding("GB2312")))
                {
                    sw.WriteLine(mData.First().GetHeader());
                    for (int i = 0; i < mData.Count; i++)
                    {
                        sw.WriteLine(mData[i].ToString());
                    }
                    sw.Flush();
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// Parses rows until the first one that fails, discards any read error, and sets both
        /// bookmarks to -1 when nothing loaded.
        /// </summary>
        private void LoadData()
        {
            mData.Clear();
            try
            {
                using (StreamReader sr = new StreamReader(data_path, Encoding.GetEncoding("GB2312")))
                {
                    string header = sr.ReadLine();
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        LanrotecData_FeedbackHeat d = new LanrotecData_FeedbackHeat();
                        if (d.TryParse(header, line))
                        {
                            mData.RAdd(d);
                        }
                        else
                            break;
                    }
                }
            }
            catch (Exception e) { }
            if (mData.Count() > 0)
            {
                LastBM = mData.GetLastNo();
                FirstBM = LastBM + 1 - mData.Count();
            }
            else
            {
                LastBM = -1;
                FirstBM = -1;
            }
        }

        /// <summary>
        /// Searches backwards from index for the newest scan that finished by the time d_now
        /// started, so the two scans do not overlap. Returns -1 if none qualifies.
        /// </summary>
        private int GetJustBeforeIdx(LanrotecData_FeedbackHeat d_now, int index)
        {
            //找到正好在Time指定的时间之前的膜厚数据
            for (int i = 0; i <= index; i++)
            {
                int idx = index - i;
                LanrotecData_FeedbackHeat d = mData[idx];
                if (d.EndTime <= d_now.Time) return idx;
            }
            return -1;
        }
        /// <summary>
        /// Only these three error states keep a scan from being used as a baseline. Other states,
        /// including sigma, thickness and position errors, still allow comparison.
        /// </summary>
        private bool CanCompared(STABILITY stability)
        {
            switch (stability)
            {
                case STABILITY.ERROR_UNKNOWN: return false;
                case STABILITY.ERROR_NO_ARRIVE: return false;
                case STABILITY.ERROR_ROTATE_CHANGED: return false;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Checks the scan on its own. No confirmed rotation, a heat change that has not arrived
        /// yet, or too wide a spread each set an error state.
        /// </summary>
        private void UpdateStable1(LanrotecData_FeedbackHeat d)
        {
            if (d.RotateCnt <= 0)
            {
                d.Stability = STABILITY.ERROR_POSITION_NOTSURE;
                return;
            }
            // The scan counts as arrived once 30 percent of its duration has passed HTime + Delay.
            // With HTime at 0 s, Delay at 100 s, Time at 60 s and EndTime at 160 s, the check
            // point is 60 + 30 = 90 s, so the scan is ERROR_NO_ARRIVE. An EndTime of 200 s gives
            // 102 s, and the scan passes.
            if (d.Time < d.HTime + Delay)
            {
                DateTime t = d.Time + TimeSpan.FromTicks((long)((d.EndTime - d.Time).Ticks * 0.3));
                if (t < d.HTime + Delay)
                {
                    d.Stability = STABILITY.ERROR_NO_ARRIVE;
                    return;
                }
            }
            int avg = Misc.MyMath.Avg(d.Thicks);
            CurrBreakUp = MyMath.BreakUp(d.Thicks) * 100;
            int sigma = Misc.MyMath.Sigma(d.Thicks);
            // Two-sigma as a percent of the mean: a mean of 1000 and sigma of 80 give 16, which is
            // below the default 20. A zero mean makes this double division give infinity or NaN
            // instead of throwing.
            double value = 200.0 * sigma / avg;
            Curr2Sigma = value;
            if (value >= ThresholdSigmaMax)
            {
                d.Stability = STABILITY.ERROR_SIGMA_OVERSIZE;
            }
        }

        /// <summary>
        /// Compares a NORMAL scan with the newest comparable earlier scan and sets a correlated
        /// state when enough bolts agree. Otherwise d keeps its current state.
        /// </summary>
        private void UpdateStable2(LanrotecData_FeedbackHeat d)
        {
            if (mData.Count() == 0)
                return;

            int idx;
            LanrotecData_FeedbackHeat d_last;

            idx = mData.Count() - 1;
            while (true)
            {
                // Each pass resumes below the rejected baseline, so non-comparable scans are
                // skipped until a usable one is found or the buffer runs out.
                idx = GetJustBeforeIdx(d, idx);
                if (idx < 0)
                {
                    return;
                }

                d_last = mData[idx];
                if (CanCompared(d_last.Stability))
                    break;
                idx--;
                if (idx < 0)
                    return;
            }

            //转速判断
            if (Math.Abs((d_last.RotatePeriod - d.RotatePeriod).TotalSeconds / d.RotatePeriod.TotalSeconds) > 0.03)
            {
                // Triggers above 3 percent relative change, for example a 60 s period against a 62
                // s baseline gives 2/60, about 3.3 percent.
                d.Stability = STABILITY.ERROR_ROTATE_CHANGED;
                return;
            }

            //厚度判断
            int avg = Misc.MyMath.Avg(d.Thicks);
            int avg_last = Misc.MyMath.Avg(d_last.Thicks);
            // Relative to the new mean: a mean of 100 against a baseline of 106 is a 6 percent
            // change, above the 5 percent limit.
            if (Math.Abs((double)(avg_last - avg) / avg) > 0.05)
            {
                d.Stability = STABILITY.ERROR_THICK_CHANGED;
                return;
            }
            //step3
            int[] thickpercents_diff, thickpercents_mid;
            int[] heatpercents_diff, heatpercents_mid;
            GetPercentDatas(d, d_last, out thickpercents_diff, out thickpercents_mid, out heatpercents_diff, out heatpercents_mid);
            UpdateR(thickpercents_diff, thickpercents_mid, heatpercents_diff, heatpercents_mid);

            if (CurrR >= ThresholdR)
            {
                // All heats zero means the heaters contribute nothing, so the agreement is
                // recorded as OK_CORREL instead.
                d.Stability = STABILITY.OK_HEAT_AND_THICK_CORREL;
                
                if (d.Heats.All(h => h == 0))
                    d.Stability = STABILITY.OK_CORREL;
                
            }
        }

        /// <summary>
        /// Builds aligned difference and midpoint profiles for thickness and heat between the two
        /// scans.
        /// </summary>
        private void GetPercentDatas(LanrotecData_FeedbackHeat d, LanrotecData_FeedbackHeat d_last, out int[] thickpercents_diff, out int[] thickpercents_mid, out int[] heatpercents_diff, out int[] heatpercents_mid)
        {
            
            //thickpercents_diff,thickpercents_mid inited
            int[] thickpercents = MyMath.GetPercent(d.Thicks);
            // The baseline profile is shifted by the change in origin bolt so that each index
            // refers to the same physical bolt in both scans.
            int[] thickpercents_last = MyMath.Move(MyMath.GetPercent(d_last.Thicks), d.OrgBoltNo - d_last.OrgBoltNo);
            thickpercents_diff = MyMath.GetDiff(thickpercents, thickpercents_last);
            thickpercents_mid = MyMath.GetMid(thickpercents, thickpercents_last);

            //heatpercents_diff,heatpercents_mid inited
            int[] heat = MyMath.OffsetAvgBe0(d.Heats);
            // Integer ratio, so 96 bolts and 48 channels widen each heater value to 2 bolts. More
            // channels than bolts gives a factor of 0.
            heat = MyMath.ZoomIn(heat, BoltCnt / ChannelCnt);
            heat = MyMath.Filter(heat, HeatEffectCurve.ToArray());
            int[] heat_last = MyMath.OffsetAvgBe0(d_last.Heats);
            heat_last = MyMath.ZoomIn(heat_last, BoltCnt / ChannelCnt);
            heat_last = MyMath.Filter(heat_last, HeatEffectCurve.ToArray());
            // The heat difference takes its arguments in the opposite order to the thickness
            // difference. UpdateR negates it only when storing the record.
            heatpercents_diff = MyMath.GetDiff(heat_last, heat);
            heatpercents_mid = MyMath.GetMid(heat, heat_last);
        }

        /// <summary>
        /// Smooths the four profiles, then marks each bolt stable when its thickness change and
        /// scaled heat change nearly cancel. CurrR is the stable fraction.
        /// </summary>
        private void UpdateR(int[] thickpercents_diff, int[] thickpercents_mid, int[] heatpercents_diff, int[] heatpercents_mid)
        {
            //平滑
            thickpercents_diff = MyMath.Filter(thickpercents_diff, 3);
            thickpercents_mid = MyMath.Filter(thickpercents_mid, 3);
            heatpercents_diff = MyMath.Filter(heatpercents_diff, 3);
            heatpercents_mid = MyMath.Filter(heatpercents_mid, 3);

            // Kp values below 1 are raised to 1, so the division below never uses zero or a
            // negative gain.
            double kp = IsUsedLocalKp ? LocalKp : Kp;
            if (kp < 1)
                kp = 1;
            //step3
            int range = heatpercents_diff.All(h => h == 0) ? StableRange0 : StableRange;
            if (range < 1)
                range = 1;
            for (int i = 0; i < BoltCnt; i++)
            {
                BoltHeatRecord r = new BoltHeatRecord()
                {
                    ThickDiff = thickpercents_diff[i],
                    ThickMid = thickpercents_mid[i],
                    HeatDiff = -heatpercents_diff[i],
                    HeatMid = heatpercents_mid[i]
                };
                mBoltData[i].ThickRange = StableRange0;
                mBoltData[i].HeatRange = 5;
                // A bolt is stable when its thickness value is valid and the sum is inside the
                // band. For example, a thickness diff of -4 with a heat diff of 9 and kp 3 gives
                // -4 + 3 = -1, which is within a range of 2.
                if (Misc.MyBase.ISVALIDATA(thickpercents_diff[i]) && Math.Abs(thickpercents_diff[i] + (heatpercents_diff[i] / kp)) <= range)
                {
                    mBoltData[i].IsStable = true;
                    mBoltData[i].StableAdd(r);
                }
                else
                {
                    mBoltData[i].IsStable = false;
                    mBoltData[i].UnstableAdd(r);
                }
            }
            // For example, 72 stable bolts out of 96 give 0.75, which passes the default 0.7
            // threshold.
            CurrR = 1.0 * mBoltData.Count(_b => _b.IsStable) / mBoltData.Count();
            var v = from r in mBoltData select r.IsStable;
            BoltIsStable = v.ToArray();
        }

        /// <summary>
        /// Runs the UpdateStable2 checks once, but every failure sets Err_Break. On success it
        /// searches for the bolt shift and gain that best match heat to thickness, and applies them
        /// when the result is OK.
        /// </summary>
        private void UpdateAutoONo(LanrotecData_FeedbackHeat d)
        {
            if (mData.Count() == 0)
            {
                AutoONoResult = EAutoONoResult.Err_Break;
                return;
            }
            int idx;
            LanrotecData_FeedbackHeat d_last;

            idx = mData.Count() - 1;
            while (true)
            {
                idx = GetJustBeforeIdx(d, idx);
                if (idx < 0)
                {
                    AutoONoResult = EAutoONoResult.Err_Break;
                    return;
                }

                d_last = mData[idx];
                if (CanCompared(d_last.Stability))
                    break;
                idx--;
                if (idx < 0)
                {
                    AutoONoResult = EAutoONoResult.Err_Break;
                    return;
                }
            }

            //转速判断
            if (Math.Abs((d_last.RotatePeriod - d.RotatePeriod).TotalSeconds / d.RotatePeriod.TotalSeconds) > 0.03)
            {
                d.Stability = STABILITY.ERROR_ROTATE_CHANGED;
                AutoONoResult = EAutoONoResult.Err_Break;
                return;
            }

            //厚度判断
            int avg = Misc.MyMath.Avg(d.Thicks);
            int avg_last = Misc.MyMath.Avg(d_last.Thicks);
            if (Math.Abs((double)(avg_last - avg) / avg) > 0.05)
            {
                d.Stability = STABILITY.ERROR_THICK_CHANGED;
                AutoONoResult = EAutoONoResult.Err_Break;
                return;
            }
            //继续step3
            int[] thickpercents_diff, thickpercents_mid;
            int[] heatpercents_diff, heatpercents_mid;
            GetPercentDatas(d, d_last, out thickpercents_diff, out thickpercents_mid, out heatpercents_diff, out heatpercents_mid);

            //尝试搜索最佳kp
            {
                int filter = 3;
                // Spread of the smoothed thickness difference. A small spread means too little
                // thickness response to judge a shift.
                MaxMin = MyMath.CalMaxMin(MyMath.Filter(thickpercents_diff, filter));
                int bestMove;
                double bestR;
                MyMath.CalBestMove(heatpercents_diff, thickpercents_diff, 0.5, out bestMove, out bestR);
                MaxR = bestR;
                // Wraps into 1..BoltCnt: with 96 bolts, origin 95 plus a shift of 4 gives 99,
                // which becomes 3.
                int newBestOrgBoltNo = d.OrgBoltNo + bestMove;
                if (newBestOrgBoltNo > BoltCnt) newBestOrgBoltNo -= BoltCnt;
                else if (newBestOrgBoltNo < 1) newBestOrgBoltNo += BoltCnt;
                BestOrgBoltNo = newBestOrgBoltNo;
                double a, b;
                int[] thickMoved_filter = MyMath.Move(thickpercents_diff, bestMove);
                // The thickness difference is shifted by the best move before fitting, and the
                // first output becomes the new gain estimate.
                Misc.MyMath.Linest(heatpercents_diff, thickMoved_filter, out b, out a);
                BestKp = b;

                // MaxMin is checked before MaxR, so a small spread reports Err_MaxMin even when
                // the correlation is high.
                if (MaxMin >= ThresholdMaxMin)
                {
                    if (MaxR >= ThresholdR)
                    {
                        AutoONoResult = EAutoONoResult.OK;
                    }
                    else
                    {
                        AutoONoResult = EAutoONoResult.Err_MaxR;
                    }
                }
                else
                {
                    AutoONoResult = EAutoONoResult.Err_MaxMin;
                }

                if (AutoONoResult == EAutoONoResult.OK)
                {
                    // Only Kp changes here. UpdateR keeps using LocalKp while IsUsedLocalKp is
                    // true.
                    Kp = BestKp;
                    if (bestMove != 0)
                    {
                        //补偿
                        d.Thicks = MyMath.Move(d.Thicks, bestMove);
                        d.OrgBoltNo = BestOrgBoltNo;
                        thickpercents_diff = MyMath.Move(thickpercents_diff, bestMove);
                        thickpercents_mid = MyMath.Move(thickpercents_mid, bestMove);
                        ClearBoltHeat();
                    }
                }
            }

            // Scores the scan with the possibly shifted profiles, even when the search result was
            // not OK.
            UpdateR(thickpercents_diff, thickpercents_mid, heatpercents_diff, heatpercents_mid);

            if (CurrR >= ThresholdR)
            {
                d.Stability = STABILITY.OK_HEAT_AND_THICK_CORREL;

                if (d.Heats.All(h => h == 0))
                    d.Stability = STABILITY.OK_CORREL;

            }
        }
        #endregion

        /// <summary>
        /// Converts a bookmark to a buffer index. Bookmarks that have left the buffer, or never
        /// existed, produce a null callback.
        /// </summary>
        public void GetHeatsData(int bookmark, FObjBase.AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            int index = mData.No2Index(bookmark);
            if (index < 0 || index >= mData.Count())
            {
                AsyncDelegate(AsyncState, null);
            }
            else
            {
                AsyncDelegate(AsyncState, mData[index]);
            }
        }

        /// <summary>
        /// Empties both record lists of every bolt but keeps the accumulator objects and their
        /// range settings.
        /// </summary>
        public void ClearBoltHeat()
        {
            foreach (BoltHeat bt in mBoltData)
            {
                bt.StableList.Clear();
                bt.UnstableList.Clear();
            }
        }

        /// <summary>
        /// Bolt numbers are 1-based. Anything outside 1..bolt count gets a null callback.
        /// </summary>
        public void GetBoltHeatRecord(int no, FObjBase.AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            if (no < 1 || no > mBoltData.Count())
            {
                AsyncDelegate(AsyncState, null);
            }
            else
            {
                LanrotecData_BoltHeatRecord d = new LanrotecData_BoltHeatRecord();
                d.StableList = mBoltData[no - 1].StableList.ToArray();
                d.UnstableList = mBoltData[no - 1].UnstableList.ToArray();
                AsyncDelegate(AsyncState, d);
            }
        }

        /// <summary>
        /// Writes the settings listed in GetSavePropertyNames to heatbuf.xml.
        /// </summary>
        public void Apply()
        {
            Save();
        }

        private bool Load()
        {
            return SaveToXmlHepler.Load("heatbuf.xml", this);
        }

        private void Save()
        {
            SaveToXmlHepler.Save("heatbuf.xml", this);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        /// <summary>
        /// Only tuning settings are persisted. Kp, auto-search results and live measurements are
        /// not saved, so a Kp found by the search is not written by Save.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[]
            {
                "HeatEffectCurve",
                "StableRange",
                "StableRange0",
                "ThresholdR",
                "ThresholdMaxMin",
                "ThresholdSigmaMax",
                "IsUsedLocalKp",
                "LocalKp"
            };
        }
    }
}
