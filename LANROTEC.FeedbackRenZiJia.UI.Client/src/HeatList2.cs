/*
 * Keeps two heat-buffer records chosen by bookmark and turns each into per-bolt thickness
 * deviations plus a heat array, so the two can be compared. Setting Bookmark1 or Bookmark2 fires
 * the class's own PropertyChanged handler, which asks mHeatBuf for that record asynchronously. The
 * callback converts the reply with UpdateOrg into ThickPercents[k], Heats[k] and the matching
 * LanrotecData_FeedbackHeat2. It then raises Data1 or Data2 and lets UpdateD decide whether
 * DataDiff is raised. When the feedback service reports a new NBolts or ChannelCnt, Clear
 * reallocates every array, so holders of the old arrays must re-read them after the notifications.
 * Init must run before any bookmark is set.
 */
using System;
using System.ComponentModel;
using System.Linq;
using LANROTEC.FeedbackRenZiJia.Common;
using FObjBase;
using Misc;
using LANROTEC.FeedbackRenZiJia.Client;
using LANROTEC.FeedbackRenZiJia.IService;
using LANROTEC.FeedbackRenZiJia.Server;

namespace LANROTEC.FeedbackRenZiJia.UI.Client
{
    /// <summary>
    /// Display copy of one fetched record; each setter raises PropertyChanged only when the value
    /// actually changes, so copying in an identical record produces no events.
    /// </summary>
    public class LanrotecData_FeedbackHeat2 : INotifyPropertyChanged
    {
        /// <summary>
        /// Set true by UpdateOrg when a record arrives; a null or wrongly typed reply sets it false
        /// and leaves the other properties at their previous values.
        /// </summary>
        bool isvalid = false;
        public bool IsVaild { get { return isvalid; } set { if (isvalid != value) { isvalid = value; NotifyPropertyChanged("IsVaild"); } } }

        /// <summary>
        /// Derived in UpdateOrg from HTime plus the buffer delay, measured against the
        /// Time..EndTime span; the rule is traced there.
        /// </summary>
        bool isTakedEffect = true;
        public bool IsTakedEffect { get { return isTakedEffect; } set { if (isTakedEffect != value) { isTakedEffect = value; NotifyPropertyChanged("IsTakedEffect"); } } }

        DateTime time;
        DateTime endtime;
        DIRECTION direction;
        int orgboltno;
        double rangle;
        double filmlength;
        TimeSpan rotateperiod;
        DateTime htime;

        public DateTime Time { get { return time; } set { if (time != value) { time = value; NotifyPropertyChanged("Time"); } } }
        public DateTime EndTime { get { return endtime; } set { if (endtime != value) { endtime = value; NotifyPropertyChanged("EndTime"); } } }
        public DIRECTION Direction { get { return direction; } set { if (direction != value) { direction = value; NotifyPropertyChanged("Direction"); } } }
        public int OrgBoltNo { get { return orgboltno; } set { if (orgboltno != value) { orgboltno = value; NotifyPropertyChanged("OrgBoltNo"); } } }
        public double RAngle { get { return rangle; } set { if (rangle != value) { rangle = value; NotifyPropertyChanged("RAngle"); } } }
        public double FilmLength { get { return filmlength; } set { if (filmlength != value) { filmlength = value; NotifyPropertyChanged("FilmLength"); } } }
        public TimeSpan RotatePeriod { get { return rotateperiod; } set { if (rotateperiod != value) { rotateperiod = value; NotifyPropertyChanged("RotatePeriod"); } } }
        public DateTime HTime { get { return htime; } set { if (htime != value) { htime = value; NotifyPropertyChanged("HTime"); } } }

        #region Notify
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        #endregion
    }

    public partial class HeatList2 : INotifyPropertyChanged
    {
        #region Notify
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        #endregion

        const int MARKNO_UPDATED = 1;

        /// <summary>
        /// Last raw replies for bookmark 1 and 2; null when the reply was missing or of another
        /// type.
        /// </summary>
        LanrotecData_FeedbackHeat _flydata1;
        LanrotecData_FeedbackHeat _flydata2;

        /// <summary>
        /// Bookmarks address entries in mHeatBuf's ring; changing one starts a fetch, while setting
        /// the same value again does not.
        /// </summary>
        int bookmark1 = 0;
        int bookmark2 = 0;
        HeatListCalResult calResult = HeatListCalResult.OK;

