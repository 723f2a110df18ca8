/*
 * Turns raw AD readings of a rotating thickness scan into per-bolt thickness frames.
 * quavivo_TimeGridEvent averages samples into 100 ms cells in mADList. On each poll,
 * OnPoll_UpdateADList gets film angles for new cells from BlowingDetect. OnPoll_UpdateFrameInfo
 * then groups cells into frames by direction and rotation, solves Normal and Bag frames by least
 * squares, raises DataEvent and writes changed frames to the bulk store. The cursors mADListToDoNo
 * and mADListToDoNo_ToFilmInfo mark each stage's progress, and events rewind them to force
 * recomputation. EPCA10 runs a sampling cycle on digital outputs, and CalFilmLen searches for the
 * best-correlating film length.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Blowing.Common;

using Misc;

using MathNet.Numerics.LinearAlgebra.Double;

namespace LANROTEC.Thick.Blowing.Server
{
    /// <summary>
    /// Holds both the live computation and its settings. The persisted parameters are saved through
    /// ISaveToXml, and most changes are announced with NotifyPropertyChanged so the handlers
    /// attached in the constructor and in Init can react.
    /// </summary>
    public class GM_BlowingFix : LANROTEC.Thick.Base.Server.GM_Base, IBlowingFixService, Misc.ISaveToXml
    {
        const int MARKNO_SAVE = 1;
        /// <summary>
        /// Key that UpdateCurrFrame hands to Poll_JustOnce together with this object for its
        /// deferred rewind.
        /// </summary>
        const int MARKNO_CALFRAME = 2;

        /// <summary>
        /// Film detector that turns a time into film angles, direction and rotation count. The
        /// constructor loads and range-checks it, and CalFilmLen clones it for its own search.
        /// </summary>
        public BlowingDetect mPDetect;
        // the detect's film velocity, bound into DynArea by Init (TDGage binds mPDetect's changes)
        public double FilmVelocity { get { return mPDetect.FilmVelocity; } }
        /// <summary>
        /// Background film-length search. CalFilmLength starts it and OnPoll advances it.
        /// </summary>
        CalFilmLen mCalFilmLen;

        #region 保存到XML的属性
        /// <summary>
        /// Names of the properties SaveToXmlHepler stores in renzijiafix.xml. IsBtnSelfHold,
        /// SampleConsume, SampleInterval and BackEdgeWait forward to mEPCA10, so mEPCA10 must exist
        /// before Load runs. MMode, FilmWidth, FilmPosH and the two bag folds are not listed, so
        /// the XML file does not restore them.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[] { "ChannelCnt", "BPC", "OrgBoltNo",
                "FLRange",
                "EPCType","SampleConsume","SampleInterval","BackEdgeWait",
                "IsBtnSelfHold","IsUsedMap","Map",
            };
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] int channelcnt = 44;
        /// <summary>
        /// Number of channels. checkParamErr accepts 20 to 160 and falls back to 44. The setter
        /// also raises NBolts, because NBolts is derived from this value; that notification clears
        /// the frame list and resizes DynArea and the bulk store.
        /// </summary>
        public int ChannelCnt
        {
            get { return channelcnt; }
            set
            {
                if (channelcnt == value) return;
                channelcnt = value;

                this.NotifyPropertyChanged("NBolts");
                this.NotifyPropertyChanged("ChannelCnt");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] int bpc = 2;
        /// <summary>
        /// checkParamErr accepts 1 to 4 and falls back to 2. Like ChannelCnt, the setter raises
        /// NBolts as well.
        /// </summary>
        public int BPC
        {
            get { return bpc; }
            set
            {
                if (bpc == value) return;
                bpc = value;

                this.NotifyPropertyChanged("NBolts");
                this.NotifyPropertyChanged("BPC");
            }
        }

        /// <summary>
        /// Total bolt count, ChannelCnt × BPC; with the defaults this is 44 × 2 = 88. Every frame
        /// array, bolt index and map entry is bounded by it.
        /// </summary>
        public int NBolts
        {
            get
            {
                return ChannelCnt * BPC;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] int orgboltno = 1;
        /// <summary>
        /// 1-based bolt number that Angle2BoltIndex assigns to angle 0, valid from 1 to NBolts.
        /// Changing it rewinds the frame stage so that recent frames are rebuilt with the new
        /// offset.
        /// </summary>
        public int OrgBoltNo
        {
            get { return orgboltno; }
            set
            {
                if (orgboltno == value) return;
                orgboltno = value;

                this.NotifyPropertyChanged("OrgBoltNo");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] bool isusedmap = false;
        /// <summary>
        /// When true, each frame is reordered through Map before it is raised in DataEvent or
        /// written to the bulk store.
        /// </summary>
        public bool IsUsedMap
        {
            get { return isusedmap; }
            set
            {
                if (isusedmap == value) return;
                isusedmap = value;

                this.NotifyPropertyChanged("IsUsedMap");
            }
        }

        List<LANROTEC.Thick.Blowing.IService.BoltMapCell> map = new List<BoltMapCell>();
        /// <summary>
        /// 1-based OldNo to NewNo pairs used to reorder frames. The setter ignores null and a list
        /// equal to the current one, stores a different one, then validates it. An invalid list is
        /// cleared by checkParamErr_map, which also switches IsUsedMap off and raises its own Map
        /// notification.
        /// </summary>
        public List<LANROTEC.Thick.Blowing.IService.BoltMapCell> Map
        {
            get { return map; }
            set
            {
                if (Object.Equals(map, value)) return;
                if (value == null) return;

                if (checkNoSame_map(value))
                {
                    map = value;

                    if (checkParamErr_map())
                        this.NotifyPropertyChanged("Map");
                }
            }
        }
        /// <summary>
        /// Returns true when value differs from the current map in length, or in OldNo or NewNo at
        /// any position. For example, [(1,2),(2,1)] compared with [(1,2),(2,3)] returns true at
        /// position 1.
        /// </summary>
        private bool checkNoSame_map(List<BoltMapCell> value)
        {
            if (map.Count() != value.Count())
                return true;

            for (int i = 0; i < map.Count(); i++)
            {
                if (map[i].NewNo != value[i].NewNo)
                    return true;

                if (map[i].OldNo != value[i].OldNo)
                    return true;
            }

            return false;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] double flrange = 5;
        /// <summary>
        /// Half-width of the film-length window CalFilmLen searches, in the unit of
        /// mPDetect.FilmLength. The range is 1 to 20 and the default is 5; with FilmLength 30 the
        /// window is 25 to 35.
        /// </summary>
        public double FLRange
        {
            get { return flrange; }
            set
            {
                if (flrange == value) return;
                flrange = value;

                this.NotifyPropertyChanged("FLRange");
            }
        }

        /// <summary>
        /// Asks CalFilmLen to begin a search. The call has no effect while a search is still in
        /// progress.
        /// </summary>
        public void CalFilmLength()
        {
            mCalFilmLen.Start();
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] double maxr = -1;
        /// <summary>
        /// Highest correlation found by the last film-length search. It stays -1 until CalFilmLen
        /// finishes a search.
        /// </summary>
        public double MaxR
        {
            get { return maxr; }
            protected set
            {
                if (maxr == value) return;
                maxr = value;

                this.NotifyPropertyChanged("MaxR");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] double maxrfilmlength = -1;
        /// <summary>
        /// Film length at which MaxR was found, or -1 before any search has finished.
        /// </summary>
        public double MaxRFilmLength
        {
            get { return maxrfilmlength; }
            protected set
            {
                if (maxrfilmlength == value) return;
                maxrfilmlength = value;

                this.NotifyPropertyChanged("MaxRFilmLength");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] string calstate = "null";
        /// <summary>
        /// Progress text written by each CalFilmLen step and by its calculation thread. It starts
        /// as the literal "null".
        /// </summary>
        public string CalState
        {
            get { return calstate; }
            protected set
            {
                if (string.Equals(calstate, value, StringComparison.Ordinal)) return;
                calstate = value;

                this.NotifyPropertyChanged("CalState");
            }
        }

        #region EPCA10
        /// <summary>
        /// Stored in mEPCA10; the equality check reads back through this getter. It selects whether
        /// the EPC enable input is read as a level or as a toggle, as described at
        /// mQuaviVo_IStatusChangedEvent.
        /// </summary>
        public bool IsBtnSelfHold
        {
            get { return mEPCA10.IsBtnSelfHold; }
            set
            {
                if (IsBtnSelfHold == value) return;
                mEPCA10.IsBtnSelfHold = value;

                this.NotifyPropertyChanged("IsBtnSelfHold");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] RenZiJiaFixEPCType epctype = RenZiJiaFixEPCType.Null;
        /// <summary>
        /// Chooses the EPC device. Only EPCA10 enables the nested state machine, through the
        /// constructor and RenZiJiaFix_PropertyChanged. Only EPCA10 also makes EPCStart, EPCStop,
        /// OnPoll and the AD masking act on it.
        /// </summary>
        public RenZiJiaFixEPCType EPCType
        {
            get { return epctype; }
            set
            {
                if (epctype == value) return;
                epctype = value;

                this.NotifyPropertyChanged("EPCType");
            }
        }

        /// <summary>
        /// Amount of sample time EPCA10 averages for one EPC reading; the default is 2 s.
        /// </summary>
        public TimeSpan SampleConsume
        {
            get { return mEPCA10.SampleConsume; }
            set
            {
                if (TimeSpan.Equals(SampleConsume, value)) return;
                mEPCA10.SampleConsume = value;

                this.NotifyPropertyChanged("SampleConsume");
            }
        }

        /// <summary>
        /// Time EPCA10 waits between samples, measured by SampleTimer; the default is 45 minutes.
        /// </summary>
        public TimeSpan SampleInterval
        {
            get { return mEPCA10.SampleInterval; }
            set
            {
                if (TimeSpan.Equals(SampleInterval, value)) return;
                mEPCA10.SampleInterval = value;

                this.NotifyPropertyChanged("SampleInterval");
            }
        }

        /// <summary>
        /// Read-only view of EPCA10's timer. Its changes are relayed by mEPCA10_PropertyChanged.
        /// </summary>
        public TimeSpan SampleTimer
        {
            get { return mEPCA10.SampleTimer; }
        }

        /// <summary>
        /// Settling time added to the measured travel time before the waiting period for the next
        /// sample starts; the default is 5 s.
        /// </summary>
        public TimeSpan BackEdgeWait
        {
            get { return mEPCA10.BackEdgeWait; }
            set
            {
                if (TimeSpan.Equals(BackEdgeWait, value)) return;
                mEPCA10.BackEdgeWait = value;

                this.NotifyPropertyChanged("BackEdgeWait");
            }
        }

        /// <summary>
        /// Last valid EPC average. It is -1 at first and after an average that was not valid data.
        /// </summary>
        public int SampleAD
        {
            get { return mEPCA10.SampleAD; }
        }

        /// <summary>
        /// Mirrors EPCA10.IsRunning; mEPCA10_PropertyChanged re-raises its changes under this name.
        /// </summary>
        public bool EPCIsRunning
        {
            get { return mEPCA10.IsRunning; }
        }

        /// <summary>
        /// Signature of EPCSampled; the handler receives the averaged AD of one EPC sample.
        /// </summary>
        public delegate void EPCSampledEventHandler(int ad);

        /// <summary>
        /// Writes the current settings to renzijiafix.xml. Each setter already takes effect on its
        /// own, so saving is all that is left to do here.
        /// </summary>
        public void Apply()
        {
            Save();
        }
        #endregion

        /// <summary>
        /// 返回人字架数据
        /// </summary>
        public event LANROTEC.Thick.Blowing.IService.RenZiJiaDataEventHandler DataEvent;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] MeasureMode mmode = MeasureMode.Edge;
        /// <summary>
        /// Selects how each AD cell is mapped to bolts. Edge uses one angle and direct averaging,
        /// Normal uses two angles, and every other value, Bag included, uses four. Normal and Bag
        /// frames are solved by least squares.
        /// </summary>
        public MeasureMode MMode
        {
            get { return mmode; }
            set
            {
                if (mmode == value) return;
                mmode = value;

                this.NotifyPropertyChanged("MMode");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] int filmwidth = 1500;
        /// <summary>
        /// Film width passed to GetFilmInfo in Normal mode. In Bag mode both folds are added to it;
        /// the default is 1500.
        /// </summary>
        public int FilmWidth
        {
            get { return filmwidth; }
            set
            {
                if (filmwidth == value) return;
                filmwidth = value;

                this.NotifyPropertyChanged("FilmWidth");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] int filmposh = 70;
        /// <summary>
        /// Position passed to GetFilmInfo in Normal mode. In Bag mode it is subtracted from and
        /// added to BagFold0 to give the two lookup positions.
        /// </summary>
        public int FilmPosH
        {
            get { return filmposh; }
            set
            {
                if (filmposh == value) return;
                filmposh = value;

                this.NotifyPropertyChanged("FilmPosH");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] int bagfold0 = 405;
        /// <summary>
        /// BagFold0 and BagFold1 widen the Bag mode lookup. With the defaults the width is 1500 +
        /// 405 + 415 = 2320, and the positions are 405 − 70 = 335 and 405 + 70 = 475.
        /// </summary>
        public int BagFold0
        {
            get { return bagfold0; }
            set
            {
                if (bagfold0 == value) return;
                bagfold0 = value;

                this.NotifyPropertyChanged("BagFold0");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] int bagfold1 = 415;
        public int BagFold1
        {
            get { return bagfold1; }
            set
            {
                if (bagfold1 == value) return;
                bagfold1 = value;

                this.NotifyPropertyChanged("BagFold1");
            }
        }

        #endregion

        /// <summary>
        /// Subtracted from OrgBoltNo in Angle2BoltIndex; with both at 1 the offset is zero.
        /// </summary>
        public int BoltNo1st = 1;

        /// <summary>
        /// EPC state machine. It is created before Load because several saved properties forward to
        /// it.
        /// </summary>
        EPCA10 mEPCA10;

        /// <summary>
        /// 发出EPC采样的AD值
        /// </summary>
        public event EPCSampledEventHandler EPCSampled
        {
            // Subscriptions pass straight through to EPCA10.Sampled. Handlers therefore run on the
            // thread that delivers mQuaviVo's TimeGridEvent.
            add
            {
                mEPCA10.Sampled += value;
            }
            remove
            {
                mEPCA10.Sampled -= value;
            }
        }

        /// <summary>
        /// 简单检查参数
        /// </summary>
        void checkParamErr()
        {
            #region ChannelCnt
            // Each check replaces an out-of-range value with its default through the setter, so
            // notifications fire. ChannelCnt and BPC come first because OrgBoltNo and the map are
            // checked against NBolts, which those two determine.
            if (ChannelCnt < 20 || ChannelCnt > 160)
            {
                ChannelCnt = 44;
            }
            #endregion

            #region BPC
            if (BPC < 1 || BPC > 4)
            {
                BPC = 2;
            }
            #endregion

            #region OrgBoltNo
            // Example: with ChannelCnt 44 and BPC 2, an OrgBoltNo of 90 exceeds NBolts 88 and
            // becomes 1.
            if (OrgBoltNo < 1 || OrgBoltNo > NBolts)
            {
                OrgBoltNo = 1;
            }
            #endregion

            #region FLRange
            if (FLRange < 1 || FLRange > 20)
            {
                FLRange = 5;
            }
            #endregion

            // The map is checked last, once NBolts has its final value.
            checkParamErr_map();
        }

        /// <summary>
        /// 简单检查映射表是否OK
        /// </summary>
        bool checkParamErr_map()
        {
            // The map is valid when every OldNo and NewNo lies in 1..NBolts and each column, read
            // circularly, rises at every step but one. OldNo [3,5,8,1] has one non-rising step (8
            // to 1) and passes; [1,5,3,8] has two (5 to 3 and 8 to 1) and fails. A circular
            // sequence must return to its start, so allowing a single non-rising step makes the
            // values a rotated, strictly increasing list, and no number repeats. An empty map
            // passes.
            bool hasError = false;

            bool hasFirst_OldNo = false;
            bool hasFirst_NewNo = false;

            for (int i = 0; i < Map.Count(); i++)
            {
                if (Map[i].NewNo < 1 || Map[i].NewNo > NBolts)
                {
                    hasError = true;
                    break;
                }

                //映射前，是升序
                if (Map[i].OldNo < 1 || Map[i].OldNo > NBolts)
                {
                    hasError = true;
                    break;
                }

                // Wraps to 0 so that the last entry is compared with the first.
                int next = i + 1;
                if (next >= Map.Count()) next = 0;

                //升序, 第一个连接是从小到大, 第二个连接是从大到小
                if (Map[i].OldNo >= Map[next].OldNo)
                {
                    if (!hasFirst_OldNo)
                        hasFirst_OldNo = true;
                    else
                    {
                        hasError = true;
                        break;
                    }
                }

                if (Map[i].NewNo >= Map[next].NewNo)
                {
                    if (!hasFirst_NewNo)
                        hasFirst_NewNo = true;
                    else
                    {
                        hasError = true;
                        break;
                    }
                }
            }

            // An invalid map is discarded rather than repaired: mapping is switched off and the
            // empty list is announced.
            if (hasError)
            {
                IsUsedMap = false;
                Map.Clear();
                this.NotifyPropertyChanged("Map");

                return false;
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// Registers BoltMapCell with SaveToXmlHepler once for the type, before any instance loads,
        /// because Map holds items of that type.
        /// </summary>
        static GM_BlowingFix()
        {
            SaveToXmlHepler.Regist(typeof(LANROTEC.Thick.Blowing.IService.BoltMapCell));
        }


        /// <summary>
        /// The order of steps matters. Defaults are set before any handler is attached, so they
        /// trigger no work. mEPCA10 is created before Load, because saved properties forward to it.
        /// Values are range-checked only after loading. InitList runs before
        /// RenZiJiaFix_PropertyChanged is attached, because that handler uses mFrameInfoList.
        /// </summary>
        public GM_BlowingFix(BriveNia.QuaviVo7 quavivo):base(quavivo)
        {
            this.GMState = LANROTEC.Thick.Base.Common.CTRL_STATE.STOP;

            mPDetect = new BlowingDetect();
            mCalFilmLen = new CalFilmLen(this);
            mEPCA10 = new EPCA10(quavivo);

            #region 默认值，Load后会改变
            // Load overwrites any of these that the XML file holds.
            ChannelCnt = 44;
            BPC = 2;
            OrgBoltNo = 1;
            FLRange = 5;
            MaxR = -1;
            MaxRFilmLength = -1;
            EPCType = RenZiJiaFixEPCType.Null;
            #endregion

            // The detector's settings and this object's settings are both loaded before either is
            // range-checked.
            mPDetect.Load();
            Load();
            mPDetect.CheckParamErr();
            checkParamErr();

            // Sets the initial enable state; afterwards RenZiJiaFix_PropertyChanged keeps it in
            // step with EPCType.
            mEPCA10.Enable = EPCType == RenZiJiaFixEPCType.EPCA10;

            mEPCA10.PropertyChanged += new PropertyChangedEventHandler(mEPCA10_PropertyChanged);

            InitList();

            #region 属性改变时,待处理Frame信息
            this.PropertyChanged += new PropertyChangedEventHandler(RenZiJiaFix_PropertyChanged);
            #endregion

            mPDetect.FilmInfoChangedEvent += new BlowingDetect.FilmInfoChangedEventHandler(mPDetect_FilmInfoChangedEvent);
            mPDetect.ClearEvent += new BlowingDetect.ClearEventHandler(mPDetect_ClearEvent);

            // From here on, every time-grid batch of raw AD values is averaged into mADList.
            mQuaviVo.TimeGridEvent += new BriveNia.TimeGridEventHandler(quavivo_TimeGridEvent);
            mPDetect.Init(quavivo);

        }

        /// <summary>
        /// Re-raises EPCA10's changes under this object's property names so that bindings on
        /// GM_BlowingFix see them. IsRunning is renamed EPCIsRunning, while Enable and SampleAD are
        /// not relayed.
        /// </summary>
        void mEPCA10_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SampleConsume" ||
                e.PropertyName == "SampleInterval" ||
                e.PropertyName == "SampleTimer" ||
                e.PropertyName == "BackEdgeWait" ||
                e.PropertyName == "IsBtnSelfHold")
            {
                this.NotifyPropertyChanged(e.PropertyName);
            }
            else if (e.PropertyName == "IsRunning")
            {
                this.NotifyPropertyChanged("EPCIsRunning");
            }
        }

        /// <summary>
        /// Manual start. It is ignored unless EPCType is EPCA10, and EPCA10 itself ignores it while
        /// disabled; EPCStop follows the same rules.
        /// </summary>
        public void EPCStart()
        {
            if (EPCType == RenZiJiaFixEPCType.EPCA10)
                mEPCA10.Start();
        }

        public void EPCStop()
        {
            if (EPCType == RenZiJiaFixEPCType.EPCA10)
                mEPCA10.Stop();
        }

        void mPDetect_ClearEvent(object sender)
        {
        }

        /// <summary>
        /// 获取FRAME_INFO信息，返回该帧第一次监视到时到的AD帧， 及该帧最后一次监限到AD
        /// </summary>
        private bool GetFilmInfoADIndex(FRAME_INFO frameinfo, out int index_start, out int index_end)
        {
            // Converts the frame's first and last AD numbers to current list positions. It returns
            // false if either is negative or lies past the end of the list; OnPoll_UpdateFrameInfo
            // uses that result to drop stale frames.
            index_start = mADList.No2Index(frameinfo.NoStartAD);
            index_end = mADList.No2Index(frameinfo.NoEndAD);

            if (index_start < 0 || index_end < 0) return false;
            if (index_start >= mADList.Count || index_end >= mADList.Count) return false;

            return true;
        }

        void mPDetect_FilmInfoChangedEvent(object sender, BlowingDetect.FilmInfoChangedEventArgs e)
        {
            int start_pos;
            #region 定操作点
            // When the detector's film information changes from e.Time on, both cursors are moved
            // back to the cell at that time so angles and frames are recomputed. If e.Time is
            // before the oldest cell, work restarts from the first cell. If it is after the newest
            // cell, the cursors stay where they are.
            int ret = ADListFastSearchIndex(e.Time, out start_pos);
            if (ret < 0)
            {
                if (mADList.Count > 0)
                {
                    mADListToDoNo = mADList.Index2No(0);
                    mADListToDoNo_ToFilmInfo = mADListToDoNo;
                }
            }
            else if (ret == 0)
            {
                mADListToDoNo = mADList.Index2No(start_pos);
                mADListToDoNo_ToFilmInfo = mADListToDoNo;
            }
            #endregion
        }

        private void RenZiJiaFix_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NBolts")
            {
                // Frames hold arrays of the old NBolts length, so they are discarded and later
                // rebuilt at the new size.
                mFrameInfoList.Clear();
            }
            else if (e.PropertyName == "EPCType")
            {
                mEPCA10.Enable = EPCType == RenZiJiaFixEPCType.EPCA10;
            }
            else if (e.PropertyName == "OrgBoltNo")
            {
                #region InitFrameInfo
                // Rewinds the frame cursor to the first AD of the frame at index Count − 3, so the
                // last three frames are rebuilt with the new bolt offset. Angles do not depend on
                // OrgBoltNo, so mADListToDoNo stays. With 6 frames this is frame 3, with 2 frames
                // it clamps to frame 0, and with none the method returns.
                int index = mFrameInfoList.Count - 2 - 1;
                if (index < 0) index = 0;
                if (index >= mFrameInfoList.Count) return;

                mADListToDoNo_ToFilmInfo = mFrameInfoList[index].NoStartAD;
                #endregion
            }
            else if (e.PropertyName == "FilmWidth" ||
                        e.PropertyName == "FilmPosH" ||
                        e.PropertyName == "SolveEnable")
            {
                // These settings only rewind the frame cursor to the newest frame's start, through
                // a deferred poll.
                UpdateCurrFrame();
            }
        }

        /// <summary>
        /// Bulk store that receives each frame. Init sets it, and Start and OnPoll_UpdateFrameInfo
        /// require it.
        /// </summary>
        LANROTEC.Thick.BulkDataModule.IBulkDataServiceAdd mBulkData;
        LANROTEC.Thick.Base.Common.DynArea mDynArea;
        /// <summary>
        /// Supplies the AD-to-thickness converter, the bulk store and the dynamic area, and must
        /// run before Start. DynArea is told that data and scan cover bolts 1..NBolts, and its
        /// FilmVelocity is bound. The lambda repeats that setup, and updates the bulk store,
        /// whenever NBolts changes. Changes of dynarea's Comp property and of its SampleAD
        /// collection call UpdateCurrFrame.
        /// </summary>
        public void Init(LANROTEC.Thick.BulkDataModule.IBulkDataServiceAdd bulkdata,LANROTEC.Thick.Base.Server.AD2ThickHandler func_ad2thick, LANROTEC.Thick.Base.Common.DynArea dynarea)
        {
            AD2Thick = func_ad2thick;
            mBulkData = bulkdata;
            mDynArea = dynarea;

            mDynArea.NBolts = NBolts;
            mDynArea.FirstBoltNo = 1;
            mDynArea.DataBoltNoBegin = 1;
            mDynArea.DataBoltNoEnd = NBolts;
            mDynArea.ScanBoltNoBegin = 1;
            mDynArea.ScanBoltNoEnd = NBolts;

            Misc.BindingOperations.SetBinding(this, "FilmVelocity",
                    mDynArea, "FilmVelocity");

            this.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "NBolts")
                    {
                        mBulkData.NBolts = NBolts;

                        mDynArea.NBolts = NBolts;
                        mDynArea.FirstBoltNo = 1;
                        mDynArea.DataBoltNoBegin = 1;
                        mDynArea.DataBoltNoEnd = NBolts;
                        mDynArea.ScanBoltNoBegin = 1;
                        mDynArea.ScanBoltNoEnd = NBolts;
                    }
                };

            dynarea.PropertyChanged += new PropertyChangedEventHandler(dynarea_PropertyChanged);
            dynarea.SampleAD.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(SampleAD_CollectionChanged);
        }

        void SampleAD_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateCurrFrame();
        }

        void dynarea_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LANROTEC.Thick.Base.Common.DynArea dynarea = sender as LANROTEC.Thick.Base.Common.DynArea;

            if (e.PropertyName == "Comp")
            {
                UpdateCurrFrame();
            }
        }

        /// <summary>
        /// Schedules one deferred poll, keyed by this object and MARKNO_CALFRAME, that moves the
        /// frame cursor back to the newest frame's first AD. The next OnPoll_UpdateFrameInfo then
        /// clears and refills that frame with the current settings. Nothing is rewound while no
        /// frame exists.
        /// </summary>
        void UpdateCurrFrame()
        {
            FObjBase.PollModule.Current.Poll_JustOnce(new FObjBase.PollModule.PollHandler(() =>
            {
                if (mFrameInfoList.Count > 0)
                {
                    mADListToDoNo_ToFilmInfo = mFrameInfoList.Last().NoStartAD;
                }
            }), this, MARKNO_CALFRAME);
        }

        /// <summary>
        /// Raw samples arrive in batches with a fixed spacing, e.Ts. Each sample is validated and
        /// buffered in datOf100ms, and whenever the accumulated spacing reaches 100 ms the buffer's
        /// average becomes one ADCell. Example with Ts of 30 ms: after four samples the total is
        /// 120 ms, a cell is added, and the 20 ms remainder carries into the next cell, across
        /// batches as well.
        /// </summary>
        void quavivo_TimeGridEvent(object sender, BriveNia.TimeGridEventArgs e)
        {
            bool forcesample = false;
            #region EPC采用中强制数据无效
            // While EPCA10 is in any state IsSampling reports, every reading is forced to
            // NULL_VALUE, so frames receive no thickness from that period.
            if (EPCType == RenZiJiaFixEPCType.EPCA10)
            {
                if (mEPCA10.IsSampling())
                {
                    forcesample = true;
                }
            }
            #endregion

            TimeSpan ts = e.Ts;
            DateTime time = e.Time;
            int[] data = e.Data;

            DateTime adtime = DateTime.MinValue;
            for (int i = 0; i < data.Length; i++)
            {
                #region==NULL_VALUE
                // Readings outside 0..UInt16.MaxValue are stored as NULL_VALUE too; these still
                // count toward the 100 ms.
                if (forcesample)
                {
                    datOf100ms.Add(MyBase.NULL_VALUE);
                }
                else if (data[i] > UInt16.MaxValue)
                {
                    datOf100ms.Add(MyBase.NULL_VALUE);
                }
                else if (data[i] < 0)
                {
                    datOf100ms.Add(MyBase.NULL_VALUE);
                }
                else
                {
                    datOf100ms.Add(data[i]);
                }
                #endregion

                datOf100ms_ts = datOf100ms_ts.Add(ts);
                // The first sample of a batch takes e.Time and each later one adds Ts, so a cell's
                // dt is the time of the sample that completed its 100 ms.
                if (adtime == DateTime.MinValue)
                    adtime = time;
                else
                    adtime += ts;

                if (datOf100ms_ts.TotalMilliseconds >= 100)
                {
                    // Subtracts exactly 100 ms instead of resetting to zero, so the remainder is
                    // kept; at most one cell is produced per sample.
                    datOf100ms_ts = datOf100ms_ts.Subtract(new TimeSpan(0, 0, 0, 0, 100));

                    int _ad = MyBase.NULL_VALUE;

                    if (datOf100ms.Count() > 0)
                    {
                        _ad = MyMath.Avg(datOf100ms.ToArray());
                        datOf100ms.Clear();
                    }
                    else if (mADList.Count() > 0)
                    {
                        _ad = mADList.Last().ad;
                    }

                    // The ring list was created with size 50000, which at one cell per 100 ms is
                    // about 5000 s of readings.
                    mADList.RAdd(new ADCell() { dt = adtime, ad = _ad });
                }
            }
        }
        /// <summary>
        /// Time accumulated toward the next 100 ms cell; this field keeps the remainder between
        /// batches.
        /// </summary>
        TimeSpan datOf100ms_ts = TimeSpan.Zero;
        /// <summary>
        /// Samples collected for the cell currently being filled.
        /// </summary>
        List<int> datOf100ms = new List<int>();

        #region 转换动作中
        /// <summary>
        /// One averaged 100 ms reading. ad and dt are set when the cell is created. angles,
        /// direction, velocity, rotationCnt and inCV are filled later by the OnPoll_UpdateADList_*
        /// methods, or by CalR on clones.
        /// </summary>
        private class ADCell
        {
            public int ad = MyBase.NULL_VALUE;
            public DateTime dt;
            public List<double> angles = new List<double>();
            public DIRECTION direction;
            public double velocity;
            public int rotationCnt;
            public bool inCV;

            /// <summary>
            /// Debug text: the minute, the seconds with four decimals, and the angles to one
            /// decimal.
            /// </summary>
            public override string ToString()
            {
                string ret = dt.Minute.ToString() + ":" + (dt.Second + dt.Millisecond / 1000.0).ToString("N4");

                string angles_str = "";
                foreach (double v in this.angles)
                {
                    if (!string.IsNullOrEmpty(angles_str))
                    {
                        angles_str += ",";
                    }
                    angles_str += v.ToString("F1");
                }

                ret += " angles=[" + angles_str + "]";

                return ret;
            }

            /// <summary>
            /// Copies only dt and ad. CalR recomputes the rest on the copy, which leaves the live
            /// list's angles untouched.
            /// </summary>
            public ADCell Clone()
            {
                ADCell ret = new ADCell() { dt = this.dt, ad = this.ad };

                return ret;
            }
        }

        /// <summary>
        /// Ring list of cells addressed in two ways: Index2No and No2Index convert between a list
        /// position and a running number. The cursors below are kept as numbers and converted back
        /// to positions on each poll, with a negative position clamped to 0.
        /// </summary>
        RList<ADCell> mADList;
        /// <summary>
        /// Number of the first cell whose angles have not yet been computed.
        /// </summary>
        int mADListToDoNo;
        /// <summary>
        /// Number of the first cell not yet folded into a frame. OnPoll_UpdateFrameInfo only
        /// processes cells before mADListToDoNo and then sets this cursor equal to it.
        /// </summary>
        int mADListToDoNo_ToFilmInfo;
        /// <summary>
        /// Creates the lists only once. Both cursors start at GetLastNo, so only cells added
        /// afterwards are processed. The frame list is created with size 6.
        /// </summary>
        private void InitList()
        {
            if (mADList == null)
            {
                mADList = new RList<ADCell>(50000);

                mADListToDoNo = mADList.GetLastNo();
                mADListToDoNo_ToFilmInfo = mADListToDoNo;
            }

            if (mFrameInfoList == null)
                mFrameInfoList = new RList<FRAME_INFO>(6);
        }

        /// <summary>
        /// Empties both lists but leaves the cursors unchanged.
        /// </summary>
        private void Clear()
        {
            if (mADList != null)
                mADList.Clear();

            if (mFrameInfoList != null)
            {
                mFrameInfoList.Clear();
            }
        }

        /// <summary>
        /// Converts a film angle in degrees to a 0-based bolt index. A negative angle gets 360
        /// added once; the angle is scaled to NBolts per turn, offset by OrgBoltNo − BoltNo1st,
        /// truncated toward zero and wrapped once into 0..NBolts−1. With NBolts 88 and OrgBoltNo 1,
        /// 90° gives 22 and −10° (350°) gives 85.5, truncated to 85. With OrgBoltNo 80, 45° gives
        /// 79 + 11 = 90, which wraps to 2.
        /// </summary>
        private int Angle2BoltIndex(double angle)
        {
            if (angle < 0) angle += 360;

            int ret = (int)(OrgBoltNo - BoltNo1st + angle * NBolts / 360);

            if (ret >= NBolts)
                ret -= NBolts;
            else if (ret < 0)
                ret += NBolts;

            return ret;
        }

        /// <summary>
        /// 按时间查找ADList的序号; 返回 -1:在列表前, 0:找到, 1:在列表后
        /// </summary>
        private int ADListFastSearchIndex(DateTime dt, out int index)
        {
            // Guesses the position from the time gap to the newest cell at ten cells per second,
            // then walks one cell at a time. Example: with 100 cells, the newest at 10.0 s and a
            // target of 8.0 s, the offset is 20 and the first guess is index 79. Walking down
            // stops at the first cell not later than dt; walking up stops at the first cell not
            // earlier than dt. An empty list reports 1.
            index = 0;
            if (mADList.Count <= 0)
                return 1;

            // A target later than the newest cell gives a negative offset and an index past the
            // end, so the result is 1. A target far enough back gives a negative index, so the
            // result is −1.
            int offset = (int)((mADList.Last().dt - dt).TotalSeconds * 10);
            index = mADList.Count - offset - 1;

            if (index >= mADList.Count)
                return 1;
            else if (index < 0)
                return -1;

            if (mADList[index].dt == dt)
            {
                return 0;
            }
            else if (mADList[index].dt > dt)
            {
                do
                {
                    index--;
                    if (index < 0)
                        return -1;
                } while (mADList[index].dt > dt);
                return 0;
            }
            else
            {
                do
                {
                    index++;
                    if (index >= mADList.Count)
                        return 1;
                } while (mADList[index].dt < dt);
                return 0;
            }
        }

        /// <summary>
        /// One linear equation over the bolt thicknesses: ai holds a coefficient for each bolt, and
        /// y holds the right-hand side.
        /// </summary>
        private class Formula
        {
            public Formula(int no_x)
            {
                n = no_x;
                ai = new double[no_x];

                for (int i = 0; i < n; i++)
                    ai[i] = 0;
                y = 0;
            }

            public int n;
            public double[] ai;
            public double y;

            /// <summary>
            /// Adds 1 to the coefficient of each listed bolt and adds the thickness to y. Nothing
            /// changes if any index is outside 0..n−1. A bolt listed twice gets 2, as happens when
            /// two angles of one reading fall on the same bolt.
            /// </summary>
            public bool AddData(IEnumerable<int> idxs, int thick)
            {
                foreach (int idx in idxs)
                    if (idx < 0 || idx >= n)
                        return false;

                foreach (int idx in idxs)
                    ai[idx]++;
                y += thick;

                return true;
            }
        }

        /// <summary>
        /// 厚度AD的帧的详细信息
        /// </summary>
        private class FRAME_INFO
        {
            /// <summary>
            /// Time span and ring-list numbers of the cells folded into this frame. The numbers are
            /// used to locate, keep or drop the frame, and to rebuild it.
            /// </summary>
            public DateTime StartTime;
            public DateTime EndTime;
            public int NoStartAD;   //监视到第一个AD时的编号
            public int NoEndAD;

            /// <summary>
            /// Direction and rotation count shared by all cells in the frame; a cell with other
            /// values closes it, through FrameInfoCheckToNew.
            /// </summary>
            public DIRECTION direction;
            public double velocity;
            public int rotationCnt;

            /// <summary>
            /// Nbolts个厚度
            /// </summary>
            public int[] frame;

            /// <summary>
            /// Length of the smoothing equations. It starts at 88, the default NBolts of 44 × 2,
            /// and SolveFormula rebuilds the set when a frame has a different length. Being static,
            /// the set is shared by all frames.
            /// </summary>
            static int virtual_nbolts = 88;
            static List<Formula> virtual_formulas = new List<Formula>();
            /// <summary>
            /// Builds one equation per bolt stating that bolt i minus bolt i+1 equals 0, with the
            /// last bolt paired with the first. Added to the measurements in SolveFormula, these
            /// pull neighbouring bolts toward each other, which gives values to bolts that no
            /// reading covers.
            /// </summary>
            private static void UpdateVirtualFormulas()
            {
                virtual_formulas.Clear();

                for (int i = 0; i < virtual_nbolts; i++)
                {
                    int idx1 = i;
                    int idx2 = i + 1;
                    if (idx2 >= virtual_nbolts) idx2 = 0;

                    Formula f = new Formula(virtual_nbolts);
                    f.ai[idx1] = 1;
                    f.ai[idx2] = -1;

                    virtual_formulas.Add(f);
                }
            }
            static FRAME_INFO()
            {
                UpdateVirtualFormulas();
            }

            /// <summary>
            /// Allocates the per-bolt thickness and appeared arrays and sets every bolt to
            /// NULL_VALUE. It must be called before any other member that touches frame.
            /// </summary>
            public void SetNBolt(int nbolts)
            {
                frame = new int[nbolts];
                appeared = new bool[nbolts];

                for (int i = 0; i < nbolts; i++)
                {
                    ClearFrameValue(i);
                }
            }
            private void ClearFrameValue(int index)
            {
                frame[index] = MyBase.NULL_VALUE;
                appeared[index] = false;
            }


            /// <summary>
            /// Records, per bolt, whether any multi-bolt equation covered it; SolveFormula outputs
            /// NULL_VALUE for bolts still false. The single-index SetFrameValue used in Edge mode
            /// does not set it.
            /// </summary>
            public bool[] appeared;

            /// <summary>
            /// Handle returned by mBulkData.Add for this frame, or −1 while the frame has not been
            /// stored. Clear keeps it, so a rebuilt frame overwrites its stored record through
            /// Change.
            /// </summary>
            public int bookmark = -1;

            /// <summary>
            /// Running sum and count for the current bolt in the Edge mode average.
            /// </summary>
            private int frame_sum = 0;
            private int frame_cnt = 0;

            /// <summary>
            /// 更新frame指示符
            /// </summary>
            public bool HasChanged = false;

            /// <summary>
            /// 做个有效的厚度有反射信号,  即最小厚度不太小.
            /// </summary>
            public bool IsValid = true;

            /// <summary>
            /// Resets the values, equations and solve state for a rebuild. Times, direction,
            /// bookmark and array size are kept. HasChanged is set so that the emptied frame gets
            /// written out.
            /// </summary>
            public void Clear()
            {
                for (int i = 0; i < frame.Count(); i++)
                {
                    ClearFrameValue(i);
                }

                IsValid = true;
                HasChanged = true;

                index_last = -1;
                frame_cnt = 0;
                frame_sum = 0;

                mFormulas.Clear();
                last_solvedt = DateTime.MinValue;
                isTimeToSolve = false;
                canSolve = false;
            }

            /// <summary>
            /// Marks the frame as written, after the bulk store has received it.
            /// </summary>
            public void Submit()
            {
                HasChanged = false;
            }

            /// <summary>
            /// Marks the frame invalid and changed when its rotation count is 0 or when any valid
            /// bolt value is below 1000.
            /// </summary>
            public void CheckForValid()
            {
                if (this.rotationCnt == 0)
                {
                    this.HasChanged = true;
                    this.IsValid = false;
                    return;
                }

                for (int i = 0; i < this.frame.Count(); i++)
                {
                    if (MyBase.ISVALIDATA(this.frame[i]))
                    {
                        if (this.frame[i] < 1000)
                        {
                            this.HasChanged = true;
                            this.IsValid = false;
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Least-squares solve over all measurement equations gathered since the last Clear,
            /// plus the static smoothing equations. The normal equations AᵀA·x = Aᵀy are solved
            /// with Math.NET. The smoothing rows alone are satisfied by any constant vector, but
            /// every measurement row has only positive coefficients. With at least one such row,
            /// which canSolve guarantees, AᵀA is invertible. Results are truncated to int, and
            /// bolts never covered get NULL_VALUE.
            /// </summary>
            public void SolveFormula()
            {
                if (!canSolve) return;

                int nx = frame.Count();

                // Resizes the static smoothing set to this frame's length before it is used.
                if (virtual_nbolts != nx)
                {
                    virtual_nbolts = nx;
                    UpdateVirtualFormulas();
                }

                // One row per measurement plus one per bolt. Measurements are kept between solves,
                // so each solve uses the frame's whole history.
                int nb = mFormulas.Count() + virtual_formulas.Count();

                DenseMatrix A = new DenseMatrix(nb, nx);
                DenseMatrix B = new DenseMatrix(nx, nb);
                DenseVector y = new DenseVector(nb);

                DenseVector x = new DenseVector(nx);

                int idx = 0;
                foreach (Formula f in mFormulas)
                {
                    A.SetRow(idx, f.ai);
                    B.SetColumn(idx, f.ai);
                    y[idx] = f.y;

                    idx++;
                }
                foreach (Formula f in virtual_formulas)
                {
                    A.SetRow(idx, f.ai);
                    B.SetColumn(idx, f.ai);
                    y[idx] = f.y;

                    idx++;
                }

                // C = AᵀA is nx × nx and D = Aᵀy, so the system solved does not grow with the
                // number of readings.
                DenseMatrix C = (DenseMatrix)A.TransposeThisAndMultiply(A);
                DenseVector D = (DenseVector)A.TransposeThisAndMultiply(y);

                x = (DenseVector)C.Solve(D);

                for (int i = 0; i < nx; i++)
                {
                    int v = this.appeared[i] ? (int)x[i] : MyBase.NULL_VALUE;
                    frame[i] = v;
                }

                // Clears both flags so the same equations are not solved again until a new one
                // arrives.
                HasChanged = true;

                isTimeToSolve = false;
                canSolve = false;
            }

            /// <summary>
            /// True once an equation has been added since the last solve.
            /// </summary>
            public bool canSolve = false;
            private List<Formula> mFormulas = new List<Formula>();

            /// <summary>
            /// Solves only when the multi-index SetFrameValue has set isTimeToSolve.
            /// </summary>
            public void CheckToSolveFormula()
            {
                if (isTimeToSolve)
                {
                    SolveFormula();
                }
            }

            /// <summary>
            /// Reading time of the last solve request; requests are spaced at least 5 s apart.
            /// </summary>
            public DateTime last_solvedt = DateTime.MinValue;
            public bool isTimeToSolve = false;

            /// <summary>
            /// Edge mode: averages consecutive readings on the same bolt. A reading for a different
            /// bolt restarts the average, and a bolt visited again later is overwritten by the new
            /// average. Example: 5000 then 5200 on bolt 10 gives 5100; after a reading on bolt 11,
            /// a 4800 on bolt 10 gives 4800. Invalid values and indexes outside the frame are
            /// ignored, and HasChanged is set only when the bolt changes.
            /// </summary>
            public void SetFrameValue(int index, int value, DateTime dt)
            {
                int nx = frame.Count();

                if (index >= nx) return;
                if (index < 0) return;

                if (!MyBase.ISVALIDATA(value)) return;

                if (index_last != index)
                {
                    this.HasChanged = true;

                    frame_cnt = 0;
                    frame_sum = 0;

                    index_last = index;
                }
                frame_sum += value;
                frame_cnt++;

                frame[index] = frame_sum / frame_cnt;
            }

            /// <summary>
            /// Normal and Bag modes: records one equation stating that the listed bolts sum to
            /// value, marks those bolts as appeared and allows a solve. Nothing is recorded if any
            /// index is outside the frame or the value is invalid. A solve is also requested when
            /// the first bolt differs from the last requested one and at least 5 s of reading time
            /// have passed since the previous request.
            /// </summary>
            public void SetFrameValue(IEnumerable<int> indexs, int value, DateTime dt)
            {
                int nx = frame.Count();

                // indexs comes from a deferred Select in the caller, so each loop over it here
                // runs Angle2BoltIndex on the angles again.
                foreach (int idx in indexs)
                {
                    if (idx >= nx) return;
                    if (idx < 0) return;
                }

                if (!MyBase.ISVALIDATA(value)) return;

                Formula f = new Formula(nx);
                f.AddData(indexs, value);
                mFormulas.Add(f);

                foreach (int idx in indexs)
                    appeared[idx] = true;

                canSolve = true;

                if (index_last != indexs.First() && dt - this.last_solvedt >= TimeSpan.FromSeconds(5))
                {
                    index_last = indexs.First();

                    this.last_solvedt = dt;
                    this.isTimeToSolve = true;
                }
            }

            /// <summary>
            /// Bolt of the previous reading in Edge mode, or first bolt of the last solve request
            /// in Normal and Bag modes; −1 after Clear.
            /// </summary>
            int index_last = -1;
        }

        /// <summary>
        /// Recent frames, in a list created with size 6. OnPoll_UpdateFrameInfo removes frames
        /// whose cells are no longer in mADList.
        /// </summary>
        RList<FRAME_INFO> mFrameInfoList;

        /// <summary>
        /// Converts an averaged AD value to a thickness; Init supplies it.
        /// </summary>
        LANROTEC.Thick.Base.Server.AD2ThickHandler AD2Thick;

        /// <summary>
        /// A frame ends when a cell's direction or rotation count differs from the frame's.
        /// </summary>
        private bool FrameInfoCheckToNew(ADCell adcell, FRAME_INFO frameinfo)
        {
            if (adcell.direction != frameinfo.direction
                || adcell.rotationCnt != frameinfo.rotationCnt)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every direction other than FORWARD is stored as BACKWARD.
        /// </summary>
        private LANROTEC.Thick.BulkDataModule.FR_DATA_TYPE Direction2FR_DATA_TYPE(DIRECTION direction)
        {
            if (direction == DIRECTION.FORWARD)
                return LANROTEC.Thick.BulkDataModule.FR_DATA_TYPE.FORWARD;
            else
                return LANROTEC.Thick.BulkDataModule.FR_DATA_TYPE.BACKWARD;
        }

        /// <summary>
        /// Computes angles for the cells from mADListToDoNo onward, in list order. The cursor is
        /// set to each cell before that cell is processed. When a mode method returns false because
        /// the detector has no information yet, the pass ends and the same cell is retried on the
        /// next poll. After a full pass the cursor becomes Index2No(Count), one past the last cell.
        /// </summary>
        private void OnPoll_UpdateADList()
        {
            #region 按编号更新ADList
            int index = mADList.No2Index(mADListToDoNo);
            // A cursor at or past the end means there are no new cells. A negative position means
            // the cursor's cell is no longer in the list, so work resumes at the oldest cell.
            if (index >= mADList.Count) return;
            if (index < 0) index = 0;

            for (int i = index; i < mADList.Count; i++)
            {
                this.mADListToDoNo = mADList.Index2No(i);

                switch (MMode)
                {
                    case MeasureMode.Edge:
                        if (!OnPoll_UpdateADList_Edge(i)) return;
                        break;
                    case MeasureMode.Normal:
                        if (!OnPoll_UpdateADList_Normal(i)) return;
                        break;
                    default:
                        if (!OnPoll_UpdateADList_Bag(i)) return;
                        break;
                }
            }
            this.mADListToDoNo = mADList.Index2No(mADList.Count);
            #endregion
        }

        /// <summary>
        /// Asks the detector for the film at the cell's time, with the fixed arguments 2.3 and 0,
        /// and keeps only angle1. It returns false, so the caller stops and retries, when the
        /// result is 1 (outside the detector's range) or when no info came back.
        /// </summary>
        private bool OnPoll_UpdateADList_Edge(int idx)
        {
            #region 用mFilmInfo重新生成angles

            int ret = mPDetect.GetFilmInfo(
                    out BlowingDetect.FilmInfo fi,
                    mADList[idx].dt,
                    2.3, 0);

            if (ret == 1)
            {
                /* 超范围 */
                return false;
            }

            if (fi == null) return false;

            // Stops without writing if the cursor no longer points at this cell, as happens after
            // mPDetect_FilmInfoChangedEvent moves it.
            if (mADListToDoNo != mADList.Index2No(idx)) return false;

            ADCell adcell = mADList[idx];
            adcell.angles.Clear();
            adcell.angles.Add(fi.angle1);

            adcell.direction = fi.direction;
            adcell.velocity = fi.filmVelocity;
            adcell.rotationCnt = fi.rotationCnt;
            adcell.inCV = fi.inCV;
            #endregion

            return true;
        }

        /// <summary>
        /// Uses FilmWidth and FilmPosH and keeps both angles, giving two bolt positions per
        /// reading.
        /// </summary>
        private bool OnPoll_UpdateADList_Normal(int idx)
        {
            #region 用mFilmInfo重新生成angles

            int ret = mPDetect.GetFilmInfo(
                    out BlowingDetect.FilmInfo fi,
                    mADList[idx].dt,
                    this.FilmWidth,
                    this.FilmPosH);

            if (ret == 1)
            {
                /* 超范围 */
                return false;
            }

            if (fi == null) return false;

            if (mADListToDoNo != mADList.Index2No(idx)) return false;

            ADCell adcell = mADList[idx];

            adcell.angles.Clear();
            adcell.angles.Add(fi.angle1);
            adcell.angles.Add(fi.angle2);

            adcell.direction = fi.direction;
            adcell.velocity = fi.filmVelocity;
            adcell.rotationCnt = fi.rotationCnt;
            adcell.inCV = fi.inCV;

            #endregion

            return true;
        }

        /// <summary>
        /// Looks the film up twice over the width FilmWidth + BagFold0 + BagFold1, at positions
        /// BagFold0 − FilmPosH and BagFold0 + FilmPosH, giving four angles per reading. Both
        /// lookups must succeed. The locals named FilmWidth and FilmPosH hide the properties, which
        /// are reached through this. The angles are stored as other.angle1, angle1, angle2,
        /// other.angle2; direction, velocity, rotation and inCV come from the first lookup.
        /// </summary>
        private bool OnPoll_UpdateADList_Bag(int idx)
        {
            double FilmWidth = (this.FilmWidth + this.BagFold0 + this.BagFold1);
            double FilmPosH = this.BagFold0 - this.FilmPosH;
            #region 用mFilmInfo重新生成angles

            int ret = mPDetect.GetFilmInfo(
                    out BlowingDetect.FilmInfo fi,
                    mADList[idx].dt,
                    FilmWidth,
                    FilmPosH);

            if (ret == 1)
            {
                /* 超范围 */
                return false;
            }

            if (fi == null) return false;

            if (mADListToDoNo != mADList.Index2No(idx)) return false;


            BlowingDetect.FilmInfo fi_another;
            double posH_another = this.BagFold0 + this.FilmPosH;
            // A failed lookup leaves fi_another null, so the cell is retried like the first lookup.
            mPDetect.GetFilmInfo(
                    out  fi_another,
                    mADList[idx].dt,
                    FilmWidth,
                    posH_another);

            if (fi_another == null) return false;

            ADCell adcell = mADList[idx];

            adcell.angles.Clear();

            adcell.angles.Add(fi_another.angle1);

            adcell.angles.Add(fi.angle1);
            adcell.angles.Add(fi.angle2);

            adcell.angles.Add(fi_another.angle2);


            adcell.direction = fi.direction;
            adcell.velocity = fi.filmVelocity;
            adcell.rotationCnt = fi.rotationCnt;
            adcell.inCV = fi.inCV;

            #endregion

            return true;
        }

        private void OnPoll_UpdateFrameInfo()
        {
            #region 按编号帧更新frameinfo信息
            // Folds cells from mADListToDoNo_ToFilmInfo up to mADListToDoNo, which already have
            // angles, into frames. After a rewind the start can fall inside an existing frame;
            // that frame and the ones after it are then cleared and refilled rather than new
            // frames being appended.
            int adidx_begin = mADList.No2Index(mADListToDoNo_ToFilmInfo);
            if (adidx_begin >= mADList.Count) return;
            if (adidx_begin < 0) adidx_begin = 0;

            int frmidx;

            // Without a rewind, work continues in the newest frame.
            if (mFrameInfoList.Count > 0)
                frmidx = mFrameInfoList.Count - 1;
            else
                frmidx = 0;

            /* 清除小于正在做的ADLIST信息 ;tofilminfo是成功计算的起始点  */
            int tofilminfo_pos;
            int doing_pos;
            // Drops frames whose first or last cell is no longer in mADList, then resumes at the
            // first frame whose last cell is at or after the start cell. Example: with frames
            // ending at positions 40, 90 and 130 and the start at 95, work resumes in frame 2.
            for (int i = 0; i < mFrameInfoList.Count; i++)
            {
                FRAME_INFO fi = mFrameInfoList[i];
                if (!GetFilmInfoADIndex(fi, out tofilminfo_pos, out doing_pos))
                {
                    mFrameInfoList.RemoveAt(i);
                    i--;
                    continue;
                }

                if (adidx_begin <= doing_pos)
                {
                    /* 待追赶的目标 */
                    frmidx = i;
                    break;
                }
            }

            // Only cells before the angle cursor are used, because later cells have no angles yet.
            int frmidx_last = mADList.No2Index(mADListToDoNo);
            for (int i = adidx_begin; i < mADList.Count; i++)
            {
                if (i >= frmidx_last) break;

                ADCell adcell = mADList[i];

                FRAME_INFO frameinfo;
                // Past the last frame, a new frame is opened at this cell and sized to the current
                // NBolts.
                if (frmidx >= mFrameInfoList.Count)
                {
                    frameinfo = new FRAME_INFO();
                    frameinfo.StartTime = adcell.dt;
                    frameinfo.EndTime = adcell.dt;
                    frameinfo.direction = adcell.direction;
                    frameinfo.velocity = adcell.velocity;
                    frameinfo.rotationCnt = adcell.rotationCnt;
                    frameinfo.NoStartAD = mADList.Index2No(i);
                    frameinfo.NoEndAD = mADList.Index2No(i);
                    frameinfo.SetNBolt(NBolts);

                    mFrameInfoList.RAdd(frameinfo);

                    frmidx = mFrameInfoList.Count - 1;
                }
                else
                {
                    frameinfo = mFrameInfoList[frmidx];

                    // The cell lies inside the frame's old range, so this frame is being rebuilt.
                    // It restarts at this cell and is cleared, keeping its bookmark so that the
                    // stored record is replaced.
                    if (i <= mADList.No2Index(frameinfo.NoEndAD))
                    {
                        frameinfo.StartTime = adcell.dt;
                        frameinfo.EndTime = adcell.dt;
                        frameinfo.direction = adcell.direction;
                        frameinfo.velocity = adcell.velocity;
                        frameinfo.rotationCnt = adcell.rotationCnt;
                        frameinfo.NoStartAD = mADList.Index2No(i);
                        frameinfo.NoEndAD = mADList.Index2No(i);
                        frameinfo.Clear();
                    }
                }



                /* 检查新一帧, 并重复下帧 */
                if (FrameInfoCheckToNew(adcell, frameinfo))
                {
                    /* 一张的厚度帧的传送 ---开始 */
                    #region 一张的厚度帧的传送
                    int[] frame;

                    // The frame is complete. Normal and Bag frames are solved once more so the
                    // event carries their final values; Edge values are already averages.
                    switch (MMode)
                    {
                        case MeasureMode.Edge:
                            break;
                        case MeasureMode.Normal:
                            frameinfo.SolveFormula();
                            break;
                        case MeasureMode.Bag:
                            frameinfo.SolveFormula();
                            break;
                    }

                    frame = frameinfo.frame;
                    #region 厚度帧的重新排序
                    // Dictionary keys and values are the 1-based map numbers minus 1. In a map
                    // that passed checkParamErr_map no OldNo repeats, so Add does not meet a
                    // duplicate key.
                    if (IsUsedMap)
                    {
                        Dictionary<int, int> map = new Dictionary<int, int>();
                        for (int j = 0; j < Map.Count(); j++)
                            map.Add(Map[j].OldNo - 1, Map[j].NewNo - 1);

                        frame = frameinfo.frame.Map(map);
                    }
                    #endregion

                    // The event receives the mapped array when IsUsedMap is set, and
                    // frameinfo.frame otherwise.
                    if (DataEvent != null)
                    {
                        DataEvent(this, new RenZiJiaDataEventArgs()
                        {
                            Time = frameinfo.StartTime,
                            EndTime = frameinfo.EndTime,
                            RotationCnt = frameinfo.rotationCnt,
                            Direction = frameinfo.direction,
                            RotatePeriod = mPDetect.RenZiJiaPeriod,
                            Frame = frame
                        });
                    }
                    #endregion
                    /* 将超出部分重复下 */

                    /* 一张的厚度帧的传送 ---结束 */

                    frmidx++;
                    // Moves to the next frame and processes the same cell again, so the cell that
                    // closed this frame opens or refills the next one.
                    i--;
                    continue;
                }

                /* 设置frame的有效值 */
                int tempvalue = AD2Thick(adcell.ad);
                // Edge writes the thickness to one bolt. Normal and Bag multiply it by the number
                // of angles, 2 or 4, because their equation sums the covered bolts, so the reading
                // is treated as their mean. Example: a Normal reading of 50 over bolts 10 and 30
                // gives x10 + x30 = 100.
                switch (MMode)
                {
                    case MeasureMode.Edge:
                        frameinfo.SetFrameValue(Angle2BoltIndex(adcell.angles.First()), tempvalue, adcell.dt);
                        break;
                    case MeasureMode.Normal:
                        var indexs_n = adcell.angles.Select(a => Angle2BoltIndex(a));
                        frameinfo.SetFrameValue(indexs_n, tempvalue * 2, adcell.dt);
                        break;
                    default:
                        var indexs = adcell.angles.Select(a => Angle2BoltIndex(a));
                        frameinfo.SetFrameValue(indexs, tempvalue * 4, adcell.dt);
                        break;
                }

                /* 修改截至出 */
                frameinfo.EndTime = adcell.dt;
                // Extends the frame to this cell so that a later pass can tell which cells it
                // covers.
                frameinfo.NoEndAD = mADList.Index2No(i);
            }

            // Every cell before the angle cursor is now in a frame.
            this.mADListToDoNo_ToFilmInfo = mADListToDoNo;

            // Solves every frame that has new equations, then writes the changed frames to the
            // bulk store. An existing record is replaced through Change. If there is no record, or
            // Change fails, the store is saved and a new record added, and its handle becomes the
            // frame's bookmark.
            for (int i = 0; i < mFrameInfoList.Count; i++)
            {
                FRAME_INFO fi = mFrameInfoList[i];

                switch (MMode)
                {
                    case MeasureMode.Edge:
                        break;
                    case MeasureMode.Normal:
                        fi.SolveFormula();
                        break;
                    case MeasureMode.Bag:
                        fi.SolveFormula();
                        break;
                }

                if (fi.HasChanged)
                {

                    if (fi.bookmark != -1)
                    {
                        int[] frame = fi.frame;
                        #region 厚度帧的重新排序
                        if (IsUsedMap)
                        {
                            Dictionary<int, int> map = new Dictionary<int, int>();
                            for (int j = 0; j < Map.Count(); j++)
                                map.Add(Map[j].OldNo - 1, Map[j].NewNo - 1);

                            frame = fi.frame.Map(map);
                        }
                        #endregion
                        if (!mBulkData.Change(
                            fi.bookmark, 0,
                            frame,
                            Direction2FR_DATA_TYPE(fi.direction),
                            fi.StartTime))
                        {
                            /* 设置失败了,只好重新增加一个的了 */
                            fi.bookmark = -1;
                        }
                    }

                    if (fi.bookmark == -1)
                    {
                        mBulkData.Save();
                        int[] frame = fi.frame;
                        if (IsUsedMap)
                        {
                            Dictionary<int, int> map = new Dictionary<int, int>();
                            for (int j = 0; j < Map.Count(); j++)
                                map.Add(Map[j].OldNo - 1, Map[j].NewNo - 1);

                            frame = fi.frame.Map(map);
                        }
                        /* 新增加一个 */
                        fi.bookmark = mBulkData.Add(frame, Direction2FR_DATA_TYPE(fi.direction), fi.StartTime);

                        // Each newly added record lets EPCA10 begin its next sample once
                        // SampleInterval has elapsed.
                        if (EPCType == RenZiJiaFixEPCType.EPCA10)
                            mEPCA10.CheckToSample();
                    }

                    // Clears HasChanged so the frame is written again only after it changes.
                    fi.Submit();
                }
            }
            #endregion
        }


        #endregion
        /// <summary>
        /// One poll cycle: the EPC state first, then angles for new cells, then frames from those
        /// cells, then the film-length search. The frame stage must follow the angle stage, because
        /// it only reads cells the angle stage has already passed.
        /// </summary>
        protected override void OnPoll()
        {
            if (this.EPCType == RenZiJiaFixEPCType.EPCA10)
                mEPCA10.OnPoll();

            OnPoll_UpdateADList();
            OnPoll_UpdateFrameInfo();

            mCalFilmLen.OnPoll();
        }

        /// <summary>
        /// Marks the module running, prepares the bulk store for pushing, and registers the base
        /// class's onpoll_func with PollModule at a one-second period. Init must have set mBulkData
        /// before this runs.
        /// </summary>
        public override bool Start()
        {
            this.IsRunning = true;
            mBulkData.InitPush();
            FObjBase.PollModule.Current.Poll_Config(FObjBase.PollModule.POLL_CONFIG.SINGLE,
                    onpoll_func, TimeSpan.FromSeconds(1));

            return true;
        }

        #region XML保存和加载
        /// <summary>
        /// Loads the saved properties from renzijiafix.xml using the names returned by
        /// GetSavePropertyNames.
        /// </summary>
        private bool Load()
        {
            return SaveToXmlHepler.Load("renzijiafix.xml", this);
        }

        /// <summary>
        /// Private; within this class only Apply calls it.
        /// </summary>
        private void Save()
        {
            SaveToXmlHepler.Save("renzijiafix.xml", this);
        }
        #endregion

        /// <summary>
        /// Drives an EPC device through two digital outputs and reads two inputs, cycling STOP →
        /// START → WAITFOR_SAMPLE → SAMPLE → WAITFOR_EDGE → WAITFOR_NEXT. OnPoll advances the
        /// states, the time-grid handler averages readings during SAMPLE, and the input handler
        /// starts or stops the cycle from the in_epc_enable_bit input. Start, Stop, CheckToSample,
        /// OnPoll and both event handlers do nothing while Enable is false.
        /// </summary>
        private class EPCA10 : INotifyPropertyChanged
        {
            enum STATE
            {
                STOP = 0,
                START, WAITFOR_SAMPLE,
                SAMPLE, WAITFOR_EDGE, WAITFOR_NEXT
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)] bool enable = false;
            /// <summary>
            /// The owner sets it from EPCType. Switching it off stops the cycle, as handled in
            /// EPCA10_PropertyChanged.
            /// </summary>
            public bool Enable
            {
                get { return enable; }
                set
                {
                    if (enable == value) return;
                    enable = value;

                    this.NotifyPropertyChanged(new PropertyChangedEventArgs("Enable"));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)] TimeSpan sampleconsume = TimeSpan.FromSeconds(2);
            public TimeSpan SampleConsume
            {
                get { return sampleconsume; }
                set
                {
                    if (TimeSpan.Equals(sampleconsume, value)) return;
                    sampleconsume = value;

                    this.NotifyPropertyChanged(new PropertyChangedEventArgs("SampleConsume"));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)] TimeSpan sampleinterval = TimeSpan.FromMinutes(45);
            public TimeSpan SampleInterval
            {
                get { return sampleinterval; }
                set
                {
                    if (TimeSpan.Equals(sampleinterval, value)) return;
                    sampleinterval = value;

                    this.NotifyPropertyChanged(new PropertyChangedEventArgs("SampleInterval"));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)] TimeSpan sampletimer = TimeSpan.Zero;
            /// <summary>
            /// Time since the last sample, counted in whole seconds by OnPoll in WAITFOR_NEXT. It
            /// stops growing once it reaches SampleInterval and is reset to zero when a sample
            /// starts.
            /// </summary>
            public TimeSpan SampleTimer    //用于显示
            {
                get { return sampletimer; }
                set
                {
                    if (TimeSpan.Equals(sampletimer, value)) return;
                    sampletimer = value;

                    this.NotifyPropertyChanged(new PropertyChangedEventArgs("SampleTimer"));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)] TimeSpan backedgewait = TimeSpan.FromSeconds(5);
            public TimeSpan BackEdgeWait
            {
                get { return backedgewait; }
                set
                {
                    if (TimeSpan.Equals(backedgewait, value)) return;
                    backedgewait = value;

                    this.NotifyPropertyChanged(new PropertyChangedEventArgs("BackEdgeWait"));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)] bool isbtnselfhold = true;
            public bool IsBtnSelfHold
            {
                get { return isbtnselfhold; }
                set
                {
                    if (isbtnselfhold == value) return;
                    isbtnselfhold = value;

                    this.NotifyPropertyChanged(new PropertyChangedEventArgs("IsBtnSelfHold"));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)] int samplead = -1;
            /// <summary>
            /// Last valid EPC average; −1 at first and after an average that was not valid data.
            /// </summary>
            public int SampleAD
            {
                get { return samplead; }
                set
                {
                    if (samplead == value) return;
                    samplead = value;

                    this.NotifyPropertyChanged(new PropertyChangedEventArgs("SampleAD"));
                }
            }

            /// <summary>
            /// 是否采样中
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] bool isrunning = false;
            /// <summary>
            /// Whether the EPC cycle is on. SetRunning and ClearRunning mirror it to the running
            /// output.
            /// </summary>
            public bool IsRunning
            {
                get { return isrunning; }
                set
                {
                    if (isrunning == value) return;
                    isrunning = value;

                    this.NotifyPropertyChanged(new PropertyChangedEventArgs("IsRunning"));
                }
            }

            /// <summary>
            /// Bit numbers here start at 1; each use subtracts 1 before calling MyBase.CHECKBIT or
            /// MyBase.BIT.
            /// </summary>
            const int in_epc_alarm_bit = 12;
            const int in_epc_enable_bit = 6;

            const int out_epc_isrunning_bit = 1;
            const int out_epc_sample_bit = 2;

            /// <summary>
            /// SampleBegin is when averaging started, GoSampleBegin when GoSample was issued, and
            /// GoBackBegin when GoBack was issued. GoSampleConsume is the measured time from
            /// GoSample to the alarm input, and it is reused as the wait for the return trip.
            /// </summary>
            DateTime SampleBegin;
            DateTime GoBackBegin;
            DateTime GoSampleBegin;
            List<int> sampledata = new List<int>();
            /// <summary>
            /// Sample time collected during SAMPLE, counted as Ts times the number of readings.
            /// </summary>
            TimeSpan sampleConsumeTimer = TimeSpan.Zero;
            TimeSpan GoSampleConsume;

            STATE State = STATE.STOP;

            public event GM_BlowingFix.EPCSampledEventHandler Sampled;

            BriveNia.IQuaviVo mQuaviVo;
            public EPCA10(BriveNia.IQuaviVo quavivo)
            {
                mQuaviVo = quavivo;

                mQuaviVo.IStatusChangedEvent += new BriveNia.IStatusChangedEventHandler(mQuaviVo_IStatusChangedEvent);
                mQuaviVo.TimeGridEvent += new BriveNia.TimeGridEventHandler(mQuaviVo_TimeGridEvent);

                this.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(EPCA10_PropertyChanged);
            }

            /// <summary>
            /// Turning Enable off forces STOP, clears the running output and calls GoBack directly.
            /// Stop is not used here because it returns early once Enable is false.
            /// </summary>
            void EPCA10_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Enable")
                {
                    if (Enable == false)
                    {
                        State = STATE.STOP;
                        ClearRunning();
                        GoBack();
                    }
                }
            }

            /// <summary>
            /// Acts only in SAMPLE, and only for batches stamped at or after SampleBegin. Readings
            /// are appended and their span, Ts × count, is added. Example with Ts of 10 ms and 10
            /// readings per batch: each batch adds 100 ms, so the default 2 s needs 20 batches. The
            /// average is published and raised through Sampled only if it is valid data; otherwise
            /// SampleAD becomes −1. In either case FinishSample sends the device back.
            /// </summary>
            void mQuaviVo_TimeGridEvent(object sender, BriveNia.TimeGridEventArgs e)
            {
                if (Enable == false)
                    return;

                if (State != STATE.SAMPLE)
                    return;

                TimeSpan ts = e.Ts;
                DateTime time = e.Time;
                int[] data = e.Data;

                if (time < SampleBegin)
                    return;

                sampledata.AddRange(data);
                sampleConsumeTimer = sampleConsumeTimer.Add(TimeSpan.FromTicks(ts.Ticks * data.Length));
                if (sampleConsumeTimer >= this.SampleConsume)
                {
                    int v = MyMath.Avg(sampledata.ToArray());
                    if (MyBase.ISVALIDATA(v))
                    {
                        this.SampleAD = v;

                        if (Sampled != null)
                            Sampled(this.SampleAD);
                    }
                    else
                    {
                        this.SampleAD = -1;
                    }

                    FinishSample();
                }
            }

            /// <summary>
            /// Acts only when the enable input bit changed. With IsBtnSelfHold the input is read as
            /// a level: a clear bit starts the cycle and a set bit stops it. Without it the input
            /// acts as a push button: each change to clear toggles between start and stop, and
            /// changes to set are ignored.
            /// </summary>
            void mQuaviVo_IStatusChangedEvent(object sender, BriveNia.IStatusChangedEventArgs e)
            {
                if (Enable == false)
                    return;

                if (MyBase.CHECKBIT((uint)e.IChanged, in_epc_enable_bit - 1))
                {
                    if (IsBtnSelfHold)
                    {
                        if (!MyBase.CHECKBIT((uint)e.IStatus, in_epc_enable_bit - 1))
                        {
                            if (!IsRunning)
                            {
                                Start();
                            }
                        }
                        else
                        {
                            if (IsRunning)
                            {
                                Stop();
                            }
                        }
                    }
                    else
                    {
                        if (!MyBase.CHECKBIT((uint)e.IStatus, in_epc_enable_bit - 1))
                        {
                            if (!IsRunning)
                            {
                                Start();
                            }
                            else
                            {
                                Stop();
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Sets START and raises the running output; the sequence itself begins on the next
            /// OnPoll. Calling it mid-cycle restarts the sequence from the beginning.
            /// </summary>
            public void Start()
            {
                if (Enable == false)
                    return;

                State = STATE.START;
                SetRunning();
            }

            /// <summary>
            /// Returns to STOP, clears the running output and calls GoBack.
            /// </summary>
            public void Stop()
            {
                if (Enable == false)
                    return;

                State = STATE.STOP;
                ClearRunning();
                GoBack();
            }

            /// <summary>
            /// Passes the bit as the mask and its complement as the value, the opposite of
            /// ClearRunning. CheckIsRunning likewise treats a clear OStatus bit as running.
            /// </summary>
            void SetRunning()
            {
                IsRunning = true;
                mQuaviVo.SetOutput((ushort)MyBase.BIT(out_epc_isrunning_bit - 1), (ushort)~MyBase.BIT(out_epc_isrunning_bit - 1));
            }

            void ClearRunning()
            {
                IsRunning = false;
                mQuaviVo.SetOutput((ushort)MyBase.BIT(out_epc_isrunning_bit - 1), (ushort)MyBase.BIT(out_epc_isrunning_bit - 1));
            }

            bool CheckIsRunning()
            {
                if (!MyBase.CHECKBIT((uint)mQuaviVo.OStatus, out_epc_isrunning_bit - 1))
                    return true;
                else
                    return false;
            }

            /// <summary>
            /// GoSample and GoBack write the sample output in the same two opposite ways that
            /// SetRunning and ClearRunning write the running output.
            /// </summary>
            void GoSample()
            {
                mQuaviVo.SetOutput((ushort)MyBase.BIT(out_epc_sample_bit - 1), (ushort)~MyBase.BIT(out_epc_sample_bit - 1));
            }

            void GoBack()
            {
                mQuaviVo.SetOutput((ushort)MyBase.BIT(out_epc_sample_bit - 1), (ushort)MyBase.BIT(out_epc_sample_bit - 1));
            }

            /// <summary>
            /// True when the in_epc_alarm_bit input reads clear; WAITFOR_SAMPLE waits for this
            /// before sampling starts.
            /// </summary>
            bool IsAlarm()
            {
                if (!MyBase.CHECKBIT((uint)mQuaviVo.IStatus, in_epc_alarm_bit - 1))
                    return true;
                else
                    return false;
            }

            /// <summary>
            /// True from WAITFOR_SAMPLE until WAITFOR_EDGE ends; GM_BlowingFix replaces readings
            /// with NULL_VALUE in these states. START and WAITFOR_NEXT are not included.
            /// </summary>
            public bool IsSampling()
            {
                switch (State)
                {
                    case STATE.SAMPLE:
                    case STATE.WAITFOR_SAMPLE:
                    case STATE.WAITFOR_EDGE:
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Begins the return trip; the wait in OnPoll's WAITFOR_EDGE is measured from
            /// GoBackBegin.
            /// </summary>
            void FinishSample()
            {
                State = STATE.WAITFOR_EDGE;
                GoBack();
                GoBackBegin = DateTime.Now;
            }


            /// <summary>
            /// 上层注意采样后，设置厚度帧号时，要清除厚度帧信息结构。
            /// </summary>
            public void CheckToSample()
            {
                // Starts sampling again once SampleTimer has reached SampleInterval, provided the
                // cycle is enabled and running. GM_BlowingFix calls it after each new bulk record.
                if (Enable == false)
                    return;

                if (!IsRunning)
                    return;

                if (SampleTimer >= SampleInterval)
                {
                    Start();
                }
            }

            /// <summary>
            /// Advances at most one state per call. STOP clears a running output that is still set.
            /// START clears the data and the timer, issues GoSample and then waits for the alarm
            /// input. SAMPLE itself is handled by the time-grid handler.
            /// </summary>
            public void OnPoll()
            {
                if (Enable == false)
                    return;

                switch (State)
                {
                    case STATE.STOP:
                        if (CheckIsRunning())
                            ClearRunning();
                        break;
                    case STATE.START:
                        sampledata.Clear();

                        SampleTimer = TimeSpan.Zero;

                        GoSample();

                        GoSampleBegin = DateTime.Now;

                        State = STATE.WAITFOR_SAMPLE;
                        break;
                    case STATE.WAITFOR_SAMPLE:
                        if (IsAlarm())
                        {
                            // The measured travel time is reused in WAITFOR_EDGE, so the return
                            // trip gets as long as the outward trip plus BackEdgeWait. Example: an
                            // alarm after 3 s with the default 5 s gives 8 s.
                            GoSampleConsume = DateTime.Now - GoSampleBegin;

                            State = STATE.SAMPLE;

                            SampleBegin = DateTime.Now;
                            sampleConsumeTimer = TimeSpan.Zero;
                        }
                        break;
                    case STATE.SAMPLE:

                        break;
                    case STATE.WAITFOR_EDGE:
                        if ((DateTime.Now - GoBackBegin) >= GoSampleConsume + BackEdgeWait)
                        {
                            State = STATE.WAITFOR_NEXT;
                        }
                        break;
                    case STATE.WAITFOR_NEXT:
                        // Adds one second per call, which matches real time only at the one-second
                        // period Start passes to Poll_Config.
                        if (SampleTimer < SampleInterval)
                        {
                            SampleTimer += TimeSpan.FromSeconds(1);
                        }
                        break;
                }
            }

            #region INotifyPropertyChanged Members

            public event PropertyChangedEventHandler PropertyChanged;

            protected void NotifyPropertyChanged(PropertyChangedEventArgs eventArgs)
            {
                PropertyChangedEventHandler handler = this.PropertyChanged;
                if (handler != null)
                {
                    handler(this, eventArgs);
                }
            }
            #endregion
        }

        #region 计算胶片长度, 以便计算厚度

        /// <summary>
        /// Searches film lengths within FilmLength ± FLRange for the one at which two consecutive
        /// rotations give the most similar profiles. A step counter walks through four steps: fix a
        /// rotation (1), get bounding times from the detector (2), copy those cells (3), and run
        /// the sweep on a low-priority background thread (4). Step 5 waits until the thread resets
        /// the counter to 0. OnPoll runs the steps at most once every 30 s.
        /// </summary>
        private class CalFilmLen
        {
            GM_BlowingFix mRenZiJiaFix;
            public CalFilmLen(GM_BlowingFix renzijiafix)
            {
                mRenZiJiaFix = renzijiafix;
            }

            /// <summary>
            /// Each write goes to the owner's CalState and raises its notification on the calling
            /// thread, including the background thread.
            /// </summary>
            string State
            {
                set
                {
                    mRenZiJiaFix.CalState = value;
                }
            }

            double MaxR
            {
                get
                {
                    return mRenZiJiaFix.MaxR;
                }
                set
                {
                    mRenZiJiaFix.MaxR = value;
                }
            }

            double MaxRFilmLength
            {
                get
                {
                    return mRenZiJiaFix.MaxRFilmLength;
                }
                set
                {
                    mRenZiJiaFix.MaxRFilmLength = value;
                }
            }

            /// <summary>
            /// The lower end of the window is FilmLength − FLRange, and MaxFilmLength below adds
            /// FLRange instead.
            /// </summary>
            double MinFilmLength
            {
                get
                {
                    return mRenZiJiaFix.mPDetect.FilmLength - mRenZiJiaFix.FLRange;
                }
            }

            double MaxFilmLength
            {
                get
                {
                    return mRenZiJiaFix.mPDetect.FilmLength + mRenZiJiaFix.FLRange;
                }
            }

            double FilmLength
            {
                get
                {
                    return mRenZiJiaFix.mPDetect.FilmLength;
                }
            }


            /// <summary>
            /// Cloned cells for the search window. They belong to this search alone, so CalR can
            /// overwrite their angles on its own thread.
            /// </summary>
            List<GM_BlowingFix.ADCell> mADList = new List<GM_BlowingFix.ADCell>();
            /// <summary>
            /// Clone of the owner's detector, whose FilmLength CalR changes for each candidate.
            /// </summary>
            BlowingDetect mRDetect;

            /// <summary>
            /// Rotation count the search is built around; the profiles come from rotations
            /// RotationCnt − 2 and RotationCnt − 1.
            /// </summary>
            int RotationCnt = 3;
            DateTime TimeOfMin = DateTime.MinValue;
            DateTime TimeOfMax = DateTime.MinValue;

            /// <summary>
            /// 0 means idle, 1 to 4 are pending steps, and 5 means calculating.
            /// </summary>
            int step = 0;
            DateTime dt_onpoll = DateTime.MinValue;

            /// <summary>
            /// Starts only from idle (step 0). It resets the state, disposes any previous detector
            /// clone, and runs the first poll at once because dt_onpoll has been cleared.
            /// </summary>
            public void Start()
            {
                if (step == 0)
                {
                    step = 1;
                    dt_onpoll = DateTime.MinValue;

                    RotationCnt = 3;
                    TimeOfMin = DateTime.MinValue;
                    TimeOfMax = DateTime.MinValue;

                    mADList.Clear();
                    if (mRDetect != null)
                    {
                        mRDetect.Dispose();
                        mRDetect = null;
                    }

                    OnPoll();
                }
            }

            /// <summary>
            /// Returns true when a step finished, so the next step may run in the same OnPoll. A
            /// failed Step03 that cleared TimeOfMin goes back to step 2. Step 4 starts the thread
            /// and returns false.
            /// </summary>
            bool Poll()
            {
                switch (step)
                {
                    case 1:
                        if (Step01())
                        {
                            step = 2;
                            return true;
                        }
                        break;
                    case 2:
                        if (Step02())
                        {
                            step = 3;
                            return true;
                        }
                        break;
                    case 3:
                        if (Step03())
                        {
                            step = 4;
                            return true;
                        }
                        if (TimeOfMin == DateTime.MinValue)
                        {
                            step = 2;
                        }
                        break;
                    case 4:
                        Step04();
                        step = 5;
                        break;
                    default:
                        break;
                }
                return false;
            }

            /// <summary>
            /// The 30 s throttle applies from the first call after Start onward.
            /// </summary>
            public void OnPoll()
            {
                DateTime dt_now = DateTime.Now;
                if (dt_onpoll != DateTime.MinValue && (dt_now - dt_onpoll) < TimeSpan.FromSeconds(30))
                    return;
                dt_onpoll = dt_now;

                while (Poll()) ;
            }

            /// <summary>
            /// Uses the detector's current rotation count, but at least 3, so RotationCnt − 2 is
            /// never below 1. Both branches finish the step.
            /// </summary>
            private bool Step01()
            {
                if (mRenZiJiaFix.mPDetect.RotationCnt < 3)
                {
                    RotationCnt = 3;
                    State = "RotationCnt=3 Wait";

                    return true;
                }
                else
                {
                    RotationCnt = mRenZiJiaFix.mPDetect.RotationCnt;
                    return true;
                }
            }

            /// <summary>
            /// Waits until the detector has reached RotationCnt, then asks GetLimitTime for a time
            /// for rotation RotationCnt − 2 with min_fl and one for RotationCnt with max_fl.
            /// ISFURTURE means wait. NOEXIST or any other result that is not OK moves on to the
            /// next rotation. Only when both results are OK are the times kept.
            /// </summary>
            private bool Step02()
            {
                if (RotationCnt > mRenZiJiaFix.mPDetect.RotationCnt)
                {
                    State = "RotationCnt=" + RotationCnt.ToString() + ">" + mRenZiJiaFix.mPDetect.RotationCnt.ToString() + " Wait";
                    return false;
                }

                double min_fl = MinFilmLength;
                double max_fl = MaxFilmLength;
                DateTime min_time;
                DateTime max_time;
                BlowingDetect.GetLimitTimeResult gltr1, gltr2;

                gltr1 = mRenZiJiaFix.mPDetect.GetLimitTime(RotationCnt - 2, min_fl, out min_time);
                gltr2 = mRenZiJiaFix.mPDetect.GetLimitTime(RotationCnt, max_fl, out max_time);
                string str = "[min_fl=" + min_fl.ToString() + "m (" + min_time.ToLongTimeString() + ") " + gltr1.ToString() + "],"
         + "[max_fl=" + max_fl.ToString() + "m (" + max_time.ToLongTimeString() + ") " + gltr2.ToString() + "] ";
                if ((gltr1 == BlowingDetect.GetLimitTimeResult.NOEXIST) || (gltr2 == BlowingDetect.GetLimitTimeResult.NOEXIST))
                {
                    RotationCnt++;
                    str += "Wait " + "不可能存在的错误 " + "" + "NOEXIST" + ", RotationCnt=" + RotationCnt.ToString();
                    State = str;
                    return false;
                }
                else if ((gltr1 == BlowingDetect.GetLimitTimeResult.ISFURTURE) || (gltr2 == BlowingDetect.GetLimitTimeResult.ISFURTURE))
                {
                    str += "Wait ,it is the one！！！！";
                    State = str;
                    return false;
                }
                else if ((gltr1 != BlowingDetect.GetLimitTimeResult.OK) || (gltr2 != BlowingDetect.GetLimitTimeResult.OK))
                {
                    RotationCnt++;
                    str += "Wait " + "不可能存在的错误 " + "" + "?????" + ", RotationCnt=" + RotationCnt.ToString();
                    State = str;
                    return false;
                }

                TimeOfMin = min_time;
                TimeOfMax = max_time;

                return true;
            }

            /// <summary>
            /// Locates both times in the owner's mADList. A start time already before the list (−1)
            /// abandons this rotation, and Poll returns to step 2; a time not yet reached (1) means
            /// wait. An end time before the list while the start is in it throws. Otherwise the
            /// cells from TimeOfMin to TimeOfMax and the detector are cloned, so the calculation
            /// works on fixed copies.
            /// </summary>
            private bool Step03()
            {
                int i_min = -1;
                int i_max = -1;

                int res;

                res = mRenZiJiaFix.ADListFastSearchIndex(TimeOfMin, out i_min);

                string str = "TimeOfMin(" + TimeOfMin.ToLongTimeString() + ") (" + i_min.ToString() + ") ";
                if (res == -1)
                {
                    str += " " + "PAST";
                    State = str;

                    RotationCnt++;
                    TimeOfMin = DateTime.MinValue;
                    TimeOfMax = DateTime.MinValue;

                    return false;
                }
                else if (res == 1)
                {
                    str += " " + "FUTURE";
                    State = str;

                    return false;
                }

                res = mRenZiJiaFix.ADListFastSearchIndex(TimeOfMax, out i_max);
                str += " TimeOfMax(" + TimeOfMax.ToLongTimeString() + ") (" + i_max.ToString() + ")";

                if (res == -1)
                {
                    throw new ArgumentOutOfRangeException("min_time 在列表中, 但max_time在列表前");
                }
                else if (res == 1)
                {
                    str += " " + "FUTURE";
                    return false;
                }



                for (int i = i_min; i <= i_max; i++)
                {
                    mADList.Add(mRenZiJiaFix.mADList[i].Clone());
                }

                mRDetect = mRenZiJiaFix.mPDetect.Clone();
                str += " " + "READY";
                State = str;

                return true;
            }

            /// <summary>
            /// The thread runs in the background at the lowest priority, so the sweep neither holds
            /// up polling nor keeps the process alive.
            /// </summary>
            private void Step04()
            {
                System.Threading.Thread t = new System.Threading.Thread(Cal);
                t.Priority = System.Threading.ThreadPriority.Lowest;

                t.IsBackground = true;
                t.Start();
            }

            /// <summary>
            /// Sweeps the film length from min_fl to max_fl in steps of 0.1, keeps the length with
            /// the largest CalR and publishes it. With FilmLength 30 and FLRange 5 that is about
            /// 101 lengths from 25.0 to 35.0. Repeated floating-point addition can push the last
            /// one just past the bound. Setting step to 0 at the end lets CalFilmLength start a new
            /// search.
            /// </summary>
            private void Cal()
            {
                double min_fl = MinFilmLength;
                double max_fl = MaxFilmLength;

                double maxR = -1;
                double maxR_fl = -1;

                // Score at the detector's current length, shown in the status beside the best
                // score for comparison.
                double currr = CalR(FilmLength);

                string str;
                for (double fl = min_fl; fl <= max_fl; fl += 0.1)
                {
                    double r = CalR(fl);
                    if (r > maxR)
                    {
                        maxR = r;
                        maxR_fl = fl;
                    }

                    str = "Cal" +
                        " (" + ((fl - min_fl) / (max_fl - min_fl) * 100).ToString("F0") + "" + "/" + "100)" +
                        " [" + r.ToString("F3") + "," + fl.ToString("N1") + "m]" +
                        " MaxR=[" + maxR.ToString("F3") + "," + maxR_fl.ToString("N1") + "m]" +
                        " CurrR=[" + currr.ToString("F3") + "," + FilmLength.ToString("N1") + "m]";
                    State = str;
                }

                MaxR = maxR;
                MaxRFilmLength = maxR_fl;
                State = "Cal OK";

                step = 0;
            }

            /// <summary>
            /// Scores one candidate film length. Every copied cell's angles are recomputed with the
            /// clone set to that length. Two 120-bin profiles at 3° per bin are then built, one
            /// from rotation RotationCnt − 2 and one from RotationCnt − 1, and the method returns
            /// MyMath.Correl of the two. If any cell gets no film info the score is 0.
            /// </summary>
            private double CalR(double filmLength)
            {
                mRDetect.FilmLength = filmLength;

                for (int i = 0; i < mADList.Count(); i++)
                {
                    GM_BlowingFix.ADCell adcell = mADList[i];

                    int ret = mRDetect.GetFilmInfo(
                            out BlowingDetect.FilmInfo fi,
                            mADList[i].dt,
                            2.3, 0);

                    if (ret != 0)
                    {
                        return 0;
                    }

                    adcell.direction = fi.direction;
                    adcell.angles.Clear();
                    adcell.angles.Add(fi.angle1);
                    adcell.angles.Add(fi.angle2);
                    adcell.rotationCnt = fi.rotationCnt;
                    adcell.velocity = fi.filmVelocity;
                    adcell.inCV = fi.inCV;
                }


                // Bins start as NULL_VALUE, so a bin that no run reaches stays empty.
                int[] frame3 = new int[120];    //现有一个边缘做为基于
                int[] frame4 = new int[120];    //在来一个对侧

                for (int i = 0; i < 120; i++)
                {
                    frame3[i] = MyBase.NULL_VALUE;
                    frame4[i] = MyBase.NULL_VALUE;
                }

                int cnt = 0, sum = 0;

                // A run is a stretch of consecutive cells with the same rotation and bin, and the
                // run's valid ADs are averaged into that bin. Example: an angle of 100.5°
                // truncates to bin 33.
                int currangle = -1;
                int currrotation = 0;

                for (int i = 0; i < mADList.Count(); i++)
                {
                    GM_BlowingFix.ADCell adcell = mADList[i];
                    // sum == 0 means the current run has no valid AD yet; until one arrives, each
                    // cell re-anchors the run's bin and rotation.
                    if (sum == 0)
                    {
                        if (MyBase.ISVALIDATA(adcell.ad))
                        {
                            sum += adcell.ad;
                            cnt++;
                        }
                        currangle = (int)(adcell.angles.First() / 3);
                        currrotation = adcell.rotationCnt;
                    }
                    else
                    {
                        bool toNew = false;
                        if (currrotation != adcell.rotationCnt
                       || currangle != (int)(adcell.angles.First() / 3))
                        {
                            toNew = true;
                        }

                        if (!toNew)
                        {
                            if (MyBase.ISVALIDATA(adcell.ad))
                            {
                                sum += adcell.ad;
                                cnt++;
                            }
                        }
                        else
                        {
                            int[] reF = null;
                            // Runs from other rotations are dropped, and a later run in the same
                            // bin and rotation overwrites an earlier one. A run is stored only
                            // when the next cell starts a new one.
                            if (currrotation == RotationCnt - 2)
                                reF = frame3;
                            else if (currrotation == RotationCnt - 1)
                                reF = frame4;

                            if (reF != null)
                            {
                                int curr = currangle;

                                // Clamps the bin to 0..119 for angles of 360° or more and for
                                // negative angles.
                                if (curr >= 120)
                                    curr = 119;
                                else if (curr < 0)
                                    curr = 0;

                                if (cnt > 0)
                                    reF[curr] = sum / cnt;
                                else
                                    reF[curr] = MyBase.NULL_VALUE;
                            }

                            sum = 0;
                            cnt = 0;
                            if (MyBase.ISVALIDATA(adcell.ad))
                            {
                                sum += adcell.ad;
                                cnt++;
                            }

                            currrotation = adcell.rotationCnt;
                            currangle = (int)(adcell.angles.First() / 3);
                        }
                    }
                }

                return MyMath.Correl(frame3, frame4);
            }


        }

        #endregion
    }
}
