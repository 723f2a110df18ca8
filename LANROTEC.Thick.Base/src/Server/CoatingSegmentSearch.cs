/*
 * Turns edges on two digital inputs into measured coating segments and checks them against a
 * per-product profile. Each pair of round-input edges becomes a position sample MmOfR further
 * along the film, and these samples also yield Velocity and Length. Each V-side edge is placed on
 * that position scale by linear interpolation between samples. Every three positioned V-side edges
 * form one CoatingSegmentPart, which is compared in turn with the profile's parts, raises a
 * warning on a mismatch and is grouped into history records kept in Recent, Last and, when EnSave
 * is set, mHistory. A one-second poll lowers Velocity when pulses slow down and resets all
 * buffered state once the line counts as stopped; Init supplies the input source that both the
 * edge handler and the poll rely on.
 */
using System;
using System.Linq;
using Misc;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.Common;
using BriveNia;
using FObjBase;
using LANROTEC.Thick.RemoteHistory;
using System.Xml.Serialization;

namespace LANROTEC.Thick.Base.Server
{
    public class CoatingSegmentSearch :
        ICoatingSegmentService
        , INotifyPropertyChanged
        , ISaveToXml
    {
        /// <summary>
        /// Once Init has run, changing it subscribes or unsubscribes the input handler and the
        /// one-second poll through CoatingSegmentSearch_PropertyChanged; a value restored by Load
        /// in the constructor is acted on by Init instead.
        /// </summary>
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

        /// <summary>
        /// When true, each finished history record is also added to mHistory, not only to Recent.
        /// </summary>
        public bool EnSave
        {
            get { return ensave; }

            set
            {
                if (ensave != value)
                {
                    ensave = value;

                    NotifyPropertyChanged("EnSave");
                }
            }
        }

        public int SaveCnt
        {
            get { return savecnt; }

            set
            {
                if (savecnt != value)
                {
                    savecnt = value;

                    NotifyPropertyChanged("SaveCnt");
                }
            }
        }

        /// <summary>
        /// Upper bound on Recent; each record added beyond it drops the oldest one.
        /// </summary>
        public int RecentCnt
        {
            get { return recentCnt; }

            set
            {
                if (recentCnt != value)
                {
                    recentCnt = value;

                    NotifyPropertyChanged("RecentCnt");
                }
            }
        }


        /// <summary>
        /// 1-based input number: the handler tests bit InIdxOfVSide - 1 of the changed and status
        /// masks, so 12 means bit 11.
        /// </summary>
        public int InIdxOfVSide
        {
            get { return inidxofvside; }

            set
            {
                if (inidxofvside != value)
                {
                    inidxofvside = value;

                    NotifyPropertyChanged("InIdxOfVSide");
                }
            }
        }


        /// <summary>
        /// 1-based input number of the round sensor, tested as bit InIdxOfRound - 1.
        /// </summary>
        public int InIdxOfRound
        {
            get { return inidxofround; }

            set
            {
                if (inidxofround != value)
                {
                    inidxofround = value;

                    NotifyPropertyChanged("InIdxOfRound");
                }
            }
        }


        /// <summary>
        /// Distance in mm that each round pulse advances the position scale; it is also the basis
        /// of the stop check in OnPoll_CheckVelocity.
        /// </summary>
        public double MmOfR
        {
            get { return mmpr; }

            set
            {
                if (mmpr != value)
                {
                    mmpr = value;

                    NotifyPropertyChanged("MmOfR");
                }
            }
        }


        /// <summary>
        /// Largest allowed absolute difference in mm between a measured Total and the expected
        /// profile part's Total; a difference exactly equal to it passes because the test is
        /// strictly greater.
        /// </summary>
        public double WarningTol_Total
        {
            get { return warningtol_total; }

            set
            {
                if (warningtol_total != value)
                {
                    warningtol_total = value;

                    NotifyPropertyChanged("WarningTol_Total");
                }
            }
        }

        /// <summary>
        /// Same limit for Distance, which is only checked once Total is within its tolerance.
        /// </summary>
        public double WarningTol_Distance
        {
            get { return warningtol_distance; }

            set
            {
                if (warningtol_distance != value)
                {
                    warningtol_distance = value;

                    NotifyPropertyChanged("WarningTol_Distance");
                }
            }
        }

        /// <summary>
        /// Rolling list of finished records, oldest first.
        /// </summary>
        public ObservableCollection<LanrotecData_CoatingSegmentHistory> Recent
        {
            get { return m_coatingPartList; }
        }

        /// <summary>
        /// Raises the change notification on every assignment, even when the same record is
        /// assigned again.
        /// </summary>
        public LanrotecData_CoatingSegmentHistory Last
        {
            get { return last; }
            set
            {
                last = value;

                NotifyPropertyChanged("Last");
            }

        }
        #region member


        bool enable = false;
        bool ensave = false;
        int savecnt = 500;
        int recentCnt = 20;

        int inidxofvside = 12;
        int inidxofround = 11;
        double mmpr;
        double warningtol_total;
        double warningtol_distance;
        ObservableCollection<LanrotecData_CoatingSegmentHistory> m_coatingPartList = new ObservableCollection<LanrotecData_CoatingSegmentHistory>();
        LanrotecData_CoatingSegmentHistory last = null;
        #endregion
        
        #region member local



        /// <summary>
        /// One edge of an input: b is true when the input's status bit is clear after the change.
        /// mm_pos2 is filled in later by VSideFill_mm_pos2 once round samples bracket the time, and
        /// bHasSetPos2 marks that it has been set.
        /// </summary>
        private class IOSign
        {
            public DateTime time;
            public bool b;
            public double mm_pos2;
            public bool bHasSetPos2 = false;
            public IOSign(DateTime t, bool b)
            {
                this.time = t;
                this.b = b;
            }
        }
        /// <summary>
        /// One position sample: the midpoint time of a round pulse and the cumulative mm reached at
        /// that time.
        /// </summary>
        private class Pos2TV
        {
            public DateTime time;
            public double mm_pos2;
            public Pos2TV(DateTime t, double mm_pos2)
            {
                this.time = t;
                this.mm_pos2 = mm_pos2;
            }
        }

        RList<IOSign> m_vsideList;
        RList<IOSign> m_roundList;
        RList<Pos2TV> m_pos2tvList;
        /// <summary>
        /// Time of the most recent round edge; OnPoll_CheckVelocity measures idle time from it, and
        /// MinValue marks the reset state.
        /// </summary>
        DateTime m_lasttv = DateTime.MinValue;
        /// <summary>
        /// Index of the profile part expected next; -1, or any other out-of-range value, makes
        /// IsWarning re-sync by nearest Total.
        /// </summary>
        int m_check_idx = -1;

        /// <summary>
        /// Slot where the next part goes in h after a re-sync; ToSaveList pads h with empty parts
        /// up to this slot and then sets it back to 0.
        /// </summary>
        private int mCurrCoatingPart_Idx = 0;
        /// <summary>
        /// Outcome of the latest comparison, copied into each history record's Errno.
        /// </summary>
        private Errno mCurrCoatingPartErrno = Errno.OK;

        CoatingSegmentProfile profile = new CoatingSegmentProfile();

        public CoatingSegmentProfile Profile { get { return profile; } }

        #endregion


        /// <summary>
        /// Load restores saved settings before Init attaches the PropertyChanged handler, so a
        /// loaded Enable does not subscribe anything here; Init checks it instead.
        /// </summary>
        public CoatingSegmentSearch()
        {
            m_vsideList = new RList<IOSign>(200);
            m_roundList = new RList<IOSign>(200);
            m_pos2tvList = new RList<Pos2TV>(200);

            mHistory = new History<LanrotecData_CoatingSegmentHistory>("history_coatingsegment");

            Load();

        }

        /// <summary>
        /// A new product name loads that product's profile file and switches mHistory's file name
        /// to the product.
        /// </summary>
        private void Profile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ProductName")
            {
                LoadProductParam(this.Profile.ProductName);
            }
        }