        /// <summary>
        /// Defaults only; Init's call to Clear replaces both counts with the feedback service's
        /// NBolts and ChannelCnt.
        /// </summary>
        int NBolts = 88;
        /// <summary>
        /// Slot 0 belongs to Bookmark1 and slot 1 to Bookmark2; each holds NBolts whole
        /// percentages, or NULL_VALUE where no valid reading exists.
        /// </summary>
        public int[][] ThickPercents = new int[2][];
        /// <summary>
        /// SnapShotList passes these array references, not copies, into its live snapshot whenever
        /// DataDiff fires.
        /// </summary>
        public int[] Org_ThickPercentDiff;

        int ChannelCnt = 44;
        /// <summary>
        /// Slots follow ThickPercents; each holds ChannelCnt values and is zero right after Clear.
        /// </summary>
        public int[][] Heats = new int[2][];
        public int[] Org_HeatDiff;
        public LanrotecData_FeedbackHeat2 flydata1 = new LanrotecData_FeedbackHeat2();
        public LanrotecData_FeedbackHeat2 flydata2 = new LanrotecData_FeedbackHeat2();

        public HeatBufServiceClient mHeatBuf;
        public FeedbackHeatServiceClient mFeedback;

        public int Bookmark1 { get { return bookmark1; } set { if (bookmark1 != value) { bookmark1 = value; NotifyPropertyChanged("Bookmark1"); } } }
        public int Bookmark2 { get { return bookmark2; } set { if (bookmark2 != value) { bookmark2 = value; NotifyPropertyChanged("Bookmark2"); } } }
        public HeatListCalResult CalResult { get { return calResult; } protected set { if (calResult != value) { calResult = value; NotifyPropertyChanged("CalResult"); } } }

        /// <summary>
        /// Resizing is tied to the feedback service's count changes before the first Clear. The own
        /// handler is attached only here, so a bookmark set before Init starts no fetch.
        /// </summary>
        public void Init()
        {
            mFeedback = TDGage.Current.mFeedback;
            mHeatBuf = TDGage.Current.mHeatBuf;
            mFeedback.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ChannelCnt" || e.PropertyName == "NBolts")
                {
                    Clear(mFeedback.NBolts, mFeedback.ChannelCnt);
                }
            };

            PropertyChanged += new PropertyChangedEventHandler(HeatList2_PropertyChanged);
            Clear(mFeedback.NBolts, mFeedback.ChannelCnt);
        }


        /// <summary>
        /// Treats FirstBM..LastBM as a ring of valid bookmarks. When in order, the range is
        /// inclusive: First 10, Last 50 accepts 10 through 50. When wrapped, both ends count: First
        /// 90, Last 10 accepts 95 and 5 but rejects 50. Equal bounds fall into the second branch,
        /// where any value passes one of the two tests.
        /// </summary>
        bool IsValidBM(int bookmark)
        {
            if (mHeatBuf.FirstBM < mHeatBuf.LastBM)
            {
                if (bookmark >= mHeatBuf.FirstBM && bookmark <= mHeatBuf.LastBM) return true;
                else return false;
            }
            else
            {
                if (bookmark >= mHeatBuf.FirstBM || bookmark <= mHeatBuf.LastBM) return true;
                else return false;
            }
        }

