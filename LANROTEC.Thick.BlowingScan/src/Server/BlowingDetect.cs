/*
 * Tracks a back-and-forth rotation and the travel of the film by timestamping input edges from two
 * end switches and a roll pulse sensor. Status-change events go to update_limit, which can
 * debounce edges through PopSign and turns them into LimitCell records of switch passages. They
 * also go to update_roll, which turns pulse midpoints into RollCell timestamps and a film speed. A
 * periodic OnPoll tick derives the live Angle, Direction and PastTime from the switch cells, and
 * clears all history when signals stop. GetFilmInfo and GetLimitTime combine both histories: a
 * time becomes a film position by interpolating along roll pulses, a film length is stepped back
 * or forward, and the resulting time is mapped onto the swing. Init must run before any signals or
 * polling reach the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FObjBase;

using LANROTEC.Thick.BlowingScan;

using Misc;
using LANROTEC.Thick.BlowingScan.IService;
using System.ComponentModel;

namespace LANROTEC.Thick.BlowingScan.Server
{
    //包括计算热灯管角度和膜的位置 
    public class BlowingDetect : LANROTEC.Thick.BlowingScan.IService.IBlowingDetect, INotifyPropertyChanged, ISaveToXml
    {
        #region 参数
        /// <summary>
        /// Marker numbers passed to PollModule together with this object when the delayed PopSign
        /// callbacks for switch 0 and switch 1 are registered.
        /// </summary>
        private const int MARKNO_DELAY0 = 1;
        private const int MARKNO_DELAY1 = 2;


        //过激波器
        private const int Limit0_bit = 9;
        private const int Limit1_bit = 10;
        //过牵引轮
        private const int Roll_bit = 11;

        //论文机单次运行一周的默认时间,在传感器没有信号时等于此值
        private System.TimeSpan defaultRPeriod;
        /// <summary>
        /// Swing span in degrees. Between switch passages the angle runs linearly between -RAngle/2
        /// and +RAngle/2, and inside a passage it overshoots past these ends by the deceleration
        /// distance.
        /// </summary>
        public double RAngle
        {
            get
            {
                return rangle;
            }
            set
            {
                if (rangle != value)
                {
                    rangle = value;
                    NotifyPropertyChanged("RAngle");
                }
            }
        }
        /// <summary>
        /// Fallback swing time; Clear and the DefaultRPeriod property handler copy it into
        /// RenZiJiaPeriod.
        /// </summary>
        public System.TimeSpan DefaultRPeriod
        {
            get
            {
                return defaultRPeriod;
            }
            set
            {
                if (defaultRPeriod != value)
                {
                    defaultRPeriod = value;
                    NotifyPropertyChanged("DefaultRPeriod");
                }
            }
        }

        //论文机单次运行一周的计算时间=max(上一次时间，默认时间)
        private System.TimeSpan renzijiaperiod;
        /// <summary>
        /// Time of one free swing, measured in update_limit as the gap from the end of one switch
        /// cell to the begin of the next, and stretched by LimitListSearch when the next switch is
        /// late.
        /// </summary>
        public System.TimeSpan RenZiJiaPeriod
        {
            get
            {
                return renzijiaperiod;
            }
            protected set
            {
                if (renzijiaperiod != value)
                {
                    renzijiaperiod = value;
                    NotifyPropertyChanged("RenZiJiaPeriod");
                }
            }
        }

        //膜论旋转一周时间，分成加速，匀速，减速
        //加速度和的时间
        private System.TimeSpan accdectime;
        /// <summary>
        /// Length of the deceleration and of the acceleration inside a switch passage;
        /// LimitListCal_SpeedChange halves it when the passage is shorter than two of these.
        /// </summary>
        public System.TimeSpan AccDecTime
        {
            get
            {
                return accdectime;
            }
            set
            {
                if (accdectime != value)
                {
                    accdectime = value;
                    NotifyPropertyChanged("AccDecTime");
                }
            }
        }
        BlowingSignType signtype = BlowingSignType.Short;
        /// <summary>
        /// Short feeds rising and falling edges to update_limit_short; any other value uses
        /// update_limit_long, which ignores falling edges.
        /// </summary>
        public BlowingSignType SignType
        {
            get
            {
                return signtype;
            }
            set
            {
                if (signtype != value)
                {
                    signtype = value;
                    NotifyPropertyChanged("SignType");
                }
            }

        }
        bool isSign0Double = false;
        /// <summary>
        /// Learned per sensor by update_limit_short and OnPoll, and copied into each new LimitCell
        /// for that sensor as its starting isDouble.
        /// </summary>
        public bool IsSign0Double
        {
            get
            {
                return isSign0Double;
            }
            set
            {
                if (isSign0Double != value)
                {
                    isSign0Double = value;
                    NotifyPropertyChanged("IsSign0Double");
                }
            }
        }
        bool isSign1Double = false;
        public bool IsSign1Double
        {
            get
            {
                return isSign1Double;
            }
            set
            {
                if (isSign1Double != value)
                {
                    isSign1Double = value;
                    NotifyPropertyChanged("IsSign1Double");
                }
            }
        }
        //最小回温时间，激波器分为过短和过长的回温时间
        private System.TimeSpan limitsigntime;
        /// <summary>
        /// Duration of the newest closed switch cell, updated in update_limit; update_limit_long
        /// also uses it as the assumed cell length, and LimitListSearch stretches it for an open
        /// cell that runs long.
        /// </summary>
        public System.TimeSpan LimitSignTime
        {
            get
            {
                return limitsigntime;
            }
            set
            {
                if (limitsigntime != value)
                {
                    limitsigntime = value;
                    NotifyPropertyChanged("LimitSignTime");
                }
            }
        }

        //牵引轮的周长单位mm
        private double rollperimeter;
        /// <summary>
        /// Film travel in mm per roll pulse; roll cell i sits at position i * RollPerimeter, and
        /// speeds divide by 1000 to get metres.
        /// </summary>
        public double RollPerimeter
        {
            get
            {
                return rollperimeter;
            }
            set
            {
                if (rollperimeter != value)
                {
                    rollperimeter = value;
                    NotifyPropertyChanged("RollPerimeter");
                }
            }
        }

        //传感器前方固定时间的膜长单位:m
        private double filmlength;
        /// <summary>
        /// Distance in metres between the sensor and the point being reported; GetAgo and GetFuture
        /// multiply it by 1000 to work in mm like the roll positions.
        /// </summary>
        public double FilmLength
        {
            get
            {
                return filmlength;
            }
            set
            {
                if (filmlength != value)
                {
                    filmlength = value;
                    NotifyPropertyChanged("FilmLength");
                }
            }
        }

        //揭膜缓冲时间=最小回温时间 - 2*过渡时间 
        private System.TimeSpan swapcooltime;
        /// <summary>
        /// Derived as LimitSignTime - 2 * AccDecTime, e.g. 4 s - 2 * 1 s = 2 s; it is recalculated
        /// by the property handler and never persisted.
        /// </summary>
        public System.TimeSpan SwapCoolTime
        {
            get
            {
                return swapcooltime;
            }
            protected set
            {
                if (swapcooltime != value)
                {
                    swapcooltime = value;
                    NotifyPropertyChanged("SwapCoolTime");
                }
            }
        }

        //膜头位置
        private double angle;
        /// <summary>
        /// Live swing angle written by OnPoll on each tick from LimitListSearch at the current
        /// time.
        /// </summary>
        public double Angle
        {
            get
            {
                return angle;
            }
            set
            {
                if (angle != value)
                {
                    angle = value;
                    NotifyPropertyChanged("Angle");
                }
            }
        }

        private Misc.DIRECTION direction;
        public DIRECTION Direction
        {
            get
            {
                return direction;
            }
            set
            {
                if (direction != value)
                {
                    direction = value;
                    NotifyPropertyChanged("Direction");
                }
            }
        }

        //膜速
        private double filmvelocity;
        /// <summary>
        /// Film speed in m/min, from the last roll pulse interval; OnPoll lowers it while pulses
        /// are overdue and Clear sets it to 0.
        /// </summary>
        public double FilmVelocity
        {
            get
            {
                return filmvelocity;
            }
            protected set
            {
                if (filmvelocity != value)
                {
                    filmvelocity = value;
                    NotifyPropertyChanged("FilmVelocity");
                }
            }
        }

        //最近一次激波器的号码 0|1|-1
        private int lastlimitno;
        /// <summary>
        /// Set on every edge that reaches update_limit(DateTime, int, bool), even one the state
        /// machine then discards.
        /// </summary>
        public int LastLimitNo
        {
            get
            {
                return lastlimitno;
            }
            protected set
            {
                if (lastlimitno != value)
                {
                    lastlimitno = value;
                    NotifyPropertyChanged("LastLimitNo");
                }
            }
        }

        private System.TimeSpan pasttime;
        /// <summary>
        /// Time since the newest switch edge (end if closed, else begin) or since mDefaultTime;
        /// OnPoll clears everything when it exceeds 16 minutes.
        /// </summary>
        public System.TimeSpan PastTime
        {
            get
            {
                return pasttime;
            }
            protected set
            {
                if (pasttime != value)
                {
                    pasttime = value;
                    NotifyPropertyChanged("PastTime");
                }
            }
        }
        bool issignfilter = false;
        /// <summary>
        /// When true, switch edges are buffered per sensor and judged by PopSign after
        /// SIGN_DELAY_MS instead of being applied at once.
        /// </summary>
        public bool IsSignFilter
        {
            get
            {
                return issignfilter;
            }
            set
            {
                if (issignfilter != value)
                {
                    issignfilter = value;
                    NotifyPropertyChanged("IsSignFilter");
                }
            }
        }
        //for record
        int firstsignbm = -1;
        /// <summary>
        /// Numbers of the oldest and newest entries held in mSignList, as reported by the RList,
        /// for clients of GetSignList.
        /// </summary>
        public int FirstSignBM
        {
            get
            {
                return firstsignbm;
            }
            protected set
            {
                if (firstsignbm != value)
                {
                    firstsignbm = value;
                    NotifyPropertyChanged("FirstSignBM");
                }
            }
        }

        int lastsignbm = -1;
        public int LastSignBM
        {
            get
            {
                return lastsignbm;
            }
            protected set
            {
                if (lastsignbm != value)
                {
                    lastsignbm = value;
                    NotifyPropertyChanged("LastSignBM");
                }
            }
        }

        /// <summary>
        /// Synthetic reference time that stands for a switch edge before the first held cell; set
        /// to now by Clear and moved by update_limit and LimitListSearch.
        /// </summary>
        private System.DateTime mDefaultTime;
        /// <summary>
        /// mRollList holds pulse midpoints in time order, mLimitList the switch cells in time
        /// order, mSignList the raw switch edges for GetSignList.
        /// </summary>
        private RList<RollCell> mRollList;
        public RList<LimitCell> mLimitList;
        public RList<SignData> mSignList;
        /// <summary>
        /// Pairs rising and falling roll edges into one pulse midpoint.
        /// </summary>
        IBitChanged mbcRoll = new IBitChanged();

        //论文机转动次数
        private int rotation_cnt = 0;
        /// <summary>
        /// Counts each switch cell opened by update_limit; it is not reset by Clear, which keeps
        /// the mapping to list indices relative to the newest cell.
        /// </summary>
        public virtual int RotationCnt
        {
            get { return rotation_cnt; }
            protected set
            {
                if (rotation_cnt != value)
                {
                    rotation_cnt = value;
                    NotifyPropertyChanged("RotationCnt");
                }
            }
        }

        /// <summary>
        /// Only the last mLimitList.Count rotations are held in the ring list. Rotation n maps to
        /// index n-1-(RotationCnt-Count). For example, with RotationCnt 25 and 20 cells, rotation
        /// 10 gives -6, which is outside the list, and rotation 25 gives 19. The caller treats any
        /// negative index as not held.
        /// </summary>
        int RotationCntToLimitIndex(int rotationcnt)
        {
            if (RotationCnt == 0) return -1;
            return rotationcnt - 1 - (RotationCnt - mLimitList.Count);
        }
        /// <summary>
        /// Inverse of RotationCntToLimitIndex. With RotationCnt 25 and 20 cells, index 19 gives 25
        /// and index -1 gives 5; with RotationCnt 0 it gives 0.
        /// </summary>
        int LimitIndexToRotationCnt(int index)
        {
            if (RotationCnt == 0) return 0;
            return RotationCnt - mLimitList.Count + index + 1;
        }

        #endregion
        #region TouchFilmInfoChanged------------------------
        /// <summary>
        /// Queues a time whose film-info notification is wanted, then tries to resolve the queue;
        /// nothing is queued while no handler is attached.
        /// </summary>
        public void TouchFilmInfoChanged(DateTime dt)
        {
            if (FilmInfoChangedEvent == null) return;

            mdtFilmInfoChangedEventList.Add(dt);
            TouchFilmInfoChanged();
        }

        /// <summary>
        /// Resolves queued times in order through GetFuture. A result of 1 means roll data does not
        /// yet reach FilmLength past that time, so the queue is kept for the next call from
        /// update_roll.
        /// </summary>
        public void TouchFilmInfoChanged()
        {
            if (FilmInfoChangedEvent == null) return;
            while (mdtFilmInfoChangedEventList.Count > 0)
            {
                DateTime dt = mdtFilmInfoChangedEventList.First();
                DateTime dt_future;
                int ret = GetFuture(dt, out dt_future);
                if (ret == 1)
                {
                    return;
                }
                else if (ret == 0)
                {
                    // A resolved time drops the whole queue and raises one event with the future
                    // time of the oldest request, so later requests are folded into it.
                    mdtFilmInfoChangedEventList.Clear();
                    FilmInfoChangedEvent(this, new FilmInfoChangedEventArgs(dt_future));
                }
                else
                {
                    // Result -1 means the position fell before the first roll step; that request
                    // is dropped, and the event is raised with its extrapolated time only if it
                    // was the last one queued.
                    mdtFilmInfoChangedEventList.RemoveAt(0);
                    if (mdtFilmInfoChangedEventList.Count == 0)
                    {
                        FilmInfoChangedEvent(this, new FilmInfoChangedEventArgs(dt_future));
                    }
                }
            }
        }
        /// <summary>
        /// Pending request times, oldest first.
        /// </summary>
        public List<DateTime> mdtFilmInfoChangedEventList = new List<DateTime>();

        private double rangle = 350;

        #endregion

        /// <summary>
        /// Property handler is attached at the end, so the assignments here do not trigger the
        /// follow-up recalculations it performs.
        /// </summary>
        public BlowingDetect()
        {
            RAngle = 337;
            DefaultRPeriod = TimeSpan.FromMinutes(8);
            RenZiJiaPeriod = DefaultRPeriod;
            AccDecTime = TimeSpan.FromSeconds(1);
            LimitSignTime = TimeSpan.FromSeconds(4);
            SignType = BlowingSignType.Short;
            IsSign0Double = false;
            IsSign1Double = false;
            RollPerimeter = 314;
            FilmLength = 25;

            // Computed here directly because the handler that keeps SwapCoolTime in step is not
            // attached yet.
            SwapCoolTime = LimitSignTime - AccDecTime - AccDecTime;

            Angle = 0;
            Direction = Misc.DIRECTION.POSITIVE;
            FilmVelocity = 0;

            // Sizes given to the RLists: 4000 roll pulses, 20 switch cells and 30 raw switch
            // edges.
            mRollList = new RList<RollCell>(4000);
            mLimitList = new RList<LimitCell>(20);
            mSignList = new RList<SignData>(30);

            LastLimitNo = -1;//无
            RotationCnt = 0;

            // Sets mDefaultTime to now and resets speed, swing time and LimitSignTime; ClearEvent
            // has no subscriber yet.
            Clear();


            PropertyChanged += new PropertyChangedEventHandler(RenZiJiaAndFilmPositionDetect_PropertyChanged);
        }

        /// <summary>
        /// Replaces each out-of-range parameter with a fixed value and leaves in-range ones alone;
        /// e.g. DefaultRPeriod of 20 minutes becomes 5.8 minutes. AccDecTime and LimitSignTime have
        /// only upper limits.
        /// </summary>
        public void CheckParamErr()
        {
            if (RAngle < 100 || RAngle > 360)
            {
                RAngle = 350;
            }
            if (DefaultRPeriod.TotalMinutes < 4 || DefaultRPeriod.TotalMinutes > 18)
            {
                DefaultRPeriod = TimeSpan.FromMinutes(5.8);
            }
            if (FilmLength < 0.0 || FilmLength > 100)
            {
                FilmLength = 25;
            }
            if (RollPerimeter < 100 || RollPerimeter > 1000)
            {
                RollPerimeter = 314;
            }
            if (AccDecTime.TotalMilliseconds > 5000)
            {
                AccDecTime = TimeSpan.FromSeconds(1);
            }
            if (LimitSignTime.TotalSeconds > 30)
            {
                LimitSignTime = TimeSpan.FromSeconds(4);
            }
        }

        /// <summary>
        /// Keeps derived values in step: film length or perimeter changes re-announce from three
        /// cells back, a new swing time from one cell back, and a new DefaultRPeriod resets
        /// RenZiJiaPeriod, which in turn triggers the one-cell re-announcement.
        /// </summary>
        void RenZiJiaAndFilmPositionDetect_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FilmLength" || e.PropertyName == "RollPerimeter")
            {
                TouchFilmInfoChanged_lastLimit(3);
            }
            else if (e.PropertyName == "RenZiJiaPeriod")
            {
                TouchFilmInfoChanged_lastLimit(1);
            }
            else if (e.PropertyName == "LimitSignTime" || e.PropertyName == "AccDecTime")
            {
                SwapCoolTime = LimitSignTime - AccDecTime - AccDecTime;

            }
            else if (e.PropertyName == "DefaultRPeriod")
            {
                RenZiJiaPeriod = DefaultRPeriod;
            }
        }

        /// <summary>
        /// Re-announces film info from the begin of the cell last_cnt+1 places from the end. With 5
        /// cells and last_cnt 3 the index is 1; with 2 cells last_cnt is cut to 2, the index is -1,
        /// and mDefaultTime is used; index 0 also falls back to mDefaultTime.
        /// </summary>
        void TouchFilmInfoChanged_lastLimit(int last_cnt)
        {
            if (mLimitList.Count < last_cnt)
            {
                last_cnt = mLimitList.Count;
            }
            int index = mLimitList.Count - last_cnt - 1;
            if (index <= 0)
            {
                TouchFilmInfoChanged(mDefaultTime);
            }
            else
            {
                TouchFilmInfoChanged(mLimitList[index].dt_begin);
            }
        }

        #region Init
        /// <summary>
        /// Wires the input status event to the switch and roll handlers and registers OnPoll as a
        /// tick callback of PollModule.
        /// </summary>
        public void Init(BriveNia.IQuaviVo quavivo)
        {
            quavivo.IStatusChangedEvent += quavivo_IStatusChangedEvent;

            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.TICK, OnPoll);
        }
        #region 激波器-------------------------
        /// <summary>
        /// Turns one status-change event into a switch edge. Only one switch is taken per event,
        /// switch 0 first, so when both bits change together switch 1's edge is not recorded.
        /// </summary>
        void update_limit(BriveNia.IStatusChangedEventArgs e)
        {
            bool bok = false;
            DateTime dt = e.Time;
            int no = -1;
            bool status = false;
            if (MyBase.CHECKBIT(e.IChanged, Limit0_bit - 1))
            {
                bok = true;
                no = 0;
                // An edge counts as rising (status true) when the changed bit reads 0 in the new
                // status.
                if (!MyBase.CHECKBIT(e.IStatus, Limit0_bit - 1))
                {
                    status = true;//上升
                }
            }
            else if (MyBase.CHECKBIT(e.IChanged, Limit1_bit - 1))
            {
                bok = true;
                no = 1;
                if (!MyBase.CHECKBIT(e.IStatus, Limit1_bit - 1))
                {
                    status = true;//上升
                }
            }

            if (!bok) return;

            // Every accepted edge is logged raw in mSignList, before any filtering.
            mSignList.RAdd(new SignData() { No = no, Time = dt, On = status });
            FirstSignBM = mSignList.Index2No(0);
            LastSignBM = mSignList.GetLastNo();
            // With filtering on, the edge waits in the sensor's buffer and PopSign for that sensor
            // is registered with PollModule for SIGN_DELAY_MS later.
            if (IsSignFilter)
            {
                if (no == 0)
                {
                    mSign0ListNoJudge.Add(mSignList.Last());
                    PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.TICK,
                        delegate
                        {
                            PopSign(0);
                        }, TimeSpan.FromMilliseconds(SIGN_DELAY_MS), true, false, this, MARKNO_DELAY0, true);
                }
                else
                {
                    mSign1ListNoJudge.Add(mSignList.Last());
                    PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.TICK,
                        delegate
                        {
                            PopSign(1);
                        }, TimeSpan.FromMilliseconds(SIGN_DELAY_MS), true, false, this, MARKNO_DELAY1, true);
                }
            }
            else {
                update_limit(dt, no, status);
            }
        }
        //NoJudge中过滤，只记录150ms的上升一个信号或下降一个信号
        List<SignData> mSign0ListNoJudge = new List<SignData>();
        List<SignData> mSign1ListNoJudge = new List<SignData>();
        const int SIGN_DELAY_MS = 150;
        /// <summary>
        /// Collapses the edges buffered during the delay into at most two. One edge passes as is.
        /// Several edges whose first and last have the same state give only the first. First and
        /// last with different states pass both only if they lie at least 150 ms apart; e.g. a rise
        /// at 0 ms and a fall at 80 ms are both dropped as a glitch.
        /// </summary>
        void PopSign(int no)
        {
            List<SignData> datas;
            if (no == 0) datas = mSign0ListNoJudge;
            else datas = mSign1ListNoJudge;
            if (datas.Count() == 0)
            {
                datas.Clear();
            }
            else if (datas.Count() == 1)
            {
                update_limit(datas.First());
            }
            else
            {
                SignData s = datas.First();
                SignData e = datas.Last();
                if (s.On == e.On)
                {
                    update_limit(s);
                }
                else
                {
                    if (e.Time - s.Time >= TimeSpan.FromMilliseconds(SIGN_DELAY_MS))
                    {
                        update_limit(s);
                        update_limit(e);
                    }
                }
            }

            // The buffer is emptied on every path so the next delay window starts fresh.
            datas.Clear();
        }
        void update_limit(SignData s)
        {
            update_limit(s.Time, s.No, s.On);
        }
        /// <summary>
        /// Applies one switch edge to mLimitList through the mode-specific state machine, then
        /// updates the swing statistics from the newest cell.
        /// </summary>
        void update_limit(DateTime dt, int no, bool status)
        {
            LastLimitNo = no;

            switch (SignType)
            {
                case BlowingSignType.Short:
                    update_limit_short(dt, no, status);
                    break;
                default:
                    update_limit_long(dt, no, status);
                    break;
            }

            if (mLimitList.Count() > 0)
            {
                LimitCell l = mLimitList.Last();
                // Only this assignment depends on dt_end being set; the braced block below runs
                // whether the newest cell is closed or open.
                if (l.dt_end != DateTime.MinValue)
                    LimitSignTime = l.dt_end - l.dt_begin;
                {
                    // The edge opened the newest cell, so a new rotation starts here.
                    if (dt == l.dt_begin)
                    {
                        ++RotationCnt;

                        if (mLimitList.Count > 1)
                        {
                            DateTime dt0 = mLimitList[mLimitList.Count - 1].dt_begin;
                            DateTime dt1 = mLimitList[mLimitList.Count - 2].dt_end;
                            // Free swing time is the gap from the end of the previous cell to the
                            // begin of the new one; the previous end is then announced as a
                            // film-info time.
                            RenZiJiaPeriod = dt0 - dt1;

                            TouchFilmInfoChanged(dt1);
                        }
                        else if (mLimitList.Count == 1)
                        {
                            DateTime dt0 = mLimitList[mLimitList.Count - 1].dt_begin;

                            // With only one cell there is no previous end, so one is synthesized
                            // one swing period before the new cell.
                            mDefaultTime = dt0 - RenZiJiaPeriod;

                            TouchFilmInfoChanged(mDefaultTime);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Edge state machine for short switch signals. A single signal is rise then fall (begin,
        /// end); a double signal is rise, fall, rise (begin, mid, end). Sequences that fit neither
        /// restart or clear the list so no cell spans inconsistent edges.
        /// </summary>
        void update_limit_short(DateTime dt, int no, bool status)
        {
            if (status)
            {
                if (mLimitList.Count > 0)
                {
                    LimitCell l = mLimitList.Last();
                    // Rising edge on the same switch as the newest cell.
                    if (l.no == no)
                    {
                        // A double cell is closed by its second rise.
                        if (l.isDouble)
                        {
                            l.dt_end = dt;

                            LimitSignTime = l.dt_end - l.dt_begin;

                        }
                        else
                        {
                            // A second rise without a fall in between: the list restarts from this
                            // edge.
                            if (l.dt_end == DateTime.MinValue)
                            {
                                mLimitList.Clear();
                                mLimitList.RAdd(
                                       new LimitCell()
                                       {
                                           dt_begin = dt,
                                           no = no,
                                           isDouble = (no == 0 ? IsSign0Double : IsSign1Double),
                                       }
                                       );
                            }
                            else
                            {
                                // A new rise within 30 s after a single cell ended turns that cell
                                // into a double one: the old end becomes the mid and this rise the
                                // end, and the sensor is remembered as double.
                                if (dt - l.dt_end < TimeSpan.FromSeconds(30))
                                {
                                    l.isDouble = true;
                                    if (l.no == 0) IsSign0Double = l.isDouble;
                                    else IsSign1Double = l.isDouble;
                                    l.dt_mid = l.dt_end;
                                    l.dt_end = dt;
                                }
                                else
                                {
                                    mLimitList.Clear();
                                    mLimitList.RAdd(
                                       new LimitCell()
                                       {
                                           dt_begin = dt,
                                           no = no,
                                           isDouble = (no == 0 ? IsSign0Double : IsSign1Double),
                                       }
                                       );
                                }
                            }

                        }
                    }
                    else
                    {
                        // Rising edge on the other switch while the newest cell is still open.
                        if (l.dt_end == DateTime.MinValue)
                        {
                            if (l.isDouble)
                            {
                                // An open double cell that already has its mid is treated as
                                // single, ending at its mid; no cell is added for this edge.
                                if (l.dt_mid != DateTime.MinValue)
                                {
                                    l.isDouble = false;
                                    if (l.no == 0) IsSign0Double = l.isDouble;
                                    else IsSign1Double = l.isDouble;
                                    l.dt_end = l.dt_mid;
                                    l.dt_mid = DateTime.MinValue;
                                }
                                else
                                {
                                    mLimitList.Clear();
                                    mLimitList.RAdd(
                                       new LimitCell()
                                       {
                                           dt_begin = dt,
                                           no = no,
                                           isDouble = (no == 0 ? IsSign0Double : IsSign1Double),
                                       }
                                       );
                                }
                            }
                            else
                            {
                                mLimitList.Clear();
                                mLimitList.RAdd(
                                   new LimitCell()
                                   {
                                       dt_begin = dt,
                                       no = no,
                                       isDouble = (no == 0 ? IsSign0Double : IsSign1Double),
                                   }
                                   );
                            }

                        }
                        else
                        {
                            // Newest cell closed and the other switch rises: the normal
                            // alternation, appended as a new cell.
                            mLimitList.RAdd(
                           new LimitCell()
                           {
                               dt_begin = dt,
                               no = no,
                               isDouble = (no == 0 ? IsSign0Double : IsSign1Double),
                           }
                           );
                        }

                    }
                }
                else
                {
                    // First edge after an empty list opens the first cell.
                    mLimitList.RAdd(
                       new LimitCell()
                       {
                           dt_begin = dt,
                           no = no,
                           isDouble = (no == 0 ? IsSign0Double : IsSign1Double),
                       }
                       );
                }

            }
            else
            {
                // Falling edges; with an empty list they are ignored.
                if (mLimitList.Count > 0)
                {
                    LimitCell l = mLimitList.Last();
                    if (l.no == no)
                    {
                        if (l.isDouble)
                        {
                            // First fall of a double cell marks its mid.
                            if (l.dt_mid == DateTime.MinValue)
                            {
                                l.dt_mid = dt;
                            }
                            else
                            {
                                // A further fall in an open double cell that already has a mid
                                // breaks the pattern and clears the list.
                                if (l.dt_end == DateTime.MinValue)
                                {
                                    mLimitList.Clear();
                                }
                            }
                        }
                        else
                        {
                            // The fall that closes a single cell.
                            if (l.dt_end == DateTime.MinValue)//ddts(2,5,dt_mid,dt)
                            {
                                l.dt_end = dt;
                            }
                            else//dts
                            {
                                mLimitList.Clear();
                            }

                        }
                    }
                    else
                    {
                        // A fall from the other switch does not fit any cell and clears the list.
                        mLimitList.Clear();
                    }
                }
            }
        }
        /// <summary>
        /// Long mode uses only rising edges and closes each cell at once with the assumed duration
        /// LimitSignTime. A rise from the same switch as the newest cell clears the list first,
        /// since the switches must alternate.
        /// </summary>
        void update_limit_long(DateTime dt, int no, bool status)
        {
            if (status)
            {
                if (mLimitList.Count > 0)
                {
                    LimitCell l = mLimitList.Last();
                    if (l.no == no)
                        mLimitList.Clear();
                }
                mLimitList.RAdd(new LimitCell()
                {
                    no = no,
                    dt_begin = dt,
                    dt_end = dt + LimitSignTime
                });
            }
        }
        #endregion
        #region 牵引轮-------------------------
        /// <summary>
        /// Turns roll sensor edges into pulse timestamps and a film speed, and repairs single or
        /// double missed pulses at speed.
        /// </summary>
        void update_roll(BriveNia.IStatusChangedEventArgs e)
        {
            bool bok = false;
            DateTime dt = e.Time;
            bool status = false;
            // Roll_bit is 1-based, like the limit bits.
            if (MyBase.CHECKBIT(e.IChanged, Roll_bit - 1))
            {
                bok = true;
                if (!MyBase.CHECKBIT(e.IStatus, Roll_bit - 1))//上升
                {
                    status = true;
                }
            }
            if (!bok)
            {
                return;
            }

            DateTime dt_mid;
            // Update reports a complete pulse and its midpoint only once the falling edge (and any
            // second pulse) is seen.
            if (mbcRoll.Update(dt, status, out dt_mid))
            {
                mRollList.RAdd(new RollCell() { dt = dt_mid });

                if (mRollList.Count > 1)
                {
                    DateTime dt0 = mRollList[mRollList.Count - 1].dt;
                    DateTime dt1 = mRollList[mRollList.Count - 2].dt;
                    TimeSpan d = dt0 - dt1;
                    // Speed in m/min from the last interval; e.g. 314 mm in 2 s gives 0.314 /
                    // (2/60) = 9.42 m/min.
                    FilmVelocity = RollPerimeter / 1000.0 / d.TotalMinutes;

                    // With more than 100 cells, 100 intervals of RollPerimeter mm are
                    // RollPerimeter/10 metres, giving an average speed; velocity1 is the speed of
                    // the interval before the newest.
                    if (mRollList.Count > 100)
                    {
                        DateTime laterdt0 = mRollList[mRollList.Count - 101].dt;
                        TimeSpan latet = dt0 - laterdt0;
                        double velocity0 = (RollPerimeter / 10.0) / latet.TotalMinutes;

                        DateTime dt2 = mRollList[mRollList.Count - 3].dt;
                        TimeSpan d2 = dt1 - dt2;
                        double velocity1 = (RollPerimeter / 1000.0) / d2.TotalMinutes;

                        if (FilmVelocity > 10)//大于10m/分
                        {
                            // Above 10 m/min, a newest speed more than 10% off the average is
                            // checked for missed pulses. At 30 m/min with 314 mm, one missed pulse
                            // makes the newest interval 1.256 s, so FilmVelocity reads 15 and
                            // velocity1 reads 30, twice as much within 0.3.
                            if (Math.Abs(velocity0 - FilmVelocity) / FilmVelocity > 0.1)//发生跳变
                            {
                                if (Math.Abs(velocity1 - FilmVelocity * 2) < 0.3)//少采一个
                                {

                                    TimeSpan d3 = TimeSpan.FromTicks((dt0 - dt1).Ticks / 2);
                                    // Inserts the missing midpoint between the two newest pulses,
                                    // before the newest cell, so later positions count the right
                                    // number of perimeters; FilmVelocity keeps its value from
                                    // above.
                                    mRollList.Insert(mRollList.Count - 1, new RollCell() { dt = dt1 + d3 });
                                }
                                else if (Math.Abs(velocity1 - FilmVelocity * 3) < 0.3)//少采两个
                                {
                                    // Two missed pulses: the newest interval is split in three and
                                    // two cells are inserted.
                                    TimeSpan d3 = TimeSpan.FromTicks((dt0 - dt1).Ticks / 3);
                                    mRollList.Insert(mRollList.Count - 1, new RollCell() { dt = dt1 + d3 });

                                    mRollList.Insert(mRollList.Count - 1, new RollCell() { dt = dt1 + d3 + d3 });
                                }
                                else//都不是
                                {
                                }
                            }
                        }
                    }

                }
                // New roll data may let queued film-info requests resolve.
                TouchFilmInfoChanged();
            }
        }


        #endregion
        /// <summary>
        /// Both handlers see every event; each returns early when its bits did not change.
        /// </summary>
        void quavivo_IStatusChangedEvent(object sender, BriveNia.IStatusChangedEventArgs e)
        {
            update_limit(e);
            update_roll(e);
        }
        #endregion

        #region 算法--------------------------
        /// <summary>
        /// Tick handler: ages an undecided double signal, updates PastTime, Angle and Direction for
        /// the current time, and clears all history when switch or roll signals stop.
        /// </summary>
        void OnPoll()
        {
            DateTime now = DateTime.Now;
            //不用判断时间是否倒流，不影响本函数的正常计算

            DateTime dt;
            //计算pasttime
            if (mLimitList.Count > 0)
            {
                LimitCell l = mLimitList.Last();
                // An open double cell with no second rise 30 s after its begin is taken as a
                // single signal ending at its mid, and the sensor is remembered as single.
                if (l.isDouble)
                {
                    if (l.dt_end == DateTime.MinValue)
                    {
                        if (now - l.dt_begin > TimeSpan.FromSeconds(30))//判成单信号
                        {
                            l.isDouble = false;

                            if (l.no == 0) IsSign0Double = l.isDouble;
                            else IsSign1Double = l.isDouble;

                            l.dt_end = l.dt_mid;
                            l.dt_mid = DateTime.MinValue;
                        }
                    }
                }
                if (l.dt_end != DateTime.MinValue)
                    dt = l.dt_end;
                else
                    dt = l.dt_begin;
            }
            else
            {
                dt = mDefaultTime;
            }
            // After 16 minutes without a switch edge the history is dropped.
            PastTime = now - dt;
            if (PastTime > TimeSpan.FromMinutes(16))
            {
                Clear();
            }

            //计算角度
            double angle1;
            Misc.DIRECTION direction;
            int rotation;
            bool incv;
            // modifyparam false: late signals hold the angle at the end of the expected swing
            // instead of stretching RenZiJiaPeriod or LimitSignTime.
            LimitListSearch(now, false, out angle1, out direction, out rotation, out incv);
            Angle = angle1;
            Direction = direction;

            //计算膜速
            if (mRollList.Count > 0)
            {
                dt = mRollList[mRollList.Count - 1].dt;
                // No roll pulse for over a minute also clears the switch history, since Clear
                // resets all lists.
                if ((now - dt).TotalMinutes > 1)
                {
                    Clear();
                }
            }
            if (mRollList.Count > 1)
            {
                DateTime dt1 = mRollList[mRollList.Count - 1].dt;
                DateTime dt0 = mRollList[mRollList.Count - 2].dt;
                TimeSpan d1 = dt1 - dt0;
                TimeSpan d2 = now - dt1;
                // When the wait since the last pulse exceeds twice the last interval, the speed is
                // lowered as if a pulse came now; e.g. 314 mm and 6 s waiting give 3.14 m/min,
                // falling further each tick.
                if (d2 > d1 + d1)
                {
                    FilmVelocity = RollPerimeter / 1000.0 / d2.TotalMinutes;
                }
            }
        }

        /// <summary>
        /// Resets detector and list state and the time-based parameters, then raises ClearEvent;
        /// mSignList, RotationCnt and the persisted parameters other than LimitSignTime are kept.
        /// </summary>
        public void Clear()
        {
            mbcRoll.Clear();
            mLimitList.Clear();
            mRollList.Clear();

            mDefaultTime = System.DateTime.Now;
            FilmVelocity = 0;
            RenZiJiaPeriod = DefaultRPeriod;
            LimitSignTime = TimeSpan.FromSeconds(4);

            if (ClearEvent != null)
            {
                ClearEvent(this);
            }
        }

        //获取某个转动周期的膜跨越传感器的时间
        public enum GetLimitTimeResult
        {
            OK,
            NOEXIST,
            ISFURTURE,
        }
        /// <summary>
        /// Gives the time when the film at the switch edge for the given rotation has moved
        /// filmlength metres on. NOEXIST means the rotation is not held in the list.
        /// </summary>
        public GetLimitTimeResult GetLimitTime(int rotationcnt, double filmlength, out DateTime timeOfFilmLength)
        {
            timeOfFilmLength = DateTime.MinValue;
            int listidx = RotationCntToLimitIndex(rotationcnt);
            if (listidx < 0) return GetLimitTimeResult.NOEXIST;
            // ISFURTURE covers both a rotation newer than the list and a film position that roll
            // data does not reach yet; a time extrapolated before the first roll step still counts
            // as OK.
            if (listidx >= mLimitList.Count) return GetLimitTimeResult.ISFURTURE;
            DateTime dt = mLimitList[listidx].dt_begin;
            int ret = GetFuture(dt, filmlength, out timeOfFilmLength);
            if (ret == 1) return GetLimitTimeResult.ISFURTURE;
            return GetLimitTimeResult.OK;
        }
        /// <summary>
        /// Uses the configured FilmLength.
        /// </summary>
        public GetLimitTimeResult GetLimitTime(int rotationcnt, out DateTime timeOfFilmLength)
        {
            return GetLimitTime(rotationcnt, FilmLength, out timeOfFilmLength);
        }
        //根据当时的膜位置和膜宽往前推filmlen计算膜位置0和膜位置1
        public class FilmInfo
        {
            /// <summary>
            /// angle1 and angle2 are the positions of a point and of its mirror across the swing,
            /// in [0, 360); filmVelocity is the speed at the earlier time, and inCV is false while
            /// that time falls inside a switch passage.
            /// </summary>
            public double angle1;
            public double angle2;
            public Misc.DIRECTION direction;
            public double filmVelocity;//膜速
            public int rotationCnt;
            public bool inCV;//匀速
        }
        /// <summary>
        /// Uses the configured FilmLength.
        /// </summary>
        public int GetFilmInfo(out FilmInfo filminfo, DateTime dt, double filmWidth, double filmPosH)
        {
            return GetFilmInfo(out filminfo, dt, filmWidth, filmPosH, FilmLength);
        }
        /// <summary>
        /// Locates where a point across the film was on the swing when it passed the sensor.
        /// Returns -1 with filminfo null for a position outside the width, 1 with filminfo null
        /// when roll data cannot place dt, and otherwise the GetAgo result, which is -1 for a time
        /// extrapolated before the first roll step.
        /// </summary>
        public int GetFilmInfo(out FilmInfo filminfo, DateTime dt, double filmWidth, double filmPosH, double filmLen)
        {
            filminfo = null;
            // The film width maps onto half a turn: width 1000 and position 250 give 45 degrees.
            double a = (filmPosH / filmWidth) * 180.0;
            if (a < 0.0 || a > 180.0)
            {
                return -1;
            }

            DateTime dt_fronttime;
            double velo;
            int ret = GetAgo(dt, filmLen, out dt_fronttime, out velo);
            if (ret == 1) return ret;

            double angle1, angle2;
            Misc.DIRECTION direction;
            int rotationCnt;
            bool inCV;
            // GetAngle calls LimitListSearch with modifyparam true, so this query can stretch
            // RenZiJiaPeriod or LimitSignTime and raise their change notifications.
            GetAngle(a, dt_fronttime, out angle1, out angle2, out direction, out rotationCnt, out inCV);

            filminfo = new FilmInfo() { angle1 = angle1, angle2 = angle2, filmVelocity = velo, direction = direction, rotationCnt = rotationCnt, inCV = inCV };
            return ret;
        }

        //获取前方的时间和速度
        int GetAgo(DateTime dt, out DateTime ago_dt, out double ago_velocity)
        {
            return GetAgo(dt, FilmLength, out ago_dt, out ago_velocity);
        }
        /// <summary>
        /// Finds the time and speed when the film now at the sensor at dt was filmlength metres
        /// earlier. dt must lie before the newest pulse with at least two pulses held; otherwise 1
        /// is returned. A dt before the first pulse extrapolates from interval 0.
        /// </summary>
        int GetAgo(DateTime dt, double filmlength, out DateTime ago_dt, out double ago_velocity)
        {
            ago_dt = DateTime.MinValue;
            ago_velocity = 0;

            //计算当时的膜位置
            int idx;
            int ret = RollList_FindIndex(dt, out idx);
            if (ret == 1)
            {
                return ret;
            }
            // With 314 mm per pulse, a FilmLength of 25 m steps back 25000 mm, about 79.6 pulses.
            double dis = RollList_GetPosition(idx, dt);

            //计算膜前方filmlength处的位置
            dis -= filmlength * 1000;

            //计算位置对应的时间
            ret = RollList_GetDateTime(out idx, dis, out ago_dt);

            //计算膜当时的速度
            ago_velocity = RollList_GetVelocity(idx);

            return ret;
        }

        //获取后方的时间
        int GetFuture(DateTime dt, out DateTime dt_future)
        {
            return GetFuture(dt, FilmLength, out dt_future);
        }
        /// <summary>
        /// Finds when the film at the sensor at dt will have moved filmlength metres on. Returns 1
        /// when dt is at or after the newest pulse or fewer than two pulses are held, since no
        /// position can be computed then.
        /// </summary>
        int GetFuture(DateTime dt, double filmlength, out DateTime dt_future)
        {
            dt_future = DateTime.MinValue;

            //计算当时的膜位置
            double dis;
            int idx;
            int ret = RollList_FindIndex(dt, out idx);
            // dt before the first held pulse: the position is extrapolated backward from interval
            // 0 and comes out negative.
            if (ret == -1)//之前
            {
                dis = RollList_GetPosition(0, dt);
            }
            else if (ret == 0)
            {
                dis = RollList_GetPosition(idx, dt);
            }
            else//之后
            {
                return ret;
            }

            //计算膜后方filmlength处的位置
            dis += filmlength * 1000;

            //计算位置对应的时间
            return RollList_GetDateTime(out idx, dis, out dt_future);

        }
        /// <summary>
        /// Linear swing between switches. With RAngle 337, an 8-minute gap and dt 2 minutes in, the
        /// fraction is 84.25 degrees; from switch 0 the angle is -168.5 + 84.25 = -84.25 going
        /// positive, from switch 1 it is 168.5 - 84.25 = 84.25 going negative.
        /// </summary>
        void LimitListCal_ConstantVelocity(DateTime dtEnd, DateTime dtStart, int noStart, DateTime dt, out double angle, out Misc.DIRECTION direction)
        {
            TimeSpan a = dt - dtStart;
            TimeSpan b = dtEnd - dtStart;
            angle = RAngle * a.Ticks / b.Ticks;
            if (noStart == 0)//开始传感器计数是0
            {
                angle = -RAngle / 2 + angle;
                direction = Misc.DIRECTION.POSITIVE;
            }
            else
            {
                angle = RAngle / 2 - angle;
                direction = Misc.DIRECTION.NEGATIVE;
            }
        }
        /// <summary>
        /// Models a switch passage as deceleration to rest, a pause and acceleration back, with the
        /// turnaround at the midpoint. Ro is the overshoot past the RAngle/2 mark; it keeps the
        /// angle continuous with the linear swing at both ends. dt outside the passage throws.
        /// </summary>
        void LimitListCal_SpeedChange(DateTime dtEnd, DateTime dtStart, int noStart, DateTime dt, TimeSpan renZiJiaPeriod, out double angle, out Misc.DIRECTION direction)
        {
            if ((dt < dtStart) || (dt > dtEnd))
            {
                throw new System.Exception("(dt<dtStart)|| (dt>dtEnd) dt=" + dt.ToString() + " dtStart=" + dtStart.ToString() + " dtEnd=" + dtEnd.ToString());
            }
            TimeSpan acc = AccDecTime;
            // A passage shorter than two AccDecTime spans uses half of it for each ramp.
            if ((dtEnd - dtStart) < (acc + acc)) acc = TimeSpan.FromTicks((dtEnd - dtStart).Ticks / 2);
            DateTime cvstart = dtStart + TimeSpan.FromTicks((dtEnd - dtStart).Ticks / 2);
            if (noStart == 0)//开始传感器计数是0
            {//开始->结束是负方向
                //dtMid = dtStart + (dtEnd-dtStart)/2
                if (dt < cvstart)
                    direction = Misc.DIRECTION.NEGATIVE;
                else
                    direction = Misc.DIRECTION.POSITIVE;
            }
            else
            {
                if (dt < cvstart)//left->-renzijiaperiod/2
                    direction = Misc.DIRECTION.POSITIVE;
                else
                    direction = Misc.DIRECTION.NEGATIVE;
            }


            //st,v [0,(T-2*acctime),T] radnian
            //s = (v0 + v1) / 2 * t;
            double Ro = 0.0;
            // Deceleration from v0 = RAngle / swing time; e.g. 337 degrees over 480 s gives 0.702
            // degrees/s, and 0.5 s into a 1 s ramp Ro = (0.702 + 0.351) / 2 * 0.5 = 0.263.
            if (dt < dtStart + acc)//isacc
            {
                TimeSpan dts = dt - dtStart;
                double v0 = RAngle / renZiJiaPeriod.TotalSeconds;
                double v1 = 0;
                double a = (v1 - v0) / acc.TotalSeconds;
                double vm = v0 + a * dts.TotalSeconds;
                Ro = (v0 + vm) / 2 * dts.TotalSeconds;
            }
            else if (dt < dtEnd - acc)//iscv
            {
                // At rest the overshoot is the full deceleration distance, v0 * acc / 2.
                double v0 = RAngle / renZiJiaPeriod.TotalSeconds;
                double v1 = 0;
                double a = (v1 - v0) / acc.TotalSeconds;
                Ro = (v0 + v1) / 2 * acc.TotalSeconds;
            }
            else//isdec
            {
                // Acceleration mirrors deceleration using the time left until dtEnd.
                TimeSpan dts = dtEnd - dt;
                double v0 = 0;
                double v1 = RAngle / renZiJiaPeriod.TotalSeconds;
                double a = (v1 - v0) / acc.TotalSeconds;
                double vm = v1 - a * dts.TotalSeconds;
                Ro = (v1 + vm) / 2 * dts.TotalSeconds;
            }
            // Switch 0 overshoots below -RAngle/2 and switch 1 above +RAngle/2.
            if (noStart == 0)
                angle = -RAngle / 2 - Ro;
            else
                angle = RAngle / 2 + Ro;
        }

        /// <summary>
        /// Maps a time to a swing angle by where it falls in the switch history. modifyparam true
        /// lets late signals stretch RenZiJiaPeriod or LimitSignTime; false clamps the time
        /// instead, so the angle stops at the expected end.
        /// </summary>
        void LimitListSearch(DateTime dt, bool modifyparam, out double angle, out Misc.DIRECTION direction, out int rotationCnt, out bool inCV)
        {
            int i;
            switch (LimitList_FindIndex(dt, out i))
            {
                // After the newest closed cell, or with no cells, where the swing is still heading
                // for the next switch. A dt earlier than mDefaultTime moves mDefaultTime to 10 s
                // before dt.
                case ListFindIndexResult.Future://无信号的余请
                    //判断是否太早
                    if (dt < mDefaultTime) mDefaultTime = dt - TimeSpan.FromSeconds(10);


                    DateTime dtStart;
                    DateTime dtEnd;
                    int noStart;
                    if (mLimitList.Count == 0)
                    {
                        dtStart = mDefaultTime;
                        noStart = 0;
                    }
                    else
                    {
                        dtStart = mLimitList[i].dt_end;
                        noStart = mLimitList[i].no;
                    }
                    rotationCnt = LimitIndexToRotationCnt(i);

                    // Next switch is overdue. E.g. with an 8-minute period and dt 9 minutes after
                    // dtStart, modifyparam true sets the period to 9 minutes 10 s.
                    if (dt > (dtStart + RenZiJiaPeriod))
                    {
                        if (modifyparam)
                        {
                            RenZiJiaPeriod = dt - dtStart + TimeSpan.FromSeconds(10);
                        }
                        else
                        {
                            // Clamping dt to dtEnd keeps the angle at the far end of the swing.
                            dt = dtStart + RenZiJiaPeriod;
                        }
                    }

                    //等下一个激波器
                    dtEnd = dtStart + RenZiJiaPeriod;
                    inCV = true;
                    LimitListCal_ConstantVelocity(dtEnd, dtStart, noStart, dt, out angle, out direction);
                    break;
                // Between two closed cells the real swing time between them is known and used.
                case ListFindIndexResult.BetweenCells:
                    dtStart = mLimitList[i].dt_end;
                    dtEnd = mLimitList[i + 1].dt_begin;
                    noStart = mLimitList[i].no;
                    rotationCnt = LimitIndexToRotationCnt(i);
                    inCV = true;
                    LimitListCal_ConstantVelocity(dtEnd, dtStart, noStart, dt, out angle, out direction);
                    break;
                // Before the first cell the swing comes from the other switch, starting at
                // mDefaultTime; the rotation number is the one before the oldest held cell.
                case ListFindIndexResult.Past://在开始之前
                    if (mLimitList[0].no == 0) noStart = 1;
                    else noStart = 0;
                    dtStart = mDefaultTime;
                    dtEnd = mLimitList[0].dt_begin;
                    rotationCnt = LimitIndexToRotationCnt(-1);
                    inCV = true;
                    LimitListCal_ConstantVelocity(dtEnd, dtStart, noStart, dt, out angle, out direction);
                    break;
                // Inside a closed cell the rotation number still belongs to the previous rotation
                // until the cell's midpoint.
                case ListFindIndexResult.InCell:
                    dtStart = mLimitList[i].dt_begin;
                    dtEnd = mLimitList[i].dt_end;
                    noStart = mLimitList[i].no;
                    rotationCnt = LimitIndexToRotationCnt(i);
                    if (dt < dtStart + TimeSpan.FromTicks((dtEnd - dtStart).Ticks / 2))
                    {
                        rotationCnt = rotationCnt - 1;
                    }
                    TimeSpan renZiJiaPeriod;
                    // Swing time feeding the ramp speed comes from the gap before this cell, or
                    // from mDefaultTime for the first held cell.
                    if (i >= 1)
                    {
                        renZiJiaPeriod = mLimitList[i].dt_begin - mLimitList[i - 1].dt_end;
                    }
                    else
                    {
                        renZiJiaPeriod = mLimitList[i].dt_begin - mDefaultTime;
                    }
                    inCV = false;
                    LimitListCal_SpeedChange(dtEnd, dtStart, noStart, dt, renZiJiaPeriod, out angle, out direction);
                    break;

                // MaybeInCell: an open cell, assumed to last LimitSignTime.
                default:
                    dtStart = mLimitList[i].dt_begin;
                    dtEnd = dtStart + LimitSignTime;
                    // dt past the assumed end must be handled because LimitListCal_SpeedChange
                    // throws for dt after dtEnd. E.g. 7 s into a 4 s cell with modifyparam true
                    // sets LimitSignTime to 12 s.
                    if (dt > dtEnd)
                    {
                        if (modifyparam)
                        {
                            LimitSignTime = dt - dtStart + TimeSpan.FromSeconds(5);
                            dtEnd = dtStart + LimitSignTime;
                        }
                        else
                        {
                            dtEnd = dt;
                        }
                    }
                    noStart = mLimitList[i].no;
                    rotationCnt = LimitIndexToRotationCnt(i);
                    if (dt < dtStart + TimeSpan.FromTicks((dtEnd - dtStart).Ticks / 2))
                    {
                        rotationCnt = rotationCnt - 1;
                    }
                    TimeSpan r;
                    if (i >= 1)
                    {
                        r = mLimitList[i].dt_begin - mLimitList[i - 1].dt_end;
                    }
                    else
                    {
                        r = mLimitList[i].dt_begin - mDefaultTime;
                    }
                    inCV = false;
                    LimitListCal_SpeedChange(dtEnd, dtStart, noStart, dt, r, out angle, out direction);
                    break;
            }
        }
        #region RollList相关方法--------------------------
        /// <summary>
        /// Film position in mm at dt relative to cell 0, interpolated between cells idx and idx+1
        /// and extrapolated outside them. E.g. 314 mm, cells 3 and 4 one second apart, dt 0.25 s
        /// after cell 3: 942 + 78.5 = 1020.5.
        /// </summary>
        double RollList_GetPosition(int idx, DateTime dt)
        {
            DateTime nextrolldt = mRollList[idx + 1].dt;
            double nextrolldis = (idx + 1) * RollPerimeter;

            DateTime prevrolldt = mRollList[idx].dt;
            double prevrolldis = idx * RollPerimeter;

            return (nextrolldis - prevrolldis) * (dt - prevrolldt).Ticks / (nextrolldt - prevrolldt).Ticks + prevrolldis;
        }
        /// <summary>
        /// Speed in m/min over the interval starting at cell idx.
        /// </summary>
        double RollList_GetVelocity(int idx)
        {
            DateTime nextrolldt = mRollList[idx + 1].dt;
            DateTime prevrolldt = mRollList[idx].dt;
            return (RollPerimeter) / 1000.0 / nextrolldt.Subtract(prevrolldt).TotalMinutes;
        }
        /// <summary>
        /// Inverse of RollList_GetPosition: interpolates the time at which the film reached
        /// position mm within interval idx.
        /// </summary>
        DateTime RollList_GetDateTime(int idx, double position)
        {
            DateTime nextrolldt = mRollList[idx + 1].dt;
            double nextrolldis = (idx + 1) * RollPerimeter;

            DateTime prevrolldt = mRollList[idx].dt;
            double prevrolldis = idx * RollPerimeter;

            //  dt  (nextrolldt,position1)  (prevrolldt, position)
            return prevrolldt.Add(new TimeSpan((long)((nextrolldt - prevrolldt).Ticks * (position - prevrolldis) / (nextrolldis - prevrolldis))));

        }
        /// <summary>
        /// Finds the interval holding position and its time. Returns 1 with no time when the list
        /// is empty or the position is at or past the newest cell, 0 inside the list, and -1 for a
        /// position below one perimeter, taken from interval 0. Needs at least two cells; its
        /// callers return earlier otherwise.
        /// </summary>
        int RollList_GetDateTime(out int idx, double position, out DateTime dt)
        {
            idx = 0;
            dt = DateTime.MinValue;
            if (mRollList.Count == 0)
            {
                return 1;
            }

            for (int i = mRollList.Count - 1; i > 0; i--)
            {
                if (position >= i * RollPerimeter)
                {
                    idx = i;
                    if (i == mRollList.Count - 1) return 1;
                    dt = RollList_GetDateTime(i, position);
                    return 0;
                }
            }
            idx = 0;
            dt = RollList_GetDateTime(0, position);
            return -1;
        }

        /// <summary>
        /// 在MListRollTick中查找特定时间对应的索引
        /// 假设MListRollTick中按dt排列
        /// </summary>
        /// <param name="dt">特定时间</param>
        /// <param name="index">对应在MListRollTicks中位置的下标</param>
        /// <returns>-1 MListRollTick位置stime之前,0 MListRollTick位置stime之间,1 MListRollTick位置stime之后</returns>
        int RollList_FindIndex(DateTime dt, out int index)
        {
            index = 0;

            // Fewer than two pulses cannot bound any time, so the result is 1 (after).
            if (mRollList.Count <= 1) return 1;

            for (int i = mRollList.Count - 1; i >= 0; --i)
            {
                if (dt >= mRollList[i].dt)
                {
                    if (i == mRollList.Count - 1)
                    {
                        index = i;
                        return 1;
                    }
                    else
                    {
                        index = i;
                        return 0;
                    }
                }
            }

            return -1;
        }
        #endregion
        #region LimitList相关方法--------------------------
        /// <summary>
        /// MaybeInCell marks a cell whose end is not known yet.
        /// </summary>
        enum ListFindIndexResult
        {
            Future,
            InCell,
            MaybeInCell,
            BetweenCells,
            Past
        }
        /// <summary>
        /// Searches from the newest cell back for the latest one that began at or before dt; an
        /// empty list is Future with index 0.
        /// </summary>
        ListFindIndexResult LimitList_FindIndex(DateTime dt, out int index)
        {
            index = 0;
            if (mLimitList.Count <= 0) return ListFindIndexResult.Future;

            for (int i = mLimitList.Count - 1; i >= 0; --i)
            {
                LimitCell t = mLimitList[i];
                if (dt >= t.dt_begin)
                {
                    index = i;

                    if (t.dt_end == DateTime.MinValue)
                    {
                        return ListFindIndexResult.MaybeInCell;
                    }
                    if (dt <= mLimitList[i].dt_end)
                    {
                        return ListFindIndexResult.InCell;
                    }
                    // Past the end of the newest closed cell: the next switch has not arrived.
                    if (i == mLimitList.Count - 1)
                    {
                        return ListFindIndexResult.Future;
                    }
                    return ListFindIndexResult.BetweenCells;
                }
            }
            // dt precedes every held cell.
            return ListFindIndexResult.Past;
        }
        #endregion




        /// <summary>
        /// 获取膜头位置，实时的
        /// </summary>
        /// <param name="a">光栅尺的角度</param>
        /// <param name="angle0">计算出的膜头角度</param>
        /// <param name="angle1">计算出的另一个角度</param>
        /// <returns></returns>
        bool GetAngle(double a, DateTime dt, out double angle0, out double angle1, out Misc.DIRECTION direction, out int rotationCnt, out bool inCV)
        {
            angle0 = 0; angle1 = 0; direction = Misc.DIRECTION.POSITIVE; rotationCnt = 0; inCV = true;
            if (a > 180 || a < 0)
                return false;

            // b is the mirror of a, so the two angles describe both edges of the point across the
            // swing.
            double b = 360 - a;
            double rangle;
            // Both angles are shifted by the swing angle and wrapped once into [0, 360). E.g. a 45
            // and swing -84.25 give 320.75, and b 315 gives 230.75.
            LimitListSearch(dt, true, out rangle, out direction, out rotationCnt, out inCV);
            a += rangle;
            if (a >= 360) a -= 360;
            else if (a < 0) a += 360;

            b += rangle;
            if (b >= 360) b -= 360;
            else if (b < 0) b += 360;

            angle0 = a;
            angle1 = b;

            return true;
        }
        #endregion
        #region sign
        /// <summary>
        /// Calls the callback before returning, with the raw edge log and the numbers of its oldest
        /// and newest entries.
        /// </summary>
        public void GetSignList(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            GetSignListReponse result = new GetSignListReponse();
            result.lastbm = LastSignBM;
            result.firstbm = FirstSignBM;
            result.datas = mSignList;
            AsyncDelegate(AsyncState, result);
        }

        #endregion

        /// <summary>
        /// Persists the current parameters.
        /// </summary>
        public void Apply()
        {
            Save();
        }

        #region
        /// <summary>
        /// Raised from TouchFilmInfoChanged with the time at which film information became final.
        /// </summary>
        public delegate void FilmInfoChangedEventHandler(object sender, FilmInfoChangedEventArgs e);
        public event FilmInfoChangedEventHandler FilmInfoChangedEvent;
        public class FilmInfoChangedEventArgs : EventArgs
        {
            public FilmInfoChangedEventArgs(DateTime time)
            {
                Time = time;
            }
            public DateTime Time { get; set; }
        }
        #endregion

        #region ClearEvent
        /// <summary>
        /// Raised by Clear whenever the switch and roll history is dropped.
        /// </summary>
        public delegate void ClearEventHandler(object sender);
        public event ClearEventHandler ClearEvent;
        #endregion

        enum DTSTATUS
        {
            Future,
            Past,
            Normal,
            Swap
        }

        #region ICloneable
        /// <summary>
        /// Copies the histories and main parameters into a new detector that is not wired to inputs
        /// or polling. AccDecTime, LimitSignTime and IsSignFilter keep the constructor values, and
        /// mSignList starts empty.
        /// </summary>
        public BlowingDetect Clone()
        {
            BlowingDetect bd = new BlowingDetect();

            bd.mDefaultTime = this.mDefaultTime;

            foreach (RollCell c in mRollList)
            {
                bd.mRollList.Add(c.Clone());
            }
            foreach (LimitCell c in mLimitList)
            {
                bd.mLimitList.Add(c.Clone());
            }

            bd.RAngle = this.RAngle;
            bd.RollPerimeter = this.RollPerimeter;
            bd.RenZiJiaPeriod = this.RenZiJiaPeriod;
            bd.FilmLength = this.FilmLength;
            bd.RotationCnt = this.RotationCnt;

            bd.DefaultRPeriod = this.DefaultRPeriod;
            bd.RenZiJiaPeriod = this.RenZiJiaPeriod;

            bd.IsSign0Double = IsSign0Double;
            bd.IsSign1Double = IsSign1Double;
            bd.SignType = SignType;

            return bd;
        }
        #endregion

        #region IDispose
        /// <summary>
        /// Clears the state and raises ClearEvent.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }
        #endregion

        #region 牵引轮数据类----------------------------
        /// <summary>
        /// One roll pulse, stamped at the midpoint between its rising and falling edges.
        /// </summary>
        public class RollCell
        {
            public System.DateTime dt;

            public RollCell Clone()
            {
                RollCell r = new RollCell();
                r.dt = dt;
                return r;
            }
            public override string ToString()
            {
                return dt.ToString();
            }

        }
        #endregion
        #region 激波器数据类-------------------------------------
        /// <summary>
        /// One switch passage. dt_end is DateTime.MinValue while open; for a double signal dt_mid
        /// holds the fall between the two rises.
        /// </summary>
        public class LimitCell
        {
            public LimitCell Clone()
            {
                LimitCell c = new LimitCell();
                c.dt_begin = dt_begin;
                c.dt_end = dt_end;
                c.dt_mid = dt_mid;
                c.isDouble = isDouble;
                c.no = no;
                return c;
            }
            public override string ToString()
            {
                return no.ToString() + " " + (isDouble ? "D" : "S") + " (" + dt_begin.ToString() + "-" + dt_end.ToString() + ")";
            }
            public System.DateTime dt_begin = System.DateTime.MinValue;
            public System.DateTime dt_end = System.DateTime.MinValue;
            public int no = 0;
            public bool isDouble = false;
            public System.DateTime dt_mid = System.DateTime.MinValue;

        }
        //双层信号类-------------------------------------
        class IBitChanged
        {
            /// <summary>
            /// Pairs roll edges into pulses. With twice zero a pulse completes on its falling edge;
            /// otherwise it waits up to twice after the fall for a second pulse, and in every case
            /// reports the midpoint of the first rise and fall.
            /// </summary>
            enum STATE
            {
                WAIT_FOR_RISING_EDGE,
                WAIT_FOR_FALLING_EDGE,
                WAIT_FOR_TWICE_RISING_EDGE,
                WAIT_FOR_TWICE_FALLING_EDGE,
            }
            DateTime dt_rising = DateTime.MinValue;
            DateTime dt_falling = DateTime.MinValue;
            /// <summary>
            /// Window after a fall in which a second pulse is taken as part of the same one; zero
            /// disables it.
            /// </summary>
            public TimeSpan twice = TimeSpan.FromSeconds(0);//两次非均匀采样之间的差
            public TimeSpan ts;

            STATE state = STATE.WAIT_FOR_RISING_EDGE;
            public void Clear()
            {
                state = STATE.WAIT_FOR_RISING_EDGE;
            }
            /// <summary>
            /// Midpoint of the first rise and fall; ts keeps the half-width.
            /// </summary>
            DateTime GetMid()
            {
                long ticks = (dt_falling - dt_rising).Ticks / 2;
                ts = TimeSpan.FromTicks(ticks);
                return dt_rising + ts;
            }
            /// <summary>
            /// Returns true when a pulse completes, with its midpoint in dtmid; edges that do not
            /// fit the current state are ignored.
            /// </summary>
            public bool Update(DateTime dt, bool status, out DateTime dtmid)
            {
                dtmid = dt;
                switch (state)
                {
                    case STATE.WAIT_FOR_RISING_EDGE:
                        if (status)
                        {
                            dt_rising = dt;
                            state = STATE.WAIT_FOR_FALLING_EDGE;
                        }
                        break;
                    case STATE.WAIT_FOR_FALLING_EDGE:
                        if (!status)
                        {
                            dt_falling = dt;
                            if (twice.TotalSeconds == 0)
                            {
                                dtmid = GetMid();
                                state = STATE.WAIT_FOR_RISING_EDGE;
                                return true;
                            }
                            state = STATE.WAIT_FOR_TWICE_RISING_EDGE;
                        }
                        break;
                    case STATE.WAIT_FOR_TWICE_RISING_EDGE:
                        TimeSpan d = dt - dt_falling;
                        // An event later than the window completes the held pulse; that event is
                        // not itself taken as the next rising edge.
                        if (d > twice)
                        {
                            dtmid = GetMid();
                            state = STATE.WAIT_FOR_RISING_EDGE;
                            return true;
                        }
                        if (status)
                            state = STATE.WAIT_FOR_TWICE_FALLING_EDGE;
                        break;
                    case STATE.WAIT_FOR_TWICE_FALLING_EDGE:
                        if (!status)
                        {
                            dtmid = GetMid();
                            state = STATE.WAIT_FOR_RISING_EDGE;
                            return true;
                        }
                        break;
                }
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Also drives the internal handler attached in the constructor.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        /// <summary>
        /// Restores the properties named by GetSavePropertyNames from the XML file.
        /// </summary>
        public bool Load()
        {
            return SaveToXmlHepler.Load("blowingdetect.xml", this);
        }
        public void Save()
        {
            SaveToXmlHepler.Save("blowingdetect.xml", this);
        }
        /// <summary>
        /// These ten properties are persisted; measured values such as RenZiJiaPeriod, SwapCoolTime
        /// and the histories are not.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[] {
            "RAngle",
            "AccDecTime",
            "LimitSignTime",
            "FilmLength",
            "RollPerimeter", 
            "DefaultRPeriod" ,
            "IsSign0Double",
            "IsSign1Double",
            "SignType",
            "IsSignFilter" };
        }
    }
}