        /// <summary>
        /// This handler is attached only in Init, so mQuaviVo is already set when it runs. Enabling
        /// adds the input handler and a one-second OnPoll; disabling removes both.
        /// </summary>
        private void CoatingSegmentSearch_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Enable")
            {
                if (this.Enable)
                {
                    mQuaviVo.IStatusChangedEvent += quavivo_IStatusChangedEvent;
                    PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.ENABLE, OnPoll, TimeSpan.FromSeconds(1));

                }
                else
                {
                    mQuaviVo.IStatusChangedEvent -= quavivo_IStatusChangedEvent;
                    PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.DISABLE, OnPoll, TimeSpan.FromSeconds(1));
                }
            }
        }

        /// <summary>
        /// Links MmOfR, the profile's ProductName and Velocity with the given objects, keeps the
        /// warning sink and input source, and starts listening at once if Enable is already true.
        /// Its own PropertyChanged is hooked last so that later Enable changes are handled by
        /// CoatingSegmentSearch_PropertyChanged.
        /// </summary>
        public void Init(IQuaviVo quavivo, WarningSystem warning,DynArea dynarea, InitParam initparam)
        {
            BindingOperations.SetBinding(initparam, "MmOfR", this, "MmOfR");
            BindingOperations.SetBinding(dynarea, "ProductName", this.Profile, "ProductName");
            BindingOperations.SetBinding(this, "Velocity", dynarea, "FilmVelocity");


            mWarning = warning;
            mQuaviVo = quavivo;

            if (this.Enable)
            {
                quavivo.IStatusChangedEvent += quavivo_IStatusChangedEvent;
                PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.ENABLE, OnPoll, TimeSpan.FromSeconds(1));
            }
            
            this.PropertyChanged += CoatingSegmentSearch_PropertyChanged;

            this.Profile.PropertyChanged += Profile_PropertyChanged;
        }



        /// <summary>
        /// Records edges of both inputs with the event time, then advances the pipeline: round
        /// edges become position samples, V-side edges get interpolated positions, and complete
        /// triples become parts. A single event may add an entry to both lists.
        /// </summary>
        void quavivo_IStatusChangedEvent(object sender, BriveNia.IStatusChangedEventArgs e)
        {
            
            bool bUpdated = false;


            // Only a change of this input's bit counts; b records whether the bit is now clear.
            if (MyBase.CHECKBIT(e.IChanged, this.InIdxOfVSide - 1))
            {
                bool b = false;
                if (!MyBase.CHECKBIT(e.IStatus, this.InIdxOfVSide - 1))
                    b = true;

                var t = new IOSign(e.Time, b);

                this.m_vsideList.Add(t);

                bUpdated = true;
            }

            if (MyBase.CHECKBIT(e.IChanged, this.InIdxOfRound - 1))
            {
                bool b = false;
                if (!MyBase.CHECKBIT(e.IStatus, this.InIdxOfRound - 1))
                    b = true;

                var t = new IOSign(e.Time, b);

                this.m_roundList.Add(t);


                // A round edge in either direction counts as activity for the stop check; after it
                // is recorded, every complete pair of round edges is consumed.
                this.m_lasttv = e.Time;
                
                while (RoundToPos2Tv()) ;

                bUpdated = true;
            }


            if (bUpdated)
            {
                // Positions are filled after any edge, because a new round sample can make earlier
                // V-side edges interpolable; after that, all complete triples are turned into
                // parts.
                VSideFill_mm_pos2();

                while (VSide2CoatingPart()) ;
            }
        }
        void OnPoll()
        {
            this.OnPoll_CheckVelocity();
        }
        /// <summary>
        /// Estimates, in m/min, the speed that a pulse arriving right now would imply: MmOfR / 1000
        /// / idle minutes. With MmOfR 500 and 30 s since the last round edge this is 0.5 / 0.5 = 1,
        /// which is below 2, so the line counts as stopped and everything is reset. With 6 s idle
        /// it is 5; if Velocity was 12, 5 is under half of that and replaces it, so the shown speed
        /// falls while pulses stay away.
        /// </summary>
        private void OnPoll_CheckVelocity()
        {
            // Zero speed means the line is already stopped or there are no samples yet, so there
            // is nothing to lower; this also keeps the MinValue start time out of the calculation.
            if (Velocity == 0)
                return;
            var elapseTime = this.mQuaviVo.Now - this.m_lasttv;

            var vv = this.MmOfR / 1000 / elapseTime.TotalMinutes;

            if (vv < 2)
            {
                this.Velocity = 0;
                this.m_pos2tvList.Clear();
                this.m_vsideList.Clear();
                this.m_roundList.Clear();
                this.m_lasttv = DateTime.MinValue;

                m_check_idx = -1;
                // The partly filled record is discarded rather than saved, and the sync index is
                // cleared so the next part re-syncs.
                h = new LanrotecData_CoatingSegmentHistory();
                
                return;
            }

            if (vv < Velocity / 2)
            {
                Velocity = vv;
            }
        }

        /// <summary>
        /// Consumes the two oldest round edges as one pulse when the first has b true; a leading
        /// edge with b false is dropped on its own. The sample time is the pulse midpoint, so edges
        /// at 10.0 s and 10.4 s give 10.2 s. The first sample sits at 0 mm and each later one MmOfR
        /// beyond the previous. Returns true whenever it removed something, so the caller loops
        /// until fewer than two edges remain.
        /// </summary>
        private bool RoundToPos2Tv()
        {
            int n = this.m_roundList.Count();
            if (n < 2)
                return false;

            var RoundRising = this.m_roundList[0];
            var RoundFalling = this.m_roundList[1];

            if (RoundRising.b == false)
            {
                this.m_roundList.RemoveAt(0);
                return true;
            }

            var tt = RoundFalling.time - RoundRising.time;
            tt = TimeSpan.FromTicks(tt.Ticks / 2);
            var midTime = RoundFalling.time - tt;


            var pos2tv = new Pos2TV(midTime, 0);
            if (this.m_pos2tvList.Count() > 0)
            {
                var prepos2tv = this.m_pos2tvList.Last();
                pos2tv.mm_pos2 = prepos2tv.mm_pos2 + MmOfR;
            }

            this.m_pos2tvList.Add(pos2tv);


            this.m_roundList.RemoveAt(0);

            this.m_roundList.RemoveAt(0);

            Pos2TvToVelocity();

            return true;
        }

        /// <summary>
        /// Speed in m/min from the last two samples: with MmOfR 500 and samples 3 s apart, 500 /
        /// 0.05 / 1000 = 10. Length is the latest cumulative position in metres.
        /// </summary>
        private void Pos2TvToVelocity()
        {
            int n = this.m_pos2tvList.Count();
            if(n < 2)
                return;

            var p1 = this.m_pos2tvList[n - 2];
            var p2 = this.m_pos2tvList[n - 1];

            var dd = p2.mm_pos2 - p1.mm_pos2;
            var tt = p2.time - p1.time;

            this.Velocity = dd / tt.TotalMinutes / 1000;

            this.Length = p2.mm_pos2 / 1000;
        }

        /// <summary>
        /// Maps an edge time onto the position scale by scanning from the newest sample back to the
        /// latest one at or before that time. Returns -1 when the time precedes every sample or
        /// there are no samples, and 1 when that sample is the newest, so no later sample brackets
        /// the time yet. Otherwise returns 0 with a linearly interpolated position: samples at 0 mm
        /// and 500 mm taken two seconds apart put a time 0.5 s after the first at 500 × 0.5 / 2 =
        /// 125 mm.
        /// </summary>
        private int tvTo_mm_pos2(DateTime time, out double out_mm_pos2)
        {
            out_mm_pos2 = 0;

            int n = this.m_pos2tvList.Count();

            bool bFind = false;
            int i;

            for(i = n - 1; i >= 0; i --)
            {
                var p = this.m_pos2tvList[i];
                if(time >= p.time)
                {
                    bFind = true;
                    break;
                }
            }

            if(bFind)
            {
                if(i == n - 1)
                {
                    return 1;
                }
                else
                {
                    var p1 = this.m_pos2tvList[i];
                    var p2 = this.m_pos2tvList[i + 1];

                    var tt2 = time - p1.time;
                    var tt3 = p2.time - p1.time;

                    long t1 = tt3.Ticks;
                    long t2 = tt2.Ticks;

                    out_mm_pos2 = ((p2.mm_pos2 - p1.mm_pos2) * t2) / t1 + p1.mm_pos2;

                    return 0;
                }
            }

            return -1;
        }

        /// <summary>
        /// Walks the V-side edges oldest first and fills in each missing position. An edge older
        /// than every sample can never be placed, so it and all entries before it are removed and
        /// the scan restarts from the new head. The walk stops at the first edge not yet bracketed,
        /// because every later edge is later in time.
        /// </summary>
        private void VSideFill_mm_pos2()
        {
            int n = this.m_vsideList.Count();
            for(int i = 0; i < n; i ++)
            {
                var side = this.m_vsideList[i];
                if(!side.bHasSetPos2)
                {
                    double pos2;
                    int ret = this.tvTo_mm_pos2(side.time, out pos2);
                    if (ret < 0)
                    {
                        for (int j = 0; j <= i; j++)
                            this.m_vsideList.RemoveAt(0);

                        n -= (i + 1);
                        i = -1;
                    }
                    else if (ret == 0)
                    {
                        side.mm_pos2 = pos2;
                        side.bHasSetPos2 = true;
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Needs the three oldest V-side edges to have positions. A head edge with b true is
        /// dropped, so a part always starts at an edge with b false. Total runs from that edge to
        /// the third one, and Distance from the second to the third; for example, positions 1000,
        /// 1800 and 2000 mm give Total 1000 and Distance 200. Two entries are removed so the third
        /// edge starts the next part, and true means another triple is ready.
        /// </summary>
        private bool VSide2CoatingPart()
        {
            if (this.m_vsideList.Count() < 3)
                return false;

            var side1 = this.m_vsideList[0];
            var side2 = this.m_vsideList[1];
            var side3 = this.m_vsideList[2];

            if (!side1.bHasSetPos2)
                return false;

            if (!side2.bHasSetPos2)
                return false;

            if (!side3.bHasSetPos2)
                return false;

            if (side1.b)
            {
                this.m_vsideList.RemoveAt(0);
                if (this.m_vsideList.Count() < 3)
                    return false;
                return true;
            }

            CoatingSegmentPart coatingpart = new CoatingSegmentPart();
            coatingpart.Total = side3.mm_pos2 - side1.mm_pos2;
            coatingpart.Distance = side3.mm_pos2 - side2.mm_pos2;
            // The check must come before ToSaveList because it sets the errno and slot index that
            // ToSaveList reads.
            CheckWarning(coatingpart);

            ToSaveList(coatingpart);

            this.m_vsideList.RemoveAt(0);
            this.m_vsideList.RemoveAt(0);

            if (this.m_vsideList.Count() < 3)
                return false;

            return true;
        }


        #region System Operation
        #region history
        /// <summary>
        /// History store whose file name is set per product through FileNameCustom in
        /// LoadProductParam.
        /// </summary>
        public History<LanrotecData_CoatingSegmentHistory> mHistory;


        void RollDown()
        {
            mHistory.Flush();

            this.Recent.Clear();
        }






        /// <summary>
        /// Record being assembled from consecutive parts; it is replaced by a fresh one after each
        /// save and on a stop.
        /// </summary>
        LanrotecData_CoatingSegmentHistory h = new LanrotecData_CoatingSegmentHistory();

        const int MARKNO_PUSH_SAVE = 1;

        /// <summary>
        /// Adds one part to h. PartCount is the profile's part count but at least 1, so with no
        /// profile every part makes its own record. After a re-sync to slot 2 of a four-part
        /// profile, two empty parts are padded in first so the measured part lands at its matching
        /// position. The record is saved once it holds PartCount parts, or at once when this part
        /// failed its check, so a record with an error can be short.
        /// </summary>
        void ToSaveList(CoatingSegmentPart coatingpart)
        {
            int n = this.Profile.CoatingPartList.Count();
            if(n == 0)
                n = 1;

            h.PartCount = n;

            while (h.CoatingPart.Count < mCurrCoatingPart_Idx)
            {
                h.CoatingPart.Add(new CoatingSegmentPart());
            }
            mCurrCoatingPart_Idx = 0;

            h.CoatingPart.Add(coatingpart);
            h.Errno = (int)mCurrCoatingPartErrno;
            h.Time = mQuaviVo.Now;
            if (h.CoatingPart.Count == h.PartCount)
            {
                ToSaveList(h);

                h = new LanrotecData_CoatingSegmentHistory();
            }
            else if (mCurrCoatingPartErrno != Errno.OK)
            {
                ToSaveList(h);

                h = new LanrotecData_CoatingSegmentHistory();
            }


        }

        /// <summary>
        /// Publishes a finished record: sets Last, appends it to Recent and trims one oldest entry
        /// past RecentCnt, and stores it in mHistory only when EnSave is true.
        /// </summary>
        void ToSaveList(LanrotecData_CoatingSegmentHistory coatingpart)
        {
            this.Last = coatingpart;

            this.Recent.Add(coatingpart);
            if (this.Recent.Count > this.RecentCnt)
                this.Recent.RemoveAt(0);

            if (this.EnSave)
                mHistory.Add(coatingpart);
        }
        #endregion

        #region warning


        IWarningServiceSimple mWarning;


        /// <summary>
        /// Runs the profile comparison and, on a mismatch, posts the segment-overrun warning once;
        /// the comparison also updates m_check_idx and the errno that ToSaveList uses.
        /// </summary>
        private void CheckWarning(CoatingSegmentPart coatingpart)
        {
            if (IsWarning(coatingpart, ref m_check_idx))
            {

                mWarning.Add(ERRNOs.SEGMENT_ERRNO_OVERRUN.Type, ERRNOs.SEGMENT_ERRNO_OVERRUN.Code, ERRNOs.SEGMENT_ERRNO_OVERRUN.Descrption,
                    ERR_STATE.ONCE);
            }
        }

        /// <summary>
        /// Returns the profile part whose Total is closest to the measured one. Ties keep the
        /// earlier index, and an empty profile gives -1. For example, profile Totals 800, 1000 and
        /// 1200 with a measured 1050 give index 1.
        /// </summary>
        int FindSame(CoatingSegmentPart coatingpart)
        {
            int n = this.Profile.CoatingPartList.Count();
            int i;

            double diff = 99999;
            int idx = -1;
            for (i = 0; i < n; i++)
            {
                var p = this.Profile.CoatingPartList[i];
                double d = Math.Abs(p.Total - coatingpart.Total);
                if (idx == -1 || diff > d)
                {
                    diff = d;
                    idx = i;
                }
            }

            return idx;
        }

        /// <summary>
        /// Total is checked before Distance, so a part wrong in both is reported as ErrTotal. Every
        /// branch sets the errno, and the caller keeps check_idx within the profile's range.
        /// </summary>
        private bool IsWarning_1(CoatingSegmentPart coatingpart, int check_idx)
        {
            int n = this.Profile.CoatingPartList.Count();

            var p = this.Profile.CoatingPartList[check_idx];
            double[] d = new double[3];
            d[0] = Math.Abs(p.Distance - coatingpart.Distance);
            d[2] = Math.Abs(p.Total - coatingpart.Total);

            if (d[2] > WarningTol_Total)
            {
                mCurrCoatingPartErrno = Errno.ErrTotal;
                return true;
            }
            else if (d[0] > WarningTol_Distance)
            {
                mCurrCoatingPartErrno = Errno.ErrDistance;
                return true;
            }
            else
            {
                mCurrCoatingPartErrno = Errno.OK;
                return false;
            }
        }

        /// <summary>
        /// With no profile it never warns and clears the sync state. With an out-of-range index it
        /// re-syncs through FindSame and records the matched slot for ToSaveList. On a pass the
        /// expected index moves on cyclically, so with three parts 2 wraps to 0; on a warning it
        /// becomes -1 and the next part re-syncs.
        /// </summary>
        private bool IsWarning(CoatingSegmentPart coatingpart, ref int check_idx)
        {
            int n = this.Profile.CoatingPartList.Count();
            if (n == 0)
            {
                mCurrCoatingPart_Idx = 0;
                mCurrCoatingPartErrno = Errno.OK;
                check_idx = -1;
                return false;
            }

            int ii = check_idx;
            if (ii < 0 || ii >= n)
            {
                ii = FindSame(coatingpart);

                mCurrCoatingPart_Idx = ii;

                if(ii != 0)
                {
                    mCurrCoatingPartErrno = Errno.ErrCount;
                }
            }


            bool bWarning = IsWarning_1(coatingpart, ii);

            if (bWarning)
            {
                check_idx = -1;
                return true;
            }
            else
            {
                ii++;
                if (ii >= n) ii = 0;
                check_idx = ii;
                return false;
            }
        }

        #endregion

        #region ProdictParamLoad

        /// <summary>
        /// Set while LoadProductParam runs; SaveProductParam will not write while it is set.
        /// </summary>
        bool isloading = false;

        void Save()
        {
            SaveToXmlHepler.Save("segment.xml", this);
        }

        private bool Load()
        {
            return SaveToXmlHepler.Load("segment.xml", this);
        }

        /// <summary>
        /// Points mHistory at the product's file name and, if CoatingSegment/&lt;name&gt;.xml
        /// exists, loads it into Profile; otherwise Profile keeps its current values.
        /// </summary>
        void LoadProductParam(string productname)
        {
            isloading = true;

            this.mHistory.FileNameCustom = productname;

            string filename = Path.Combine("CoatingSegment", productname + ".xml");
            if (File.Exists(filename))
               SaveToXmlHepler.Load(filename, this.Profile);

            isloading = false;
        }

        /// <summary>
        /// Writes Profile to the product's file under CoatingSegment, creating the folder first.
        /// Returns false while a load is in progress or when the helper reports failure.
        /// </summary>
        bool SaveProductParam()
        {
            if (isloading)
                return false;

            if (!Directory.Exists("CoatingSegment"))
                Directory.CreateDirectory("CoatingSegment");
            string filename = string.Format(@"CoatingSegment\{0}.xml", this.Profile.ProductName);
            return SaveToXmlHepler.Save(filename, this.Profile);
        }

        /// <summary>
        /// Saves the current profile under its product name.
        /// </summary>
        public void ProfileApply()
        {
            SaveProductParam();
        }
        #endregion


        #region PropertyChanged

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        IQuaviVo mQuaviVo;
        #endregion

        /// <summary>
        /// Saves this object's settings to segment.xml.
        /// </summary>
        public void Apply()
        {
            Save();
        }

        #region local
        /// <summary>
        /// Result of checking one part; history records store it as its int value.
        /// </summary>
        private enum Errno
        {
            OK = 0,
            ErrTotal = 1,
            ErrDistance = 2,
            ErrCount = 3,
        }
        #endregion

        #region ISaveToXml Members

        /// <summary>
        /// Names of the settings handed over through ISaveToXml for segment.xml; Velocity, Length
        /// and InIdxOfRound are not among them.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[] { "Enable", "EnSave", "SaveCnt", "RecentCnt", "InIdxOfVSide"
                                        , "WarningTol_Total", "WarningTol_Distance"};
        }

        /// <summary>
        /// Film speed in m/min, computed in Pos2TvToVelocity, lowered or set to zero by
        /// OnPoll_CheckVelocity, and linked to the dynamic area's FilmVelocity in Init.
        /// </summary>
        public double Velocity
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
        private double velocity;

        /// <summary>
        /// Position of the latest round sample in metres; the position scale starts again from zero
        /// after a stop clears the samples.
        /// </summary>
        public double Length
        {
            get { return length; }
            set
            {
                if (length != value)
                {
                    length = value;

                    NotifyPropertyChanged("Length");
                }
            }
        }
        private double length;
        #endregion
    }
}
