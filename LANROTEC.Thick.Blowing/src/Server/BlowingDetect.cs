/*
 * Turns timed input edges from a status source into two things: the swing angle of a reversing
 * frame, and the travel of film measured by roll pulses. From these it answers which frame angle a
 * given point of film passed under. Edges on two limit inputs become LimitCell entries in
 * mLimitList, one per reversal. Edges on a roll input become RollCell timestamps in mRollList,
 * each one RollPerimeter millimetres of film further on. LimitListSearch interpolates the angle
 * between limit cells, the RollList helpers convert between time and film position, and
 * GetFilmInfo and GetLimitTime combine the two by shifting a time back or forward by FilmLength of
 * film. OnPoll, registered by Init, refreshes Angle, Direction and FilmVelocity, adds missing
 * limit cells and clears stale data, while the class listens to its own PropertyChanged
 * notifications to keep derived values and the queued FilmInfoChangedEvent in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Newtonsoft.Json;
using FObjBase;
using LANROTEC.Thick.Blowing.IService;
using Misc;
using BriveNia;

namespace LANROTEC.Thick.Blowing.Server
{
    public partial class BlowingDetect:
                                IBlowingDetect, INotifyPropertyChanged, ISaveToXml
    {
        /// <summary>
        /// Limit input 0; like Limit1_bit and Roll_bit it is reduced by 1 before every
        /// MyBase.CHECKBIT call, so bit 8 of the change and status masks is tested for it.
        /// </summary>
        const int Limit0_bit = 9;
        /// <summary>
        /// Limit input 1, tested at bit 9.
        /// </summary>
        const int Limit1_bit = 10;
        /// <summary>
        /// Roll pulse input, tested at bit 10 by update_roll.
        /// </summary>
        const int Roll_bit = 11;

        #region 参数

        /// <summary>
        /// 论子角（度），根据实际情况略微调整
        /// 此参数影响不大
        /// </summary>
        public double RAngle { get { return rangle; } set { if (rangle == value) return; rangle = value; NotifyPropertyChanged("RAngle"); } }
        /// <summary>
        /// The constructor overwrites this initializer with 337, and CheckParamErr resets RAngle to
        /// 350 when it leaves 100..360; the frame sweeps RAngle degrees between the two limits,
        /// from -RAngle/2 to +RAngle/2.
        /// </summary>
        double rangle = 350;

        /// <summary>
        /// 卷取机默认转速周期，用于防止异常情况下的计算
        /// </summary>
        public TimeSpan DefaultRPeriod { get { return defaultRPeriod; } set { if (defaultRPeriod == value) return; defaultRPeriod = value; NotifyPropertyChanged("DefaultRPeriod"); } }
        /// <summary>
        /// Fallback sweep time; Clear and every change of DefaultRPeriod copy it into
        /// RenZiJiaPeriod, the latter through the class's own PropertyChanged handler.
        /// </summary>
        TimeSpan defaultRPeriod;

        /// <summary>
        /// 当前论子转速周期
        /// </summary>
        public TimeSpan RenZiJiaPeriod { get { return renZiJiaPeriod; } set { if (renZiJiaPeriod == value) return; renZiJiaPeriod = value; NotifyPropertyChanged("RenZiJiaPeriod"); } }
        /// <summary>
        /// Measured time of one sweep between limit cells; update_param_for_limit sets it to the
        /// gap between a new cell's begin and the previous cell's end, and each change queues a
        /// film-info change through TouchFilmInfoChanged_lastLimit(1).
        /// </summary>
        TimeSpan renZiJiaPeriod;

        /// <summary>
        /// 论子转速加减速时间
        /// </summary>
        public TimeSpan AccDecTime { get { return accDecTime; } set { if (accDecTime == value) return; accDecTime = value; NotifyPropertyChanged("AccDecTime"); } }
        /// <summary>
        /// Ramp time used by LimitListCal_SpeedChange for the deceleration into and acceleration
        /// out of a reversal; CheckParamErr resets values above 5 s to 1 s.
        /// </summary>
        TimeSpan accDecTime;

        /// <summary>
        /// Short routes edges to update_limit_short, which pairs on and off edges; any other value
        /// routes them to update_limit_long, which uses on edges only.
        /// </summary>
        public BlowingSignType SignType { get { return signType; } set { if (signType == value) return; signType = value; NotifyPropertyChanged("SignType"); } }
        BlowingSignType signType = BlowingSignType.Short;

        /// <summary>
        /// Default isDouble for new cells on input 0; update_limit_short and OnPoll_checkDouble
        /// rewrite it when they detect or undo a double trigger, and it is persisted.
        /// </summary>
        public bool IsSign0Double { get { return isSign0Double; } set { if (isSign0Double == value) return; isSign0Double = value; NotifyPropertyChanged("IsSign0Double"); } }
        bool isSign0Double;

        /// <summary>
        /// Same as IsSign0Double, for input 1.
        /// </summary>
        public bool IsSign1Double { get { return isSign1Double; } set { if (isSign1Double == value) return; isSign1Double = value; NotifyPropertyChanged("IsSign1Double"); } }
        bool isSign1Double;

        /// <summary>
        /// 有无信号状态，限位时间
        /// </summary>
        public TimeSpan LimitSignTime { get { return limitSignTime; } set { if (limitSignTime == value) return; limitSignTime = value; NotifyPropertyChanged("LimitSignTime"); } }
        /// <summary>
        /// Width of a limit cell; long signals and open cells take their end as begin +
        /// LimitSignTime, update_param_for_limit rewrites it from each closed cell, and Clear
        /// resets it to 4 s.
        /// </summary>
        TimeSpan limitSignTime;

        /// <summary>
        /// 辊周长，单位毫米
        /// </summary>
        public double RollPerimeter { get { return rollPerimeter; } set { if (rollPerimeter == value) return; rollPerimeter = value; NotifyPropertyChanged("RollPerimeter"); } }
        /// <summary>
        /// Film advanced per roll pulse in millimetres; pulse i of mRollList sits at position i *
        /// RollPerimeter, so every position and velocity calculation scales with it.
        /// </summary>
        double rollPerimeter;

        /// <summary>
        /// 塑料膜到风口的长度，单位米
        /// </summary>
        public double FilmLength { get { return filmLength; } set { if (filmLength == value) return; filmLength = value; NotifyPropertyChanged("FilmLength"); } }
        /// <summary>
        /// Film distance in metres used to shift positions; GetAgo and GetFuture move by FilmLength
        /// * 1000 mm, e.g. 25 m is 25000 mm, about 79.6 pulses at 314 mm.
        /// </summary>
        double filmLength;

        /// <summary>
        /// 论子换向冷却时间
        /// </summary>
        public TimeSpan SwapCoolTime { get { return swapCoolTime; } set { if (swapCoolTime == value) return; swapCoolTime = value; NotifyPropertyChanged("SwapCoolTime"); } }
        /// <summary>
        /// Derived as LimitSignTime minus twice AccDecTime (4 s - 1 s - 1 s = 2 s with constructor
        /// values); the PropertyChanged handler recomputes it and it is not persisted.
        /// </summary>
        TimeSpan swapCoolTime;

        #endregion

        #region 查询结果

        /// <summary>
        /// 角度
        /// </summary>
        public double Angle { get { return angle; } set { if (angle == value) return; angle = value; NotifyPropertyChanged("Angle"); } }
        /// <summary>
        /// Frame angle in degrees at the last poll, from LimitListSearch at DateTime.Now.
        /// </summary>
        double angle;

        /// <summary>
        /// 方向
        /// </summary>
        public DIRECTION Direction { get { return direction; } set { if (direction == value) return; direction = value; NotifyPropertyChanged("Direction"); } }
        /// <summary>
        /// Direction of travel at the last poll, set together with Angle.
        /// </summary>
        DIRECTION direction;

        /// <summary>
        /// 塑料膜线速度
        /// </summary>
        public double FilmVelocity { get { return filmVelocity; } set { if (filmVelocity == value) return; filmVelocity = value; NotifyPropertyChanged("FilmVelocity"); } }
        /// <summary>
        /// Film speed in metres per minute: RollPerimeter / 1000 gives metres per pulse, divided by
        /// the pulse interval in minutes; e.g. 314 mm in 2 s is 0.314 / (2/60) = 9.42.
        /// </summary>
        double filmVelocity;

        /// <summary>
        /// Input number (0 or 1) of the latest limit edge passed to the short or long logic, or of
        /// the latest virtual cell; -1 until then.
        /// </summary>
        public int LastLimitNo { get { return lastLimitNo; } set { if (lastLimitNo == value) return; lastLimitNo = value; NotifyPropertyChanged("LastLimitNo"); } }
        int lastLimitNo;

        /// <summary>
        /// Time since the last limit event, written by OnPoll_checkRVelocity; over 25 minutes it
        /// triggers Clear.
        /// </summary>
        public TimeSpan PastTime { get { return pastTime; } set { if (pastTime == value) return; pastTime = value; NotifyPropertyChanged("PastTime"); } }
        TimeSpan pastTime;

        #endregion

        #region 抖动过滤

        /// <summary>
        /// 是否开启信号抖动过滤
        /// </summary>
        public bool IsSignFilter { get { return isSignFilter; } set { if (isSignFilter == value) return; isSignFilter = value; NotifyPropertyChanged("IsSignFilter"); } }
        /// <summary>
        /// When true, limit edges are buffered per input and judged by PopSign after SIGN_DELAY_MS
        /// instead of being applied at once.
        /// </summary>
        bool isSignFilter;

        /// <summary>
        /// 是否缺信号。
        /// </summary>
        public bool IsLackSignMode { get { return isLackSignMode; } set { if (isLackSignMode == value) return; isLackSignMode = value; NotifyPropertyChanged("IsLackSignMode"); } }
        /// <summary>
        /// When true, OnPoll calls OnPoll_Virtual to insert a virtual limit cell when a reversal is
        /// overdue.
        /// </summary>
        bool isLackSignMode;

        #endregion

        #region 数据访问

        /// <summary>
        /// 至少需要2个才能计算。
        /// </summary>
        RList<RollCell> mRollList;

        /// <summary>
        /// Limit cells in time order, one per reversal; the newest cell may still be open (dt_end
        /// == MinValue). RotationCnt counts every cell ever added, so index i maps to rotation
        /// RotationCnt - Count + i + 1.
        /// </summary>
        public RList<LimitCell> mLimitList;

        /// <summary>
        /// Raw limit edges kept for GetSignList, each with the interval since the previous edge,
        /// whether or not the filter later drops them.
        /// </summary>
        public RList<LANROTEC.Thick.Blowing.IService.SignData> mSignList;
        /// <summary>
        /// -1 until the first limit edge is recorded.
        /// </summary>
        int firstsignbm = -1;
        /// <summary>
        /// 当前信号数据的第一条的编码。
        /// </summary>
        public int FirstSignBM { get { return firstsignbm; } protected set { if (firstsignbm == value) return; firstsignbm = value; NotifyPropertyChanged("FirstSignBM"); } }
        int lastsignbm = -1;
        /// <summary>
        /// 当前信号数据的最后一条的编码。
        /// </summary>
        public int LastSignBM { get { return lastsignbm; } protected set { if (lastsignbm == value) return; lastsignbm = value; NotifyPropertyChanged("LastSignBM"); } }

        /// <summary>
        /// In this instance it only grows: each new limit cell, real or virtual, adds 1 and Clear
        /// leaves it untouched, so RotationCnt - mLimitList.Count counts the cells no longer in the
        /// list.
        /// </summary>
        int rotationCnt =0;
        /// <summary>
        /// (internal)当前轧机方向转动次数计数，每变换一次方向，计数增加1。
        /// </summary>
        public virtual int RotationCnt { get { return rotationCnt; } protected set { if (rotationCnt == value) return; rotationCnt = value; NotifyPropertyChanged("RotationCnt"); } }
        /// <summary>
        /// Maps a rotation count to an index in mLimitList by assuming the list holds the newest
        /// cells; e.g. RotationCnt 25 with 20 cells gives offset 5, so count 6 maps to index 0 and
        /// 25 to index 19, while 5 gives -1 and 26 gives 20. Returns -1 before any cell was
        /// counted.
        /// </summary>
        int RotationCntToLimitIndex(int rotationcnt)
        {
            if (RotationCnt == 0)
            {
                return -1;
            }
            return rotationcnt - 1 - (RotationCnt - mLimitList.Count);
        }
        /// <summary>
        /// Inverse of RotationCntToLimitIndex: with RotationCnt 25 and 20 cells, index 0 gives 6,
        /// index 19 gives 25 and index -1 (the sweep before the first cell) gives 5. Returns 0
        /// before any cell was counted.
        /// </summary>
        int LimitIndexToRotationCnt(int index)
        {
            if (RotationCnt == 0)
            {
                return 0;
            }
            return RotationCnt - mLimitList.Count + index+1;
        }

        #endregion

        /// <summary>
        /// Roll edge detector; update_roll appends a pulse only when its Update returns true, using
        /// the time it reports, and Clear resets it to wait for a rising edge.
        /// </summary>
        IBitChanged mbcRoll = new IBitChanged();

        /// <summary>
        /// Properties are set before the PropertyChanged handler is attached, so none of these
        /// assignments runs it; that is why SwapCoolTime and RenZiJiaPeriod are assigned here
        /// directly. Clear also runs before the handler exists and sets mDefaultTime to now.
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
            IsLackSignMode = false;
            RollPerimeter = 314;
            FilmLength = 25;
            SwapCoolTime = LimitSignTime - AccDecTime - AccDecTime;
            Angle = 0;
            Direction = DIRECTION.LEFT;
            FilmVelocity = 0;
            mRollList = new RList<RollCell>(4000);
            mLimitList = new RList<LimitCell>(20);
            mSignList = new RList<SignData>(30);
            LastLimitNo = -1;
            RotationCnt = 0;
            Clear();
            // Attached last; from here on, changing FilmLength, RollPerimeter, RAngle,
            // RenZiJiaPeriod, LimitSignTime, AccDecTime or DefaultRPeriod triggers the follow-up
            // updates in RenZiJiaAndFilmPositionDetect_PropertyChanged.
            this.PropertyChanged += RenZiJiaAndFilmPositionDetect_PropertyChanged;
        }
        /// <summary>
        /// Replaces out-of-range settings with fixed values through their setters, so the usual
        /// follow-ups run; e.g. a DefaultRPeriod of 3 minutes becomes 5.8 minutes, which also
        /// resets RenZiJiaPeriod to 5.8 minutes via the handler. AccDecTime and LimitSignTime only
        /// have upper bounds (5 s and 30 s).
        /// </summary>
        public void CheckParamErr()
        {
            if (RAngle < 100 || RAngle > 360)
            {
                RAngle = 350;
            }
            if (DefaultRPeriod.TotalMinutes < 4 || DefaultRPeriod.TotalMinutes > 25)
            {
                DefaultRPeriod = TimeSpan.FromMinutes(5.8);
            }
            if (FilmLength < 0 || FilmLength > 100)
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

        #region 变化通知

        /// <summary>
        /// 收到数据后，立即验证膜信息是否发生变化。变化后，不会立即激发事件。
        /// 应延迟激发，确保能取到正确的数据。
        /// </summary>
        /// <param name="dt"></param>
        void TouchFilmInfoChanged(DateTime dt)
        {
            // With no subscriber nothing is queued, so times seen while nobody listens are not
            // replayed later.
            if (FilmInfoChangedEvent == null)
            {
                return;
            }
            // Queue the time; it is converted once the roll pulses reach FilmLength past it.
            mdtFilmInfoChangedEventList.Add(dt);
            TouchFilmInfoChanged();
        }
        /// <summary>
        /// Drains the queue oldest first by projecting each time forward by FilmLength of film with
        /// GetFuture. It is also called from update_roll after each new pulse, which is how a time
        /// still beyond the pulse data gets retried.
        /// </summary>
        void TouchFilmInfoChanged()
        {
            if (FilmInfoChangedEvent == null)
            {
                return;
            }
            while (mdtFilmInfoChangedEventList.Count > 0)
            {
                var dt = mdtFilmInfoChangedEventList.First();
                DateTime dt_future;
                var rt = GetFuture(dt, out dt_future);
                // Film has not yet travelled FilmLength past this time; keep the whole queue for a
                // later pulse.
                if (rt == 1)
                {
                    return;
                }
                else if (rt == 0)
                {
                    // A projectable time wins: the rest of the queue is dropped and a single event
                    // is raised, which also ends the loop.
                    mdtFilmInfoChangedEventList.Clear();
                    FilmInfoChangedEvent(this, new FilmInfoChangedEventArgs(dt_future));
                }
                else
                {
                    // -1 means the projected position fell below the second pulse, so dt_future
                    // comes from extrapolating the first interval; the entry is dropped and the
                    // event is raised only if it was the last one queued.
                    mdtFilmInfoChangedEventList.RemoveAt(0);
                    if (mdtFilmInfoChangedEventList.Count == 0)
                    {
                        FilmInfoChangedEvent(this, new FilmInfoChangedEventArgs(dt_future));
                    }
                }
            }
        }
        /// <summary>
        /// Pending times for FilmInfoChangedEvent, oldest first.
        /// </summary>
        List<DateTime> mdtFilmInfoChangedEventList = new List<DateTime>();
        /// <summary>
        /// Raised with the time, computed by GetFuture, at which the film has run FilmLength
        /// further than at the queued time.
        /// </summary>
        public event FilmInfoChangedEventHandler FilmInfoChangedEvent;
        /// <summary>
        /// Raised at the end of every Clear.
        /// </summary>
        public event ClearEventHandler ClearEvent;

        /// <summary>
        /// 当某些参数发生变化后，激发膜信息发生变化事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void RenZiJiaAndFilmPositionDetect_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Geometry changed: restart from the begin of cell mLimitList.Count - 5, or
            // mDefaultTime when fewer cells exist.
            if (e.PropertyName == "FilmLength" || e.PropertyName == "RollPerimeter" || e.PropertyName == "RAngle")
            {
                TouchFilmInfoChanged_lastLimit(4);
            }
            else if (e.PropertyName == "RenZiJiaPeriod")
            {
                // A new sweep time restarts from the begin of cell Count - 2, the one before the
                // newest.
                TouchFilmInfoChanged_lastLimit(1);
            }
            else if (e.PropertyName == "LimitSignTime" || e.PropertyName == "AccDecTime")
            {
                // Keeps the derived SwapCoolTime in step with its two inputs.
                SwapCoolTime = LimitSignTime - AccDecTime - AccDecTime;
            }
            else if (e.PropertyName == "DefaultRPeriod")
            {
                // A new default also replaces the current sweep time, which in turn queues a
                // film-info change.
                RenZiJiaPeriod = defaultRPeriod;
            }
        }

        /// <summary>
        /// 激发膜信息发生变化事件。通知在一个有效转速周期后，膜信息再次出现变化。
        /// </summary>
        /// <param name="last_cnt">检索范围，从最后一个往前数的个数。</param>
        void TouchFilmInfoChanged_lastLimit(int last_cnt)
        {
            // Clamp so the index cannot reach past the start; e.g. 10 cells and last_cnt 4 give
            // index 5, while 3 cells give index -1 and fall back to mDefaultTime.
            if (mLimitList.Count < last_cnt)
            {
                last_cnt = mLimitList.Count;
            }
            var idx = mLimitList.Count - last_cnt - 1;
            // Index 0 also uses mDefaultTime, the estimated start of the sweep before the first
            // cell.
            if (idx <= 0)
            {
                TouchFilmInfoChanged(mDefaultTime);
            }
            else
            {
                TouchFilmInfoChanged(mLimitList[idx].dt_begin);
            }
        }
        #endregion

        #region 检测

        /// <summary>
        /// Subscribes to status changes and registers OnPoll on the system poll timer; Angle and
        /// Direction are only refreshed by OnPoll.
        /// </summary>
        public void Init(IQuaviVo quavivo)
        {
            quavivo.IStatusChangedEvent += quavivo_IStatusChangedEvent;
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.SYS_POLL_TIME, OnPoll);
        }
        /// <summary>
        /// Turns one status event into a limit edge. Because of the else-if, when both limit bits
        /// change in the same event only input 0 is handled. An input counts as on when CHECKBIT
        /// reports its status bit clear.
        /// </summary>
        void update_limit(IStatusChangedEventArgs e)
        {
            bool isChanged = false;
            DateTime dt = e.Time;
            int no = -1;
            bool status = false;
            if (MyBase.CHECKBIT((uint)e.IChanged, Limit0_bit - 1))
            {
                isChanged = true;
                no = 0;
                if (!MyBase.CHECKBIT((uint)e.IStatus, Limit0_bit - 1))
                {
                    status = true;
                }
            }
            else if (MyBase.CHECKBIT((uint)e.IChanged, Limit1_bit - 1))
            {
                isChanged = true;
                no = 1;
                if (!MyBase.CHECKBIT((uint)e.IStatus, Limit1_bit - 1))
                {
                    status = true;
                }
            }

            if (!isChanged)
            {
                return;
            }
            // Every edge is logged before any filtering, with Interval measured from the previous
            // logged edge of either input.
            SignData m = new SignData { No = no, Time = dt, On = status };
            if (mSignList.Count > 0)
            {
                var last = mSignList.Last();
                m.Interval = dt - last.Time;
            }
            mSignList.RAdd(m);
            // The first and last record numbers come from mSignList's own numbering and are
            // published for GetSignList.
            FirstSignBM = mSignList.Index2No(0);
            LastSignBM = mSignList.GetLastNo();

            // Filtered path: buffer the edge for its input and schedule PopSign for that input
            // SIGN_DELAY_MS (150 ms) later, with MARKNO_DELAY0 or MARKNO_DELAY1 identifying the
            // delayed call.
            if (this.IsSignFilter)
            {
                if (no == 0)
                {
                    mSign0ListNoJudge.Add(mSignList.Last());
                    PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.SYS_POLL_TIME, () => { PopSign(0); }, TimeSpan.FromMilliseconds(SIGN_DELAY_MS), true, false, this, MARKNO_DELAY0, true);
                }
                else
                {
                    mSign1ListNoJudge.Add(mSignList.Last());
                    PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.SYS_POLL_TIME, () => { PopSign(1); }, TimeSpan.FromMilliseconds(SIGN_DELAY_MS), true, false, this, MARKNO_DELAY1, true);
                }
            }
            else
            {
                update_limit(dt, no, status);
            }

        }
        /// <summary>
        /// Edges awaiting PopSign for input 0 and input 1; PopSign empties the list it judges.
        /// </summary>
        List<SignData> mSign0ListNoJudge = new List<SignData>();
        List<SignData> mSign1ListNoJudge = new List<SignData>();
        /// <summary>
        /// Judges the edges buffered for one input. A single edge is applied. With several, only
        /// the first and last are looked at: equal On states mean the middle ones were bounces, so
        /// only the first is applied; different states are applied as a pair only if at least 150
        /// ms apart, otherwise all are dropped. E.g. on 0 ms, off 40 ms, on 90 ms applies the first
        /// on; on 0 ms, off 200 ms applies both; on 0 ms, off 60 ms applies none.
        /// </summary>
        void PopSign(int no)
        {
            List<SignData> list;
            if (no == 0)
                list = mSign0ListNoJudge;
            else
                list = mSign1ListNoJudge;

            if (list.Count == 0)
            {
                list.Clear();
                return;
            }
            if (list.Count == 1)
            {
                update_limit(list.First());
            }
            else
            {
                //只有列表中多余一个信号，且第一个信号和最后一个信号的on状态不同时，才需要分析最后两个信号的间隔时间。
                var noj = list.First();
                var noj2 = list.Last();
                if (noj.On == noj2.On)
                {
                    update_limit(noj);
                }
                else
                {
                    if (noj2.Time - noj.Time >= TimeSpan.FromMilliseconds(SIGN_DELAY_MS))
                    {
                        update_limit(noj);
                        update_limit(noj2);
                    }
                    else
                    {
                        //这种状态不处理，抛弃间隔小于SIGN_DELAY_MS的数据。
                    }
                }
            }
            // Clear after judging so the next scheduled call starts from fresh edges.
            list.Clear();
        }
        void update_limit(SignData s)
        {
            update_limit(s.Time, s.No, s.On);
        }
        /// <summary>
        /// Shared entry for filtered and direct edges: a virtual cell may absorb the edge,
        /// otherwise it goes to the short or long cell logic. update_param_for_limit runs in both
        /// cases, since either path can open or close a cell.
        /// </summary>
        void update_limit(DateTime dt, int no, bool status)
        {
            if (!update_limit_virtual(dt, no, status))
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
            }

            update_param_for_limit(dt);
        }
        /// <summary>
        /// Derives timing from the newest cell. When dt equals its dt_begin the edge just opened
        /// it: with two or more cells the sweep time becomes this begin minus the previous end,
        /// e.g. 10:06:00 - 10:00:00 = 6 minutes; with one cell mDefaultTime is placed one sweep
        /// before it. Otherwise, once the cell is closed, its width becomes the new LimitSignTime.
        /// </summary>
        void update_param_for_limit(DateTime dt)
        {
            if (mLimitList.Count > 0)
            {
                var last = mLimitList.Last();
                if (dt == last.dt_begin)
                {
                    //开始状态，根据列表总数进行分类
                    if (mLimitList.Count > 1)
                    {
                        //更新当前论子转速
                        var cellBegin = mLimitList[mLimitList.Count - 1].dt_begin;
                        var prevEnd = mLimitList[mLimitList.Count - 2].dt_end;
                        RenZiJiaPeriod = cellBegin - prevEnd;
                        // Queue a film-info change from the end of the previous cell, where the
                        // measured sweep started.
                        TouchFilmInfoChanged(prevEnd);
                    }
                    else if (mLimitList.Count == 1)
                    {
                        //更新初始时间
                        var cellBegin = mLimitList[mLimitList.Count - 1].dt_begin;
                        mDefaultTime = cellBegin - RenZiJiaPeriod;
                        TouchFilmInfoChanged(mDefaultTime);
                    }
                }
                else
                {
                    // For a double cell the width runs from the first on to the second on edge;
                    // for a long signal the end was set to begin + LimitSignTime, so the width
                    // stays the same.
                    if (last.dt_end != DateTime.MinValue)
                        LimitSignTime = last.dt_end - last.dt_begin;
                }
            }
        }

        /// <summary>
        /// 处理人字架虚拟信号 。返回值：true,表示信号处理完毕，不再执行后续处理。false,表示继续执行后续处理。
        /// 虚拟信号：当无信号时，通过计算产生的、模拟的、与真实信号类似的信号。
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="no"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        bool update_limit_virtual(DateTime dt, int no, bool status)
        {
            if (mLimitList.Count == 0)
            {
                return false;
            }
            var last = mLimitList.Last();
            if (!last.isVirtual)
            {
                return false;
            }
            else
            {
                // A virtual cell predicted this input: an on edge turns it into a real open cell
                // at the true time and ends processing here, while an off edge falls through to
                // the normal logic.
                if (last.no == no)
                {
                    //真实信号，覆盖虚拟信号
                    if (!status)
                    {
                        return false;
                    }
                    else
                    {
                        // Because dt_begin now equals dt, update_param_for_limit recomputes
                        // RenZiJiaPeriod from the real begin.
                        last.isVirtual = false;
                        last.dt_begin = dt;
                        last.dt_end = DateTime.MinValue;
                        return true;
                    }
                }
                else
                {
                    // The other input fired, so the virtual reversal sits between the previous
                    // real end t1 and now and is recentred so both sweeps are equal: e.g. t1
                    // 10:00:00, dt 10:12:04 and LimitSignTime 4 s give a 6 minute period, a
                    // virtual cell 10:06:00-10:06:04, and the new edge 6 minutes after its end.
                    if (mLimitList.Count > 1)
                    {
                        var lastlast = mLimitList[mLimitList.Count - 2];
                        var t1 = lastlast.dt_end;
                        RenZiJiaPeriod = TimeSpan.FromTicks((dt - t1 - LimitSignTime).Ticks/2);
                        last.dt_begin = t1 + RenZiJiaPeriod;
                        last.dt_end = last.dt_begin + LimitSignTime;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// 处理所有信号
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="no"></param>
        /// <param name="status"></param>
        void update_limit_short(DateTime dt, int no, bool status)
        {
            if (status)
            {
                if (mLimitList.Count > 0)
                {
                    var last = mLimitList.Last();
                    if (last.no == no)
                    {
                        // The second on edge of a double cell closes it, so its width runs from
                        // first on to second on.
                        if (last.isDouble)
                        {
                            //双触发开始。N X O
                            last.dt_end = dt;
                            LimitSignTime = last.dt_end - last.dt_begin;
                        }
                        else
                        {
                            // Same input on again without an off: an edge was lost, so history is
                            // dropped and a new cell starts.
                            if (last.dt_end == DateTime.MinValue)
                            {
                                //如果前一个触发仍未取消，可能是掉信号了，清除触发。
                                mLimitList.Clear();
                                mLimitList.RAdd(new LimitCell { dt_begin = dt, no = no,
                                    isDouble = no == 0 ? IsSign0Double : IsSign1Double });
                                RotationCnt++;
                            }
                            else
                            {
                                //单触发开始。
                                //先判断上一个取消与这个触发的时间间隔。
                                //如果不大于30秒，认为是双触发。
                                //否则是单触发。
                                if (dt - last.dt_end < TimeSpan.FromSeconds(30))
                                {
                                    //双触发
                                    last.isDouble = true;
                                    // The 30 s test found the second pulse of a double trigger;
                                    // the input's flag is stored so its next cells start as
                                    // double.
                                    if (last.no == 0)
                                        IsSign0Double = last.isDouble;
                                    else
                                        IsSign1Double = last.isDouble;
                                    // The first off becomes dt_mid and this on closes the cell.
                                    last.dt_mid = last.dt_end;
                                    last.dt_end = dt;
                                }
                                else
                                {
                                    //单触发
                                    mLimitList.Clear();
                                    // Same input more than 30 s later means the other input's
                                    // reversal was missed, so history restarts.
                                    mLimitList.RAdd(new LimitCell { dt_begin = dt, no = no,
                                        isDouble = no == 0 ? IsSign0Double : IsSign1Double });
                                    RotationCnt++;
                                }
                            }
                        }
                    }
                    else
                    {
                        //开始和取消不是一对。
                        if (last.dt_end == DateTime.MinValue)
                        {
                            //上一个触发仍未取消
                            if (last.isDouble)
                            {
                                //双触发
                                if (last.dt_mid != DateTime.MinValue)
                                {
                                    //如果前面已经记录了两个Dt，则拆分为两个单触发事件。
                                    last.isDouble = false;
                                    // An on edge from the other input while a double cell waits
                                    // for its second on: the cell is taken as single, ending at
                                    // its first off, and this branch adds no cell for the new
                                    // edge.
                                    if (last.no == 0)
                                        IsSign0Double = last.isDouble;
                                    else
                                        IsSign1Double = last.isDouble;
                                    last.dt_end = last.dt_mid;
                                    last.dt_mid = DateTime.MinValue;
                                }
                                else
                                {
                                    //如果前面没有记录两个Dt，两个触发都无取消，清除列表。
                                    mLimitList.Clear();
                                    // A double cell with no off edge at all: history restarts from
                                    // this edge.
                                    mLimitList.RAdd(new LimitCell { dt_begin = dt, no = no, 
                                        isDouble = no == 0 ? IsSign0Double : IsSign1Double });
                                    RotationCnt++;
                                }
                            }
                            else
                            {
                                //单触发
                                //如果在前一个触发后，没有取消，可能是掉信号了，清除触发。
                                mLimitList.Clear();
                                mLimitList.RAdd(new LimitCell { dt_begin = dt, no = no,
                                    isDouble = no == 0 ? IsSign0Double : IsSign1Double });
                                RotationCnt++;
                            }
                        }
                        else
                        {
                            //前一个已经取消
                            mLimitList.RAdd(new LimitCell { dt_begin = dt, no = no,
                                isDouble = no == 0 ? IsSign0Double : IsSign1Double });
                            // Normal alternation: the previous cell is closed and the other input
                            // starts the next reversal.
                            RotationCnt++;
                        }
                    }
                }
                else
                {
                    // First cell after start or after a clear.
                    mLimitList.RAdd(new LimitCell { dt_begin = dt, no = no,
                        isDouble = no == 0 ? IsSign0Double : IsSign1Double });
                    RotationCnt++;
                }
            }
            else
            {
                if (mLimitList.Count > 0)
                {
                    var last = mLimitList.Last();
                    if (last.no == no)
                    {
                        if (last.isDouble)
                        {
                            // The first off of a double cell marks its middle; a further off
                            // before the second on has closed the cell clears history.
                            if (last.dt_mid == DateTime.MinValue)
                            {
                                last.dt_mid = dt;
                            }
                            else
                            {
                                if (last.dt_end == DateTime.MinValue)
                                {
                                    mLimitList.Clear();
                                }
                            }
                        }
                        else
                        {
                            // Single cell: the first off closes it; a second off with no on in
                            // between clears history.
                            if (last.dt_end == DateTime.MinValue)
                            {
                                last.dt_end = dt;
                            }
                            else
                            {
                                mLimitList.Clear();
                            }
                        }
                    }
                    else
                    {
                        //开始与取消不是一对
                        mLimitList.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// 处理长信号。
        /// 此信号不采用双触发方式。
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="no"></param>
        /// <param name="status"></param>
        void update_limit_long(DateTime dt, int no, bool status)
        {
            if (status)
            {
                if (mLimitList.Count > 0)
                {
                    var last = mLimitList.Last();
                    if (last.no == no)
                    {
                        mLimitList.Clear();
                    }
                }
                mLimitList.RAdd(new LimitCell
                {
                    no = no,
                    dt_begin = dt,
                    dt_end = dt + LimitSignTime
                });
                RotationCnt++;
            }
        }

        /// <summary>
        /// 处理塑料膜行程
        /// </summary>
        /// <param name="e"></param>
        void update_roll(IStatusChangedEventArgs e)
        {
            bool isChanged = false;
            DateTime dt = e.Time;
            bool status = false;
            // The roll pulse counts as on when CHECKBIT reports its status bit clear.
            if (MyBase.CHECKBIT((uint)e.IChanged, Roll_bit - 1))
            {
                isChanged = true;
                if (!MyBase.CHECKBIT((uint)e.IStatus, Roll_bit - 1))
                {
                    status = true;
                }
            }
            if (!isChanged)
            {
                return;
            }
            DateTime dt2;
            // Only edges the detector accepts become pulses, and the pulse time dt2 is the one the
            // detector reports rather than e.Time.
            if (mbcRoll.Update(dt, status, out dt2))
            {
                mRollList.RAdd(new RollCell { dt = dt2 });
                //根据当前计算出的线速度，对脉冲列表进行修正。
                if (mRollList.Count > 1)
                {
                    var dtLast = mRollList[mRollList.Count - 1].dt;
                    var dtPrev = mRollList[mRollList.Count - 2].dt;
                    var lastInterval = dtLast - dtPrev;
                    // Instantaneous speed from the newest interval, in metres per minute.
                    FilmVelocity = RollPerimeter / 1000 / lastInterval.TotalMinutes;

                    // With more than 100 pulses, compare against the average over the last 100
                    // intervals (100 * RollPerimeter mm is RollPerimeter / 10 m) to spot a lost
                    // pulse.
                    if (mRollList.Count > 100)
                    {
                        var dt100Back = mRollList[mRollList.Count - 101].dt;
                        var span100 = dtLast - dt100Back;
                        var fVel = RollPerimeter / 10 / span100.TotalMinutes;

                        var dtPrevPrev = mRollList[mRollList.Count - 3].dt;
                        var prevInterval = dtPrev - dtPrevPrev;
                        var fVel2 = RollPerimeter / 1000 / prevInterval.TotalMinutes;
                        // Only above 10 m/min, and only when the newest speed is more than 10 %
                        // off the average, is the previous interval used to recognise one or two
                        // lost pulses within 0.3 m/min. E.g. at 30 m/min with 314 mm pulses the
                        // interval is 0.628 s; one lost pulse gives 1.256 s and 15 m/min, the
                        // previous interval still reads 30 = 2 * 15, so one pulse is inserted at
                        // the midpoint.
                        if (FilmVelocity > 10)
                        {
                            var deviation = Math.Abs(fVel - FilmVelocity) / FilmVelocity;
                            if (deviation > 0.1)
                            {
                                var diff = Math.Abs(fVel2 - FilmVelocity * 2);
                                if (diff < 0.3)
                                {
                                    //漏了一个脉冲。
                                    var gap = TimeSpan.FromTicks((dtLast - dtPrev).Ticks / 2);
                                    // Inserted before the newest pulse, which moves that pulse one
                                    // index and one RollPerimeter further on; FilmVelocity keeps
                                    // the value computed from the long interval.
                                    mRollList.Insert(mRollList.Count - 1, new RollCell { dt = dtPrev + gap });
                                }
                                else
                                {
                                    diff = Math.Abs(fVel2 - FilmVelocity * 3);
                                    if (diff < 0.3)
                                    {
                                        //漏了两个脉冲。
                                        var gap = TimeSpan.FromTicks((dtLast - dtPrev).Ticks / 3);
                                        // Two pulses at thirds of the long interval.
                                        mRollList.Insert(mRollList.Count - 1, new RollCell { dt = dtPrev + gap });
                                        mRollList.Insert(mRollList.Count - 1, new RollCell { dt = dtPrev + gap + gap });
                                    }
                                }
                            }
                        }
                    }
                }
                // Each new pulse may let queued film-info times be projected now.
                TouchFilmInfoChanged();
            }
        }

        /// <summary>
        /// Each status event is checked for both limit edges and a roll edge, limit first.
        /// </summary>
        void quavivo_IStatusChangedEvent(object sender, IStatusChangedEventArgs e)
        {
            update_limit(e);
            update_roll(e);

        }

        /// <summary>
        /// 对信号进行分析，预测下一个的起始时间，否则丢信号会客中断塑料膜行程计算。
        /// </summary>
        void OnPoll()
        {
            // A virtual cell and the double timeout are applied before the angle is computed, so
            // Angle reflects them.
            if (IsLackSignMode)
                OnPoll_Virtual();
            OnPoll_checkDouble();
            OnPoll_checkRVelocity();
            int rotationcnt;
            double angle;
            bool inCV;
            DIRECTION direction;
            // With modifyparam false the search clamps instead of stretching RenZiJiaPeriod or
            // LimitSignTime.
            LimitListSearch(DateTime.Now, false, out angle, out direction, out rotationcnt, out inCV);
            Angle = angle;
            Direction = direction;
            if (mRollList.Count > 0)
            {
                var last = mRollList[mRollList.Count - 1].dt;
                // No roll pulse for more than one minute: all film and limit history is dropped.
                if ((DateTime.Now - last).TotalMinutes > 1)
                {
                    Clear();
                }
            }
            if (mRollList.Count > 1)
            {
                var dtLast = mRollList[mRollList.Count - 1].dt;
                var dtPrev = mRollList[mRollList.Count - 2].dt;
                var lastInterval = dtLast - dtPrev;
                var sinceLast = DateTime.Now - dtLast;
                // While the next pulse is overdue by more than twice the last interval, speed is
                // taken as one pulse over the time since the last one, so it falls while waiting;
                // e.g. a 1 s last interval and 3 s waited give 0.314 / 0.05 = 6.28 m/min.
                if (sinceLast > lastInterval + lastInterval)
                {
                    FilmVelocity = RollPerimeter / 1000 / sinceLast.TotalMinutes;
                }
            }

        }

        /// <summary>
        /// Adds at most one virtual cell after each real one: once a real closed cell ended more
        /// than RenZiJiaPeriod + 20 s ago, a cell for the other input is placed one sweep after
        /// that end. E.g. end 10:00:00 and a 6 minute sweep give a virtual cell 10:06:00-10:06:04
        /// at the first poll after 10:06:20; update_limit_virtual later replaces or recentres it
        /// when a real edge arrives.
        /// </summary>
        void OnPoll_Virtual()
        {
            var dt = DateTime.Now;
            if (mLimitList.Count > 0)
            {
                var last = mLimitList.Last();
                if (!last.isVirtual)
                {
                    if (last.dt_end != DateTime.MinValue)
                    {
                        if (dt - last.dt_end > TimeSpan.FromSeconds(RenZiJiaPeriod.TotalSeconds + 20))
                        {
                            //认为丢失了信号。
                            //产生虚拟信号。
                            int no = (last.no == 0 ? 1 : 0);
                            DateTime dt_begin = last.dt_end + RenZiJiaPeriod;
                            mLimitList.RAdd(new LimitCell
                            {
                                no = no,
                                dt_begin = dt_begin,
                                dt_end = dt_begin + LimitSignTime,
                                isVirtual = true
                            });
                            RotationCnt++;
                            LastLimitNo = no;
                            // dt_begin equals the new cell's begin, so this recomputes
                            // RenZiJiaPeriod from it, or sets mDefaultTime if it is the only cell.
                            update_param_for_limit(dt_begin);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A double cell still waiting for its second on 30 s after its begin is turned back into a
        /// single cell ending at its first off, and the input's double flag is cleared; if dt_mid
        /// was never set the cell stays open.
        /// </summary>
        void OnPoll_checkDouble()
        {
            if(mLimitList.Count>0)
            {
                var last = mLimitList.Last();
                if (last.isDouble)
                {
                    if (last.dt_end == DateTime.MinValue)
                    {
                        if (DateTime.Now - last.dt_begin > TimeSpan.FromSeconds(30))
                        {
                            last.isDouble = false;
                            if (last.no == 0)
                                IsSign0Double = last.isDouble;
                            else
                                IsSign1Double = last.isDouble;
                            last.dt_end = last.dt_mid;
                            last.dt_mid = DateTime.MinValue;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Assumed start of the sweep before the first cell; set to now by Clear, one sweep before
        /// the first cell by update_param_for_limit, and moved to 10 s before any earlier query in
        /// LimitListSearch.
        /// </summary>
        DateTime mDefaultTime;

        /// <summary>
        /// 检测是否失速
        /// </summary>
        void OnPoll_checkRVelocity()
        {
            // PastTime is measured from the newest cell's end, its begin if still open, or
            // mDefaultTime with no cells; Clear resets mDefaultTime, so after clearing it counts
            // again from zero.
            var dt1=mDefaultTime;
            if (mLimitList.Count > 0)
            {
                var last = mLimitList.Last();
                if (last.dt_end != DateTime.MinValue)
                    dt1 = last.dt_end;
                else
                    dt1 = last.dt_begin;
            }

            PastTime=DateTime.Now-dt1;
            if (PastTime>TimeSpan.FromMinutes(25))
            {
                Clear();
            }
        }
        #endregion
        #region 数据操作
        /// <summary>
        /// 清除数据，在页面结束时和数据更新时调用。
        /// </summary>
        public void Clear()
        {
            // RotationCnt, mSignList and the sign filter buffers are left as they are, so rotation
            // numbers keep counting across a clear.
            mbcRoll.Clear();
            mLimitList.Clear();
            mRollList.Clear();
            mDefaultTime = DateTime.Now;
            FilmVelocity = 0;
            RenZiJiaPeriod = DefaultRPeriod;
            // Once the handler is attached this also recomputes SwapCoolTime.
            LimitSignTime = TimeSpan.FromSeconds(4);
            if(ClearEvent!=null)
            {
                ClearEvent(this);
            }
        }

        /// <summary>
        /// 获取成品塑料膜状态转换时间，
        /// </summary>
        /// <param name="rotationcnt">轧机计数</param>
        /// <param name="filmlength">塑料膜长度，单位:米</param> 
        /// <param name="timeOfFilmLength">有效的塑料膜宽度在整卷的时间</param>
        /// <returns></returns>
        public GetLimitTimeResult GetLimitTime(int rotationcnt, double filmlength, out DateTime timeOfFilmLength)
        {
            timeOfFilmLength = DateTime.MinValue;
            int idx = RotationCntToLimitIndex(rotationcnt);
            if (idx < 0)
            {
                return GetLimitTimeResult.NOEXIST;
            }
            if (idx >= mLimitList.Count)
            {
                return GetLimitTimeResult.ISFURTURE;
            }
            DateTime dtstart = mLimitList[idx].dt_begin;
            var rt = GetFuture(dtstart, filmlength, out timeOfFilmLength);
            if (rt == 1)
            {
                return GetLimitTimeResult.ISFURTURE;
            }
            else
            {
                return GetLimitTimeResult.OK;
            }
        }
        public enum GetLimitTimeResult : int
        {
            OK,
            NOEXIST,
            ISFURTURE
        }

        /// <summary>
        /// 论子角位置信息
        /// </summary>
        public class FilmInfo
        {
            /// <summary>
            /// Angles of the two film points at a and 360 - a degrees after rotation by the frame
            /// angle, each wrapped into 0..360 by GetAngle.
            /// </summary>
            public double angle1;
            public double angle2;
            public DIRECTION direction;
            public double filmVelocity;
            /// <summary>
            /// Rotation count of the frame at the looked-up time; inCV is true during a
            /// constant-speed sweep and false inside a reversal.
            /// </summary>
            public int rotationCnt;
            public bool inCV;
        }

        /// <summary>
        /// 获取膜当前位置信息
        /// </summary>
        /// <param name="filminfo"></param>
        /// <param name="dt"></param>
        /// <param name="filmWidth">塑料膜宽度</param>
        /// <param name="filmPosH">塑料膜在轴线方向（宽度方向）上的位置, 0~filmWidth，单位米</param>
        /// <returns>-1：无效</returns>
        public int GetFilmInfo( out FilmInfo filminfo, DateTime dt, double filmWidth, double filmPosH)
        {
            // Uses the configured FilmLength.
            return GetFilmInfo(out filminfo, dt, filmWidth, filmPosH, FilmLength);
        }
        /// <summary>
        /// 获取膜当前位置信息
        /// </summary>
        /// <param name="filminfo"></param>
        /// <param name="dt"></param>
        /// <param name="filmWidth">塑料膜宽度</param>
        /// <param name="filmPosH">塑料膜在轴线方向（宽度方向）上的位置, 0~filmWidth，单位米</param>
        /// <param name="filmLen">塑料膜卷取机到轧机的长度，单位米</param>
        /// <returns>-1：无效。0：正常，1：超出计算范围</returns>
        public int GetFilmInfo(out FilmInfo filminfo, DateTime dt, double filmWidth, double filmPosH, double filmLen)
        {
            filminfo = null;
            // The film's width maps onto half a circle: e.g. filmPosH 0.5 of a 2 m width gives 45
            // degrees; positions outside the width return -1 with filminfo null.
            var filmPosAngle = filmPosH / filmWidth * 180;
            if (filmPosAngle < 0 || filmPosAngle > 180)
            {
                return -1;
            }
            DateTime agodt;
            double AgoVelocity;
            // Finds the earlier time at which the film position was filmLen metres behind its
            // position at dt; a result of 1 (dt at or after the newest pulse) leaves filminfo
            // null.
            var agorst = GetAgo(dt, filmLen, out agodt, out AgoVelocity);
            if (agorst == 1)
                return agorst;

            double varAngle1, varAngle2;
            DIRECTION direction;
            int rotationCnt;
            bool inCV;
            GetAngle(filmPosAngle, agodt, out varAngle1, out varAngle2, out direction, out rotationCnt, out inCV);
            filminfo = new FilmInfo
            {
                angle1 = varAngle1,
                angle2 = varAngle2,
                filmVelocity = AgoVelocity,
                direction = direction,
                rotationCnt = rotationCnt,
                inCV = inCV
            };
            // Returns GetAgo's result, so -1 (extrapolated below the second pulse) still comes
            // with a filled filminfo.
            return agorst;
        }
        /// <summary>
        /// 获取当前膜位置在dt时刻之前的膜位置。
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="ago_dt"></param>
        /// <param name="ago_velocity"></param>
        /// <returns>
        /// 0: 当前膜在有效范围内。
        /// 1：超出计算范围。
        /// -1: 膜传动距离计算无效。
        /// </returns>
        int GetAgo(DateTime dt, out DateTime ago_dt, out double ago_velocity)
        {
            return GetAgo(dt, FilmLength, out ago_dt, out ago_velocity);
        }
        /// <summary>
        /// 获取当前膜位置在dt时刻之前的膜位置。
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="filmlength"></param>
        /// <param name="ago_dt"></param>
        /// <param name="ago_velocity"></param>
        /// <returns>
        /// 0: 当前膜在有效范围内。
        /// 1：超出计算范围。
        /// -1: 膜传动距离计算无效。
        /// </returns>
        int GetAgo(DateTime dt, double filmlength, out DateTime ago_dt, out double ago_velocity)
        {
            ago_dt = DateTime.MinValue;
            ago_velocity = 0;

            int idx;
            // 1 when dt is at or after the newest pulse or fewer than two pulses exist; a dt
            // before the first pulse (-1) goes on with segment 0 and is extrapolated.
            var rso = RollList_FindIndex(dt, out idx);
            if (rso == 1)
            {
                //超出速度计算范围
                return rso;
            }

            var position = RollList_GetPosition(idx, dt);
            // Positions are in millimetres counted from the first pulse in mRollList, e.g. 25 m
            // moves back 25000 mm.
            position -= (filmlength * 1000);
            var rt = RollList_GetDateTime(out idx, position, out ago_dt);
            // Speed of the segment holding the earlier time, in metres per minute.
            ago_velocity = RollList_GetVelocity(idx);
            return rt;
        }
        int GetFuture(DateTime dt, out DateTime dt_future)
        {
            return GetFuture(dt, FilmLength, out dt_future);
        }
        /// <summary>
        /// 获取当前膜位置在dt时刻之后的膜位置。
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="dt_future"></param>
        /// <param name="filmlength"></param>
        /// <returns>
        /// 0: 转换成功。
        /// 1：膜行程计算出来的膜位置超出计算机预计的计算范围。
        /// -1: 胶片位置未知，无法计算。
        /// </returns>
        int GetFuture(DateTime dt, double filmlength, out DateTime dt_future)
        {
            dt_future = DateTime.MinValue;
            double position;
            int idx;
            var rt = RollList_FindIndex(dt, out idx);
            // A dt before the first pulse is extrapolated from the first interval; 1 (at or past
            // the newest pulse, or too few pulses) is passed back unchanged.
            if (rt == -1)
                position = RollList_GetPosition(0, dt);
            else if (rt == 0) position = RollList_GetPosition(idx, dt);
            else return rt;
            position += (filmlength * 1000);
            // A result of 1 here means the projected position is at or beyond the newest pulse, so
            // the film has not yet run that far.
            return RollList_GetDateTime(out idx, position, out dt_future);
        }

        #region LimitList相关函数
        /// <summary>
        /// 在信号出现期间按照固定速度计算角度。
        /// </summary>
        /// <param name="dtEnd"></param>
        /// <param name="dtStart"></param>
        /// <param name="noStart"></param>
        /// <param name="dt"></param>
        /// <param name="angle"></param>
        /// <param name="direction"></param>
        void LimitListCal_ConstantVelocity(DateTime dtEnd, DateTime dtStart, int noStart, DateTime dt, out double angle, out DIRECTION direction)
        {
            TimeSpan tt1 = dt - dtStart;
            TimeSpan tt2 = dtEnd - dtStart;
            angle = RAngle * tt1.Ticks / tt2.Ticks;
            if (noStart == 0)
            {
                angle = -(RAngle / 2) + angle;
                direction = DIRECTION.LEFT;
            }
            else
            {
                angle = (RAngle / 2) - angle;
                direction = DIRECTION.RIGHT;
            }
        }
        /// <summary>
        /// 在信号消失期间按照失速模型计算角度。
        /// </summary>
        /// <param name="dtEnd"></param>
        /// <param name="dtStart"></param>
        /// <param name="noStart"></param>
        /// <param name="dt"></param>
        /// <param name="renZiJiaPeriod"></param>
        /// <param name="angle"></param>
        /// <param name="direction"></param>
        void LimitListCal_SpeedChange(DateTime dtEnd, DateTime dtStart, int noStart, 
                                        DateTime dt, TimeSpan renZiJiaPeriod, out double angle, out DIRECTION direction)
        {
            if (dt < dtStart || dt > dtEnd)
            {
                throw new Exception("(dt<dtStart)|| (dt>dtEnd) dt=" + dt.ToString() + " dtStart=" + dtStart.ToString() + " dtEnd=" + dtEnd.ToString());
            }
            TimeSpan accDecTime = AccDecTime;
            // Short cells split evenly into a deceleration half and an acceleration half.
            if (dtEnd - dtStart < accDecTime + accDecTime)
                accDecTime = TimeSpan.FromTicks((dtEnd - dtStart).Ticks / 2);

            var dtmiddle = dtStart + TimeSpan.FromTicks((dtEnd - dtStart).Ticks / 2);
            // Direction flips at the cell's midpoint: a cell at limit 0 is entered moving RIGHT
            // and left moving LEFT, matching the constant-speed sweeps on either side.
            if (noStart == 0)
            {
                if (dt < dtmiddle)
                    direction = DIRECTION.RIGHT;
                else
                    direction = DIRECTION.LEFT;
            }
            else
            {
                if (dt < dtmiddle)
                    direction = DIRECTION.LEFT;
                else
                    direction = DIRECTION.RIGHT;
            }

            double len;
            if (dt < dtStart + accDecTime)
            {
                var elapsed = dt - dtStart;
                var v0 = RAngle / renZiJiaPeriod.TotalSeconds;
                double v1 = 0;
                var accel = (v1 - v0) / accDecTime.TotalSeconds;
                var vNow = v0 + accel * elapsed.TotalSeconds;
                len = ((v0 + vNow) / 2) * elapsed.TotalSeconds;
            }
            else if (dt < dtEnd - accDecTime)
            {
                var v0 = RAngle / renZiJiaPeriod.TotalSeconds;
                double v1 = 0;
                len = ((v0 + v1) / 2) * accDecTime.TotalSeconds;
            }
            else
            {
                var elapsed = dtEnd - dt;
                double v0 = 0;
                var v1 = RAngle / renZiJiaPeriod.TotalSeconds;
                var accel = (v1 - v0) / accDecTime.TotalSeconds;
                var vNow = v1 - accel * elapsed.TotalSeconds;
                len = ((v1 + vNow) / 2) * elapsed.TotalSeconds;
            }
            // At dtStart and dtEnd len is 0, so the angle joins the neighbouring sweeps at exactly
            // ±RAngle/2.
            if (noStart == 0)
                angle = -RAngle / 2 - len;
            else
                angle = RAngle / 2 + len;
        }

        /// <summary>
        /// Finds where dt falls among the limit cells and picks the model: constant-speed sweep
        /// before the first cell, between cells or after the last one, and the reversal model
        /// inside a cell. rotationCnt is the count of the cell the sweep starts from, one less
        /// inside a cell before its midpoint; modifyparam chooses between stretching RenZiJiaPeriod
        /// or LimitSignTime to fit an overdue dt and clamping dt.
        /// </summary>
        void LimitListSearch(DateTime dt, bool modifyparam, out double angle, out DIRECTION direction, out int rotationCnt, out bool inCV)
        {
            int idx;
            switch (LimitList_FindIndex(dt, out idx))
            {
                case ListFindIndexResult.Future:
                    DateTime sweepStart;
                    int startno;
                    // Keeps the fallback start earlier than any queried time.
                    if (dt < mDefaultTime)
                        mDefaultTime = dt - TimeSpan.FromSeconds(10);
                    if(mLimitList.Count==0)
                    {
                        sweepStart = mDefaultTime;
                        startno = 0;
                    }
                    else
                    {
                        sweepStart = mLimitList[idx].dt_end;
                        startno = mLimitList[idx].no;
                    }
                    rotationCnt = LimitIndexToRotationCnt(idx);
                    // dt is beyond the expected next reversal: either stretch the sweep to elapsed
                    // + 10 s, or hold the angle at the sweep's far end.
                    if(dt>sweepStart+RenZiJiaPeriod)
                    {
                        if(modifyparam)
                        {
                            RenZiJiaPeriod = (dt - sweepStart + TimeSpan.FromSeconds(10));
                        }
                        else
                        {
                            dt = sweepStart + RenZiJiaPeriod;
                        }
                    }
                    var sweepEnd = sweepStart + RenZiJiaPeriod;
                    inCV = true;
                    LimitListCal_ConstantVelocity(sweepEnd, sweepStart, startno, dt, out angle, out direction);
                    break;
                case ListFindIndexResult.BetweenCells:
                    // Between two closed cells the measured gap, not RenZiJiaPeriod, sets the
                    // sweep speed.
                    var gapStart = mLimitList[idx].dt_end;
                    var gapEnd = mLimitList[idx + 1].dt_begin;
                    var startno2 = mLimitList[idx].no;
                    rotationCnt = LimitIndexToRotationCnt(idx);
                    inCV = true;
                    LimitListCal_ConstantVelocity(gapEnd, gapStart, startno2, dt, out angle, out direction);
                    break;
                case ListFindIndexResult.Past:
                    int startno3;
                    // Before the first cell the frame is heading towards it, so the sweep starts
                    // from the opposite limit.
                    if (mLimitList[0].no == 0)
                        startno3 = 1;
                    else
                        startno3 = 0;
                    // mDefaultTime stands for the start of this first sweep.
                    var firstSweepStart = mDefaultTime;
                    var firstSweepEnd = mLimitList[0].dt_begin;
                    rotationCnt = LimitIndexToRotationCnt(-1);
                    inCV = true;
                    LimitListCal_ConstantVelocity(firstSweepEnd, firstSweepStart, startno3, dt, out angle, out direction);
                    break;
                case ListFindIndexResult.InCell:
                    var cellBegin = mLimitList[idx].dt_begin;
                    var cellEnd = mLimitList[idx].dt_end;
                    var startno4 = mLimitList[idx].no;
                    rotationCnt = LimitIndexToRotationCnt(idx);
                    var cellMid = cellBegin + TimeSpan.FromTicks((cellEnd - cellBegin).Ticks / 2);
                    if (dt < cellMid)
                        rotationCnt = rotationCnt - 1;
                    inCV = false;
                    LimitListCal_SpeedChange(cellEnd, cellBegin, startno4, dt, RenZiJiaPeriod, out angle, out direction);
                    break;
                default:
                    // MaybeInCell: the newest cell is still open, so its end is assumed at begin +
                    // LimitSignTime; if dt is later, either LimitSignTime becomes elapsed + 5 s or
                    // the end moves to dt, keeping dt inside the range LimitListCal_SpeedChange
                    // accepts.
                    var openBegin = mLimitList[idx].dt_begin;
                    var openEnd = openBegin + LimitSignTime;
                    if (dt > openEnd)
                    {
                        if (modifyparam)
                        {
                            LimitSignTime = dt - openBegin + TimeSpan.FromSeconds(5);
                            openEnd = openBegin + LimitSignTime;
                        }
                        else
                        {
                            openEnd = dt;
                        }
                    }
                    var startno5 = mLimitList[idx].no;
                    rotationCnt = LimitIndexToRotationCnt(idx);
                    var openMid = openBegin + TimeSpan.FromTicks((openEnd - openBegin).Ticks / 2);
                    if (dt < openMid)
                        rotationCnt = rotationCnt - 1;
                    inCV = false;
                    LimitListCal_SpeedChange(openEnd, openBegin, startno5, dt, RenZiJiaPeriod, out angle, out direction);
                    break;
            }
        }
        #endregion

        #region RollList相关函数
        /// <summary>
        /// Linear interpolation between pulses idx and idx+1, where pulse i lies at i *
        /// RollPerimeter mm; dt outside the pair extrapolates. E.g. 314 mm pulses at 0 s and 2 s
        /// and dt at 1 s give 157 mm.
        /// </summary>
        double RollList_GetPosition(int idx, DateTime dt)
        {
            var t1 = mRollList[idx + 1].dt;
            var p1 = ((idx + 1) * RollPerimeter);

            var t0 = mRollList[idx].dt;
            var p0 = idx * (RollPerimeter);

            return (p1 - p0) * (dt - t0).Ticks / (t1 - t0).Ticks + p0;
        }
        /// <summary>
        /// Speed of segment idx in metres per minute.
        /// </summary>
        double RollList_GetVelocity(int idx)
        {
            var t1 = mRollList[idx + 1].dt;
            var t0 = mRollList[idx].dt;
            return RollPerimeter / 1000 / (t1.Subtract(t0)).TotalMinutes;
        }
        /// <summary>
        /// Inverse of RollList_GetPosition for segment idx: e.g. position 157 in a 0 s to 2 s
        /// segment of 314 mm gives 1 s after its start.
        /// </summary>
        DateTime RollList_GetDateTime(int idx, double position)
        {
            var t1 = mRollList[idx + 1].dt;
            var p1 = (idx + 1) * (RollPerimeter);
            var t0 = mRollList[idx].dt;
            var p0 = idx * (RollPerimeter);

            return t0.Add(new TimeSpan((long)((((t1 - t0).Ticks) * (position - p0)) / (p1 - p0))));
        }

        /// <summary>
        /// 根据位置(单位:mm)获取idx索引和DateTime
        /// </summary>
        /// <param name="idx"></param>
        /// <param name="position"></param>
        /// <param name="dt"></param>
        /// <returns>
        /// 1异常，需要重试
        /// 0正常
        /// -1位置失真
        /// </returns>
        int RollList_GetDateTime(out int idx, double position, out DateTime dt)
        {
            idx = 0;
            dt = DateTime.MinValue;
            if (mRollList.Count == 0)
                return 1;
            for (int i = mRollList.Count - 1; i > 0; i--)
            {
                if (position >= i * RollPerimeter)
                {
                    idx = i;
                    if (i == mRollList.Count - 1)
                        return 1;
                    dt = RollList_GetDateTime(i, position);
                    return 0;
                }
            }
            idx = 0;
            dt = RollList_GetDateTime(0, position);
            return -1;

        }
        /// <summary>
        /// Searches from the newest pulse for the first one not after dt, so it relies on mRollList
        /// being in time order.
        /// </summary>
        int RollList_FindIndex(DateTime dt, out int index)
        {
            //1 Future 比现有的都大，或数据不足。
            //0 Normal 在中间。mList[index].dt <= dt <mList[index+1] ,index范围为[0,count-2]
            //-1 Past 比现有的都小。
            index = 0;
            //至少需要2个才能计算。
            if (mRollList.Count <= 1)
            {
                return 1;
            }
            for (int i = mRollList.Count - 1; i >= 0; i--)
            {
                if (dt >= this.mRollList[i].dt)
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

        #region LimitList相关函数
        /// <summary>
        /// 查找时间对应的索引，以及时间与索引对应的论子角关系。
        /// </summary>
        /// <param name="dt">时间</param>
        /// <param name="index">索引</param>
        /// <returns></returns>
        ListFindIndexResult LimitList_FindIndex(DateTime dt, out int index)
        {
            index = 0;
            // An empty list is reported as Future with index 0.
            if (mLimitList.Count <= 0)
            {
                return ListFindIndexResult.Future;
            }
            for (int i = mLimitList.Count - 1; i >= 0; i--)
            {
                var l = mLimitList[i];
                // The newest cell whose begin is not after dt decides: an open cell gives
                // MaybeInCell, dt up to its end gives InCell, past the end gives Future for the
                // newest cell and BetweenCells otherwise; dt before every begin gives Past.
                if (dt >= l.dt_begin)
                {
                    index = i;
                    if (l.dt_end == DateTime.MinValue)
                    {
                        return ListFindIndexResult.MaybeInCell;
                    }
                    else if (dt <= mLimitList[i].dt_end)
                    {
                        return ListFindIndexResult.InCell;
                    }
                    else
                    {
                        if (i == mLimitList.Count - 1)
                        {
                            return ListFindIndexResult.Future;
                        }
                        else
                        {
                            return ListFindIndexResult.BetweenCells;
                        }
                    }
                }
            }
            return ListFindIndexResult.Past;
        }
        #endregion

        /// <summary>
        /// Rotates the two film points at a and 360 - a degrees by the frame angle at dt and wraps
        /// each once into 0..360; a outside 0..180 returns false with zeros. E.g. a 45 and frame
        /// angle -168.5 give 236.5 and 146.5.
        /// </summary>
        bool GetAngle(double a, DateTime dt, out double angle0, out double angle1, out DIRECTION direction, out int rotationCnt, out bool inCV)
        {
            angle0 = 0;
            angle1 = 0;
            direction = DIRECTION.LEFT;
            rotationCnt = 0;
            inCV = true;
            if (a > 180 || a < 0)
            {
                return false;
            }
            double b = 360 - a;
            double angle;
            //查询中心角(RAngle)的变化
            LimitListSearch(dt, false, out angle, out direction, out rotationCnt, out inCV);
            a += angle;
            if (a >= 360)
            {
                a = a - 360;
            }
            else if (a < 0)
            {
                a = a + 360;
            }
            b += angle;
            if (b >= 360)
            {
                b = b - 360;
            }
            else if (b < 0)
            {
                b = b + 360;
            }
            angle0 = a;
            angle1 = b;
            return true;
        }
        #endregion

        /// <summary>
        /// Answers synchronously through the callback with the raw edge log and its first and last
        /// record numbers.
        /// </summary>
        public void GetSignList(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            GetSignListReponse r = new GetSignListReponse();
            r.lastbm = LastSignBM;
            r.firstbm = FirstSignBM;
            r.datas = mSignList;
            AsyncDelegate(AsyncState, r);
        }
        /// <summary>
        /// Persists the current settings to blowingdetect.xml.
        /// </summary>
        public void Apply()
        {
            Save();
        }

        #region Clone

        /// <summary>
        /// Builds a new instance and copies the roll and limit history and part of the settings;
        /// the copy keeps constructor defaults for the rest, such as AccDecTime, LimitSignTime and
        /// the filter switches, and starts with an empty sign log. Cells are copied with Clone, so
        /// the two histories do not share cell objects.
        /// </summary>
        public BlowingDetect Clone()
        {
            BlowingDetect o = new BlowingDetect();
            o.mDefaultTime = this.mDefaultTime;
            foreach(var cell in mRollList)
            {
                o.mRollList.Add(cell.Clone());
            }
            foreach (var cell in mLimitList)
            {
                o.mLimitList.Add(cell.Clone());
            }
            o.RAngle = this.RAngle;
            o.RollPerimeter = this.RollPerimeter;
            o.RenZiJiaPeriod = this.RenZiJiaPeriod;
            o.FilmLength = this.FilmLength;
            o.RotationCnt = this.RotationCnt;
            o.DefaultRPeriod = this.DefaultRPeriod;
            // Setting DefaultRPeriod just above resets the copy's RenZiJiaPeriod through its
            // handler when the value differs, so this second assignment restores it.
            o.RenZiJiaPeriod = this.RenZiJiaPeriod;
            o.IsSign0Double = this.IsSign0Double;
            o.IsSign1Double = this.IsSign1Double;
            o.SignType = this.SignType;
            return o;
        }
        #endregion


        /// <summary>
        /// Clears the data, which also raises ClearEvent.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }

        #region INotifyPropertyChanged成员

        /// <summary>
        /// 当属性发生变化时激发属性变化事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised synchronously, and the class's own handler runs inside the setter, so one
        /// assignment can cascade, e.g. DefaultRPeriod resets RenZiJiaPeriod, which queues a
        /// film-info change.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyname)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }
        #endregion

        #region ISaveToXml成员

        /// <summary>
        /// Loads settings from blowingdetect.xml through SaveToXmlHepler and returns its result.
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
        /// Persisted settings; RenZiJiaPeriod and SwapCoolTime are not listed, as they are derived
        /// at run time.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[] {
                "RAngle",
                "AccDecTime",
                "LimitSignTime",
                "FilmLength",
                "RollPerimeter",
                "DefaultRPeriod",
                "IsSign0Double",
                "IsSign1Double",
                "SignType",
                "IsSignFilter",
                "IsLackSignMode"
            };
        }
        #endregion

        #region 数据结构
        /// <summary>
        /// One roll pulse; its film position is implied by its index in mRollList.
        /// </summary>
        public class RollCell
        {
            public DateTime dt;
            public RollCell Clone()
            {
                RollCell d = new RollCell();
                d.dt = dt;
                return d;
            }
            public override string ToString()
            {
                return dt.ToString();
            }

        }
        /// <summary>
        /// 基于事件触发的限位信号对象结构
        /// 考虑信号高是否具有双触发效果：N X O
        /// 考虑仅有单触发信号：N O
        /// </summary>
        public class LimitCell
        {
            /// <summary>
            /// 开始触发时间。如果是双触发，第二次取消后，赋值为第二次开始后的时间。
            /// </summary>
            public DateTime dt_begin = DateTime.MinValue;
            /// <summary>
            /// 触发结束时间，触发开始后的取消时间，如果没有取消，应置为MinValue，通过此字段的值，可以判断出最后一次的触发是否已经完成。
            /// 如果是双触发，begin-&gt;cancel-&gt;dt_mid-&gt;begin-&gt;cancel-&gt;dt_end，dt_begin此时为第三次，dt_end为第二次cancel的时间。
            /// </summary>
            public DateTime dt_end = DateTime.MinValue;
            /// <summary>
            /// 信号编码，根据此字段判断开始时间和取消时间关系。
            /// </summary>
            public int no = 0;
            /// <summary>
            /// 是否双触发。
            /// </summary>
            public bool isDouble = false;
            /// <summary>
            /// 如果是双触发，和begin-&gt;cancel-&gt;begin过程中begin的时间。
            /// </summary>
            public DateTime dt_mid = DateTime.MinValue;
            /// <summary>
            /// 是否为虚拟信号，或者是模拟信号。
            /// </summary>
            public bool isVirtual = false;

            /// <summary>
            /// Field-by-field copy used by BlowingDetect.Clone.
            /// </summary>
            public LimitCell Clone()
            {
                LimitCell c = new LimitCell();
                c.dt_begin=dt_begin;
                c.dt_end = dt_end;
                c.dt_mid = dt_mid;
                c.isDouble = isDouble;
                c.isVirtual = isVirtual;
                c.no = no;
                return c;
            }
            /// <summary>
            /// Compact form: input number, D or S for double or single, the time span, and V for a
            /// virtual cell.
            /// </summary>
            public override string ToString()
            {
                return no.ToString() + " " + (isDouble ? "D" : "S") + " (" + dt_begin.ToString() + "-" + dt_end.ToString() + ") " + (isVirtual ? "V" : "");
            }
        }
        /// <summary>
        /// 从信号中检测出信号变化的工具类，用于判断长信号和短信号的变化过程。
        /// 
        /// 功能说明：
        /// 1，当连续采集到不同的检测数据时，根据后续采集数据判断并调整前期数据的精确性。
        ///     比如采集到N1,N2,O,I,O的3种状态，判断前两个N是否是同一种状态，
        ///     取前面两个N中的切换状态时间，与后续的I,O是相同的结果。
        /// 2，如果采集到轻微的抖动数据，过滤掉伪数据。
        /// </summary>
        partial class IBitChanged
        {
            /// <summary>
            /// Half of the last rising-to-falling span, written by GetMid.
            /// </summary>
            public TimeSpan ts;
            public TimeSpan twice = new TimeSpan(0,0,0);
            /// <summary>
            /// Returns the detector to waiting for a rising edge; the stored edge times are kept.
            /// </summary>
            public void Clear()
            {
                state = STATE.WAIT_FOR_RISING_EDGE;
            }
            enum STATE
            {
                WAIT_FOR_RISING_EDGE,
                WAIT_FOR_FALLING_EDGE,
                WAIT_FOR_TWICE_RISING_EDGE,
                WAIT_FOR_TWICE_FALLING_EDGE
            }
            DateTime dt_rising = DateTime.MinValue;
            DateTime dt_falling = DateTime.MinValue;
            /// <summary>
            /// Midpoint between the stored rising and falling edges, e.g. rising at 0 ms and
            /// falling at 40 ms give 20 ms.
            /// </summary>
            DateTime GetMid()
            {
                long ticks = (dt_falling - dt_rising).Ticks / 2;
                ts = TimeSpan.FromTicks(ticks);
                return dt_rising + ts;
            }
            STATE state = STATE.WAIT_FOR_RISING_EDGE;
        }
        #endregion

        /// <summary>
        /// Outcome of LimitList_FindIndex; MaybeInCell marks an open newest cell.
        /// </summary>
        enum ListFindIndexResult
        {
            Future = 0,
            InCell = 1,
            MaybeInCell = 2,
            BetweenCells = 3,
            Past = 4,
        }
        enum DTSTATUS
        {
            Future=0, //未找到，比现有的都大。下标为Count（溢出）
            Past=1, //未找到，比现有的都小。下标为-1
            Normal=2, //未找到，在中间。
            Swap=3//论子换向
        }
        /// <summary>
        /// Handler type for FilmInfoChangedEvent; Time carries the projected moment from GetFuture.
        /// </summary>
        public delegate void FilmInfoChangedEventHandler(object sender, FilmInfoChangedEventArgs e);
        public class FilmInfoChangedEventArgs : EventArgs
        {
            public FilmInfoChangedEventArgs(DateTime time)
            {
                this.Time = time;
            }
            public DateTime Time { get; set; }
        }
        /// <summary>
        /// Handler type for ClearEvent, raised from Clear.
        /// </summary>
        public delegate void ClearEventHandler(object sender);

        #region 信号抖动过滤
        /// <summary>
        /// 信号状态变化后的延迟时间，在延迟时间内，信号状态没有切换回来，才确认是紧缩信号的出现。
        /// </summary>
        const int SIGN_DELAY_MS = 150;
        /// <summary>
        /// 触发延迟线程编号，延迟开始表示
        /// </summary>
        const int MARKNO_DELAY0 = 1;
        /// <summary>
        /// Mark numbers passed to Poll_Config, one per limit input, for the delayed PopSign calls.
        /// </summary>
        const int MARKNO_DELAY1 = 2;
        #endregion
    }
}