        #region Property Changed
        /// <summary>
        /// Only bookmark changes matter here; an invalid bookmark is ignored, and the slot keeps
        /// its previous data.
        /// </summary>
        void HeatList2_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Bookmark1")
            {
                if(IsValidBM(Bookmark1))
                mHeatBuf.GetHeatsData(Bookmark1, (s, retdata) =>
                {
                    // The reply is cast with as, so any other type becomes null and UpdateOrg
                    // marks flydata1 invalid; Data1 is raised either way.
                    _flydata1 = retdata as LanrotecData_FeedbackHeat;
                    UpdateOrg(_flydata1, flydata1, ThickPercents[0], Heats[0]);
                    NotifyPropertyChanged("Data1");
                    UpdateD_Notify();
                }, this);
            }
            else if (e.PropertyName == "Bookmark2")
            {
                if (IsValidBM(Bookmark2))
                    mHeatBuf.GetHeatsData(Bookmark2, (s, retdata) =>
                {
                    _flydata2 = retdata as LanrotecData_FeedbackHeat;
                    UpdateOrg(_flydata2, flydata2, ThickPercents[1], Heats[1]);
                    NotifyPropertyChanged("Data2");
                    UpdateD_Notify();
                }, this);
            }
        }

        /// <summary>
        /// DataDiff is raised only when UpdateD returns true; a false result leaves the previous
        /// diff unannounced.
        /// </summary>
        void UpdateD_Notify()
        {
            if (UpdateD()) NotifyPropertyChanged("DataDiff");
        }

        /// <summary>
        /// Writes into the caller's arrays in place. flydata.Thicks must hold at least NBolts
        /// entries, because the loop indexes it without a length check.
        /// </summary>
        void UpdateOrg(LanrotecData_FeedbackHeat flydata, LanrotecData_FeedbackHeat2 target_flydata, int[] thickpercents, int[] heats)
        {
            if (flydata == null)
            {
                target_flydata.IsVaild = false;
                return;
            }
            {
                // Deviation from the record's average, in whole percent, using integer division
                // that truncates toward zero. Thick 1015 with average 1000 gives 100*15/1000 = 1,
                // and 980 gives -2. A reading or average rejected by MyBase.ISVALIDATA, or an
                // average not above zero, yields NULL_VALUE; the AVG > 0 test also keeps the
                // division away from zero.
                int AVG = flydata.Thicks.Avg();
                for (int i = 0; i < NBolts; i++)
                {
                    int t_thick = flydata.Thicks[i];
                    if (MyBase.ISVALIDATA(t_thick) && MyBase.ISVALIDATA(AVG) && AVG > 0)
                    {
                        thickpercents[i] = 100 * (t_thick - AVG) / AVG;
                    }
                    else
                    {
                        thickpercents[i] = MyBase.NULL_VALUE;
                    }
                }
                // Copies at most ChannelCnt heats; if the record holds fewer, the rest of the slot
                // keeps its earlier values.
                Array.Copy(flydata.Heats, heats, Math.Min(flydata.Heats.Count(), ChannelCnt));

                target_flydata.IsVaild = true;
                target_flydata.Time = flydata.Time;
                target_flydata.EndTime = flydata.EndTime;
                target_flydata.Direction = flydata.Direction;
                target_flydata.HTime = flydata.HTime;
                target_flydata.RotatePeriod = flydata.RotatePeriod;
                target_flydata.RAngle = flydata.RAngle;
                target_flydata.OrgBoltNo = flydata.OrgBoltNo;
                target_flydata.FilmLength = flydata.FilmLength;

                // IsTakedEffect compares HTime plus mHeatBuf.Delay with the scan span. At or
                // before Time it is true. For a zero-length span it is false, which also avoids
                // dividing by zero. Otherwise it is true only within the first 20% of the span.
                // Example: Time 0 s, EndTime 100 s and HTime+Delay at 15 s gives 0.15, so true; at
                // 30 s it gives 0.3, so false.
                var t_nowtime = target_flydata.HTime + mHeatBuf.Delay;
                if (t_nowtime <= target_flydata.Time)
                {
                    target_flydata.IsTakedEffect = true;
                }
                else if (target_flydata.EndTime == target_flydata.Time)
                {
                    target_flydata.IsTakedEffect = false;
                }
                else
                {
                    var t = (t_nowtime - target_flydata.Time).TotalSeconds / (target_flydata.EndTime - target_flydata.Time).TotalSeconds;
                    if (t < 0.2)
                        target_flydata.IsTakedEffect = true;
                    else
                        target_flydata.IsTakedEffect = false;
                }
            }
        }


        #endregion

        /// <summary>
        /// Reallocates all six arrays rather than resizing them, so any reference taken earlier
        /// stops receiving updates. Thickness slots start at NULL_VALUE and heat slots at zero; the
        /// three notifications tell bound views to re-read.
        /// </summary>
        void Clear(int nbolts, int channelcnt)
        {
            ChannelCnt = channelcnt;
            NBolts = nbolts;
            for (int i = 0; i < 2; i++)
            {
                ThickPercents[i] = new int[NBolts];
                Heats[i] = new int[ChannelCnt];
                for (int j = 0; j < NBolts; j++) ThickPercents[i][j] = MyBase.NULL_VALUE;
            }

            Org_ThickPercentDiff = new int[NBolts];
            Org_HeatDiff = new int[ChannelCnt];

            for (int i = 0; i < NBolts; i++)
            {
                Org_ThickPercentDiff[i] = MyBase.NULL_VALUE;
            }

            NotifyPropertyChanged("Data1");
            NotifyPropertyChanged("Data2");
            NotifyPropertyChanged("DataDiff");
        }

        /// <summary>
        /// Points at the newest record and the one before it, setting Bookmark2 first so its fetch
        /// starts first. A bookmark equal to its old value starts no fetch.
        /// </summary>
        public void UpdateBookmark()
        {
            Bookmark2 = mHeatBuf.LastBM;
            Bookmark1 = Bookmark2 - 1;
        }
    }

}
