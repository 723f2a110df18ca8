/*
 * Turns each scan of a rotating film into per-bolt thickness frames. During a scan,
 * pollScan_DataPosEvent appends thickness points that fall inside the predicted film border.
 * pollScan_EndEvent finds the real border, rebuilds the finished scan from it, records the raw
 * buffer in mBufList and queues a predicted cell for the next scan in the opposite direction.
 * Points get times from mScanPosDetect while data arrives, then angles and equations from mPDetect
 * on each OnPoll. ToThicks either quick-solves main bolts of a partial scan or solves a full scan
 * by least squares over several scans. Results go to mBulkData under per-cell bookmarks, so Init
 * must run before Start.
 */
using BriveNia;
using LANROTEC.Thick.BlowingScan.Common;
using LANROTEC.Thick.BlowingScan.IService;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.Server;
using LANROTEC.Thick.BulkDataModule;
using FObjBase;
using MathNet.Numerics.LinearAlgebra.Double;
using Misc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using System.Linq.Expressions;

namespace LANROTEC.Thick.BlowingScan.Server
{
    public class GM_BlowingScan : GM_ScanMotion, IBlowingScanService, ISaveToXml
    {
        const int MARKNO_SAVE = 1;
        /// <summary>
        /// Hands out the one parked bookmark and empties the slot, so a freed bookmark is reused at
        /// most once; -1 means none is parked and the caller then allocates a new record from
        /// mBulkData.
        /// </summary>
        private int GetFreeBm()
        {
            int ret = freebm;
            freebm = -1;
            return ret;
        }

        /// <summary>
        /// Parks a freed bookmark for the next successful solve; the slot holds one value, so a
        /// later call replaces an earlier one.
        /// </summary>
        private void SetFreeBm(int bm)
        {
            freebm = bm;
        }
        private int freebm = -1;
        /// <summary>
        /// Supplies film velocity, rotation count, limit cells and the per-time film info that
        /// gives each point its angles; its property changes are re-raised by this object.
        /// </summary>
        public BlowingDetect mPDetect;
        // the detect's film velocity, whose changes this mode raises as its own (bound by TDGage)
        public double FilmVelocity { get { return mPDetect.FilmVelocity; } }
        /// <summary>
        /// Finds the film edges in a scan buffer and gives the scan range, border and bolt range
        /// for each direction.
        /// </summary>
        BorderSearch mBorderSearch;
        /// <summary>
        /// Converts a raw AD value to thickness; every use doubles the result.
        /// </summary>
        AD2ThickHandler AD2Thick;
        /// <summary>
        /// Stores per-bolt frames addressed by bookmark numbers held in ScanInfoCell.bookmark.
        /// </summary>
        IBulkDataServiceAdd mBulkData;
        DynArea mDynArea;
        /// <summary>
        /// Maps a grid position and a scan number to the time the sensor was there; ScanNo is kept
        /// in step with it.
        /// </summary>
        ScanPosDetect mScanPosDetect;
        /// <summary>
        /// Working cells for recent scans, created with capacity 30; the last cell is always the
        /// scan being measured, and earlier ones wait for angles and solving.
        /// </summary>
        RList<ScanInfoCell> mScanInfoList;
        /// <summary>
        /// Raw records of finished scans, created with capacity 100, served by GetBufList.
        /// </summary>
        RList<LanrotecData_BlowingScan> mBufList;

        #region 设定属性
        /// <summary>
        /// Defaults only; the constructor sets them again, then Load and checkParamErr decide the
        /// final values.
        /// </summary>
        int channelcnt = 44;
        int bpc = 2;
        int smooth = 1;
        int orgBolt;
        /// <summary>
        /// Numbers of the oldest and newest records in mBufList, -1 until the first PushToBufList.
        /// </summary>
        int firstbm = -1;
        int lastbm = -1;

        /// <summary>
        /// Incremented by Start and by every scan end, including discarded scans, and copied into
        /// mScanPosDetect so times match the cells' scan numbers.
        /// </summary>
        public int ScanNo = 0;

        /// <summary>
        /// Persists the current settings to the XML file through Save.
        /// </summary>
        public void Apply()
        {
            Save();
        }


        /// <summary>
        /// Changing the channel count also raises NBolts, which clears mScanInfoList, because every
        /// existing cell's thicks array is sized by the old bolt count.
        /// </summary>
        public int ChannelCnt
        {
            get
            {
                return channelcnt;
            }
            set
            {
                if (this.channelcnt != value)
                {
                    channelcnt = value;
                    NotifyPropertyChanged("ChannelCnt");
                    NotifyPropertyChanged("NBolts");
                }
            }
        }

        public int BPC
        {
            get
            {
                return bpc;
            }
            set
            {
                if (this.bpc != value)
                {
                    bpc = value;
                    NotifyPropertyChanged("BPC");
                    NotifyPropertyChanged("NBolts");
                }
            }
        }

        /// <summary>
        /// Bolt count, e.g. 44 channels × 2 = 88; it sizes every thicks array and every equation
        /// row.
        /// </summary>
        public int NBolts
        {
            get
            {
                return ChannelCnt * BPC;
            }
        }

        public int OrgBoltNo
        {
            get
            {
                return orgBolt;
            }
            set
            {
                if (orgBolt != value)
                {
                    orgBolt = value;
                    NotifyPropertyChanged("OrgBoltNo");
                }
            }
        }

        /// <summary>
        /// Negative values become 0, which turns smoothing off; a value k averages 2k+1
        /// neighbouring bolts.
        /// </summary>
        public int Smooth
        {
            get
            {
                return smooth;
            }
            set
            {
                if (value < 0) value = 0;
                if (smooth != value)
                {
                    smooth = value;
                    NotifyPropertyChanged("Smooth");
                }
            }
        }


        /// <summary>
        /// Replaces out-of-range loaded values with defaults. The OrgBoltNo check runs after
        /// ChannelCnt and BPC were corrected, so it tests against the corrected bolt count; the
        /// SolveCnt setter already keeps the lower bound at 3.
        /// </summary>
        void checkParamErr()
        {
            if (ChannelCnt < 20 || ChannelCnt > 160)
            {
                ChannelCnt = 44;
            }
            if (BPC < 1 || BPC > 4)
            {
                BPC = 2;
            }
            if (OrgBoltNo < 1 || OrgBoltNo > ChannelCnt * BPC)
            {
                OrgBoltNo = 1;
            }
            if (SolveCnt > 20)
            {
                SolveCnt = 5;
            }
        }

        /// <summary>
        /// Names of the properties SaveToXmlHepler reads and writes; derived and runtime values
        /// such as NBolts, FirstBM and LastBM are not listed.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[] { "ChannelCnt", "BPC", "OrgBoltNo", "FLRange", "RAngle", "RenZiJiaPeriod", "AccDecTime", "LimitSignTime", "FilmLength", "RollPerimeter", "SolveCnt", "Smooth", "SensorWidth" };
        }
        #endregion


        #region 扩展结果字段
        /// <summary>
        /// Raised by ToThicks after each successful full solve, carrying the solved frame and its
        /// times.
        /// </summary>
        public event RenZiJiaDataEventHandler DataEvent;
        public int FirstBM
        {
            get { return firstbm; }
            protected set
            {
                if (firstbm != value)
                {
                    firstbm = value;
                    NotifyPropertyChanged("FirstBM");
                }
            }
        }
        public int LastBM
        {
            get { return lastbm; }
            protected set
            {
                if (lastbm != value)
                {
                    lastbm = value;
                    NotifyPropertyChanged("LastBM");
                }
            }
        }





        int sensorwidth = 250;
        /// <summary>
        /// Floor of 1 keeps the width positive; GetAngle turns it into a footprint angle, e.g. 250
        /// over a film width of 1000 gives 45 degrees.
        /// </summary>
        public int SensorWidth
        {
            get { return sensorwidth; }
            set
            {
                if (value < 1) value = 1;
                if (sensorwidth != value)
                {
                    sensorwidth = value;
                    NotifyPropertyChanged("SensorWidth");
                }
            }
        }

        int solvecnt = 4;
        /// <summary>
        /// How many single-direction scans a full solve combines; values below 3 are raised to 3.
        /// </summary>
        public int SolveCnt
        {
            get { return solvecnt; }
            set
            {
                if (value < 3) value = 3;
                if (solvecnt != value)
                {
                    solvecnt = value;
                    NotifyPropertyChanged("SolveCnt");
                }
            }
        }
        #endregion

        class CalSolveCnt
        {
            const int listcap = 5;
            void Add(int cnt)
            {
                list.Add(cnt);
                if (list.Count > listcap) list.RemoveAt(0);
            }
            public int Max()
            {
                if (list.Count > 0) return list.Max();
                else return 4;
            }
            public bool Check(Misc.DIRECTION direction)
            {
                if (this.direction != direction)
                {
                    if (this.direction != DIRECTION.LR_RL && cnt > 3) Add(cnt); //过小的值不允许记录
                    cnt = 0;
                }
                cnt++;
                this.direction = direction;

                return OK();
            }
            public bool OK()
            {
                if (list.Count >= listcap)
                {
                    return true;
                }
                else return false;
            }
            List<int> list = new List<int>();
            DIRECTION direction = DIRECTION.LR_RL;
            int cnt = 0;
        }
        CalSolveCnt mCalSolveCnt = new CalSolveCnt();


        #region 扫描基类成员应用
        /// <summary>
        /// Sets defaults, then lets Load overwrite them and the checks correct them. Handlers are
        /// attached only after that, so those property sets trigger no list clearing.
        /// </summary>
        public GM_BlowingScan(QuaviVo7 quavivo, GSample gsample)
            :
            base(quavivo, gsample)
        {
            mPDetect = new BlowingDetect();

            mScanInfoList = new RList<ScanInfoCell>(30);
            mBufList = new RList<LanrotecData_BlowingScan>(100);

            mScanPosDetect = new ScanPosDetect();

            ChannelCnt = 44;
            BPC = 2;
            OrgBoltNo = 10;
            SolveCnt = 5;


            mPDetect.Load();
            Load();

            mPDetect.CheckParamErr();
            checkParamErr();

            if (SolveCnt < 3) SolveCnt = 3;



            PropertyChanged += RenZiJiaScan_PropertyChanged;
            // Re-raises every mPDetect property change under the same name, which is how
            // FilmVelocity and other forwarded values notify.
            mPDetect.PropertyChanged += (s, e) =>
            {
                NotifyPropertyChanged(e.PropertyName);
            };

            mPDetect.FilmInfoChangedEvent += mPDetect_FilmInfoChangedEvent;
            mPDetect.ClearEvent += mPDetect_ClearEvent;

            mPDetect.Init(mQuaviVo);
            mScanPosDetect.Init(mQuaviVo);

            ScanCnt = -1;
        }
        /// <summary>
        /// The result is not checked; checkParamErr runs next on whatever values are present.
        /// </summary>
        bool Load()
        {
            return SaveToXmlHepler.Load("renzijiascan.xml", this);
        }

        void Save()
        {
            SaveToXmlHepler.Save("renzijiascan.xml", this);
        }
        /// <summary>
        /// Must precede Start, which uses mBorderSearch and mBulkData. It stores the collaborators
        /// and subscribes the scan handlers; each call adds another subscription to the base
        /// events.
        /// </summary>
        public void Init(IBulkDataServiceAdd bulkdata, BorderSearch borderSearch, DynArea dynArea, AD2ThickHandler func_ad2thick)
        {
            AD2Thick = func_ad2thick;
            mBulkData = bulkdata;
            mBorderSearch = borderSearch;
            mDynArea = dynArea;

            DataPosEvent += pollScan_DataPosEvent;
            EndEvent += pollScan_EndEvent;
        }

        #endregion




        #region 私有成员
        /// <summary>
        /// A new bolt count makes every queued cell's thicks array the wrong size, so all cells are
        /// dropped.
        /// </summary>
        void RenZiJiaScan_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NBolts")
            {
                mScanInfoList.Clear();
            }
        }
        /// <summary>
        /// When the film info changes at a time earlier than a scan's last timed point, that scan
        /// and all later ones drop their equations so their angles and equations are recomputed.
        /// </summary>
        void mPDetect_FilmInfoChangedEvent(object sender, BlowingDetect.FilmInfoChangedEventArgs e)
        {
            for (int i = 0; i < mScanInfoList.Count; i++)
            {
                ScanInfoCell sic = mScanInfoList[i];
                if (sic.IndexOfToGetTime > 0)//使影响延续到之前几个frame
                {
                    DateTime dt1 = sic.frame[0].dt;
                    DateTime dt2 = sic.frame[sic.IndexOfToGetTime - 1].dt;
                    // The first cell whose timed points end after the change time is reset
                    // together with every later cell; the loop then stops, since all later cells
                    // are already handled.
                    if (e.Time < dt2)
                    {
                        for (int j = i; j < mScanInfoList.Count; j++)
                        {
                            sic = mScanInfoList[j];
                            sic.Reset2GetAngle();
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Resynchronises the scan number. A running list is replaced by one fresh cell for the
        /// current scan, discarding all queued points, equations and partial results; an empty
        /// list, as before Start, stays empty.
        /// </summary>
        void mPDetect_ClearEvent(object sender)
        {
            mScanPosDetect.ScanNo = ScanNo;

            if (mScanInfoList.Count > 0)
            {
                mScanInfoList.Clear();
                ScanInfoCell sic = new ScanInfoCell(ScanNo, NBolts);
                mScanInfoList.Add(sic);
            }
        }

        /// <summary>
        /// Adds points while the scan is still running. Only the range between the predicted
        /// borders, each pulled in by N2, is used, converted to grid indices and clamped to the
        /// buffer. Example: posOfGrid 10, beginPos+N2 = 105 gives index 10; with grid_start 12 it
        /// is clamped to 12, whose centre position is 125.
        /// </summary>
        void pollScan_DataPosEvent(object obj, MiniGridEventArgs e)
        {
            DIRECTION direction = e.direction;
            int posOfGrid = e.posOfGrid;
            int grid_start = e.grid_start;
            int num = e.grid_start * e.posOfGrid;
            int[] buf = e.buf;

            // No cell exists before Start or after Stop, so data is ignored.
            if (mScanInfoList.Count == 0) return;
            ScanInfoCell sic = mScanInfoList.Last();
            if (sic.width <= 0)//第一次扫描，没有测到膜边
            {
                return;
            }
            int beginPos = sic.beginPos + mBorderSearch.N2;
            int endPos = sic.endPos - mBorderSearch.N2;

            int begin_index = beginPos / posOfGrid;
            int end_index = endPos / posOfGrid;
            if (begin_index < grid_start) begin_index = grid_start;
            if (end_index > grid_start + buf.Length - 1) end_index = grid_start + buf.Length - 1;
            for (int i = begin_index; i <= end_index; i++)
            {
                int i2 = i - grid_start;
                int pos = i * posOfGrid + posOfGrid / 2;
                int thick = Misc.MyBase.NULL_VALUE;
                // Invalid AD values still produce a point with NULL_VALUE, so positions stay
                // contiguous.
                if (Misc.MyBase.ISVALIDATA(buf[i2]))
                {
                    thick = AD2Thick(buf[i2]) * 2;
                }

                // The offset is taken from the predicted border; pollScan_EndEvent later discards
                // these points and rebuilds them from the measured border.
                pos = pos - sic.beginPos;//获取在右边膜边的相对坐标
                sic.frame.Add(new ScanPosCell() { pos = pos, thick = thick });
            }

            //获取dt
            OnPoll_GetTime2();
        }
        /// <summary>
        /// Closes a scan. It either blanks the last cell when there is no signal or no film, or
        /// rebuilds that cell from the measured border, records the raw buffer and queues the next
        /// cell.
        /// </summary>
        void pollScan_EndEvent(object obj, MiniGridEventArgs e)
        {
            DIRECTION direction = e.direction;
            int posOfGrid = e.posOfGrid;
            int grid_start = e.grid_start;
            int num = e.grid_start * e.posOfGrid;
            int[] buf = e.buf;

            ScanNo++;
            mScanPosDetect.ScanNo = ScanNo;

            // No signal on the first sample: the last cell's stored frame is emptied and the cell
            // restarts under the new ScanNo, keeping its bookmark for reuse.
            if (gsample.Samples[0].AD <= 0)
            {
                if (mScanInfoList.Count == 0) return;
                ScanInfoCell sic_reset = mScanInfoList.Last();
                if (sic_reset.bookmark != -1) mBulkData.ChangeEmply(sic_reset.bookmark);
                sic_reset.Reset(ScanNo);
                return;
            }

            // On failure the border search is reinitialised before the scan range is read, so the
            // next scan uses the reinitialised range.
            bool isFind = mBorderSearch.FindFilm(direction, posOfGrid, grid_start, buf);
            if (!isFind)
            {
                mBorderSearch.Init();
            }
            Range scanRange = mBorderSearch.GetScanRange();
            ScanStart = scanRange.Begin;
            ScanEnd = scanRange.End;

            if (!isFind)
            {
                //没有找到膜边
                if (mScanInfoList.Count == 0) return;
                ScanInfoCell sic_reset = mScanInfoList.Last();
                if (sic_reset.bookmark != -1) mBulkData.ChangeEmply(sic_reset.bookmark);
                sic_reset.Reset(ScanNo);
                return;
            }

            Range border = mBorderSearch.GetBorder(direction);
            if (mScanInfoList.Count == 0) return;
            ScanInfoCell sic = mScanInfoList.Last();
            // The cell becomes full with the measured border, and its provisional points and
            // equations are cleared before the bolt range is re-added.
            sic.Reset_IsFull(border.Begin, border.End);

            // Same grid clamping as in pollScan_DataPosEvent, but positions are relative to the
            // measured border.Begin.
            Range boltRange = mBorderSearch.GetBoltRange(direction);
            int begin_index = boltRange.Begin / posOfGrid;
            int end_index = boltRange.End / posOfGrid;
            if (begin_index < grid_start) begin_index = grid_start;
            if (end_index > grid_start + buf.Length - 1) end_index = grid_start + buf.Length - 1;
            for (int i = begin_index; i <= end_index; i++)
            {
                int i2 = i - grid_start;
                int pos = i * posOfGrid + posOfGrid / 2;
                int thick = Misc.MyBase.NULL_VALUE;
                if (Misc.MyBase.ISVALIDATA(buf[i2]))
                {
                    thick = AD2Thick(buf[i2]) * 2;
                }
                pos = pos - border.Begin;//获取相对膜边的坐标
                sic.frame.Add(new ScanPosCell() { pos = pos, thick = thick });
            }

            OnPoll_GetTime2();

            // The cell's own scan number is passed; it was set when the cell was created, before
            // this event incremented ScanNo.
            PushToBufList(e, border, sic.ScanNo);

            //下一次扫描
            sic = new ScanInfoCell(ScanNo, NBolts);
            if (direction == DIRECTION.LR) direction = DIRECTION.RL;
            else direction = DIRECTION.LR;
            border = mBorderSearch.GetBorder(direction);
            sic.beginPos = border.Begin;
            sic.endPos = border.End;
            sic.width = border.Width;
            sic.IsFull = false;
            mScanInfoList.RAdd(sic);
        }
        /// <summary>
        /// Builds one raw record covering the whole travel, PosLen/posOfGrid cells, e.g. 8000/10 =
        /// 800. Cells outside the buffer stay NULL_VALUE, and only valid thicknesses are given a
        /// time; the others keep MinValue.
        /// </summary>
        void PushToBufList(MiniGridEventArgs e, Range border, int scanNo)
        {
            DIRECTION direction = e.direction;
            int posOfGrid = e.posOfGrid;
            int grid_start = e.grid_start;
            int num = e.grid_start * e.posOfGrid;
            int[] buf = e.buf;


            LanrotecData_BlowingScan rd = new LanrotecData_BlowingScan();
            rd.FilmRange = border;
            rd.PosOfGrid = posOfGrid;
            rd.Thicks = new int[mQuaviVo.PosLen / posOfGrid];
            rd.ThicksDt = new DateTime[rd.Thicks.Count()];
            for (int i = 0; i < rd.Thicks.Count(); i++)
            {
                int i2 = i - grid_start;
                int pos = i * posOfGrid + posOfGrid / 2;
                int thick = MyBase.NULL_VALUE;
                if (i2 >= 0 && i2 < buf.Count())
                {
                    if (MyBase.ISVALIDATA(buf[i2]))
                    {
                        thick = AD2Thick(buf[i2]) * 2;
                    }
                }
                rd.Thicks[i] = thick;
                DateTime dt = DateTime.MinValue;
                if (Misc.MyBase.ISVALIDATA(thick))
                {
                    int retTime = mScanPosDetect.GetTime(pos, scanNo, out dt);
                }
                rd.ThicksDt[i] = dt;
            }
            rd.RotateCnt = mPDetect.RotationCnt;
            // Takes sign number and times from the most recent limit cell, or -1 and MinValue when
            // none has been recorded.
            if (mPDetect.mLimitList.Count() > 0)
            {
                BlowingDetect.LimitCell last_limit = mPDetect.mLimitList.Last();
                rd.SignNo = last_limit.no;

                rd.Time = last_limit.dt_begin;
                rd.LeaveTime = last_limit.dt_end;
            }
            else
            {
                rd.SignNo = -1;
                rd.Time = DateTime.MinValue;
                rd.LeaveTime = DateTime.MinValue;
            }
            rd.LimitSignTime = mPDetect.LimitSignTime;
            rd.RotatePeriod = mPDetect.RenZiJiaPeriod;
            rd.Velocity = mPDetect.FilmVelocity;
            mBufList.RAdd(rd);
            // Keeps the published range in step with mBufList after each add.
            FirstBM = mBufList.Index2No(0);
            LastBM = mBufList.GetLastNo();
        }
        #endregion

        #region 收扫建筑
        /// <summary>
        /// Stamps only the last cell. It walks from IndexOfToGetTime and stops at the first point
        /// whose time is not available (result 1 or MinValue), leaving the index there so the next
        /// call resumes. Result -2 accepts dt as returned. Point 0 sets StartTime and thicks_dt,
        /// and every stamped point moves EndTime.
        /// </summary>
        void OnPoll_GetTime2()
        {
            ScanInfoCell sic = mScanInfoList.Last();
            for (; sic.IndexOfToGetTime < sic.frame.Count; sic.IndexOfToGetTime++)
            {
                int index = sic.IndexOfToGetTime;
                ScanPosCell spc = sic.frame[index];
                int pos = sic.beginPos + spc.pos;

                DateTime dt;
                int retTime = mScanPosDetect.GetTime(pos, sic.ScanNo, out dt);
                if (retTime != -2)//时间不匹配时，直接记录
                {
                    if (retTime == 1)
                    {
                        return;//时间找不到，返回之后继续找
                    }
                    if (dt == DateTime.MinValue)
                    {
                        return;
                    }
                }
                spc.dt = dt;
                if (index == 0)
                {
                    sic.StartTime = dt;
                    sic.thicks_dt = dt;
                }
                sic.EndTime = dt;

            }
        }

        /// <summary>
        /// Starts at the first cell with timed points that still lack angles, then moves forward
        /// cell by cell, so a partial scan's quick solve finds the previous cell's thicks already
        /// updated. It stops at the first cell with nothing to do or at the list end; ToThicks'
        /// result is not used.
        /// </summary>
        void OnPoll_GetAngle()
        {
            int i = mScanInfoList.FindIndex(sil => sil.IndexOfToGetAngle < sil.IndexOfToGetTime);
            if (i == -1) return;
            while (true)
            {
                ScanInfoCell sic = mScanInfoList[i];
                ScanInfoCell.GetAngleResult gaR = sic.GetAngle(mPDetect, OrgBoltNo, SensorWidth);
                if (gaR == ScanInfoCell.GetAngleResult.NothingToDo) return;
                ToThicks(i);
                i++;
                if (i >= mScanInfoList.Count) return;
            }
        }

        /// <summary>
        /// A full solve needs a single-direction cell with at least SolveCnt-1 cells before it and
        /// a valid mean of 500 or more. Walking back, each single-direction cell's mean must be
        /// within 5% (mean 1000 rejects a neighbour at 1060). The walk collects SolveCnt such
        /// cells, and their combined equations must number at least 100.
        /// </summary>
        private bool ToThicks_SolveEquation(int scaninfo_idx)
        {
            ScanInfoCell sic = mScanInfoList[scaninfo_idx];
            if (sic.Direction == DIRECTION.LR_RL) return false;
            if (scaninfo_idx < SolveCnt - 1) return false;
            int thick_avg = sic.GetAvg();//计算此扫描的平均值
            if (!Misc.MyBase.ISVALIDATA(thick_avg)) return false;
            if (thick_avg < 500) return false;

            List<EquationCell> eList = new List<EquationCell>();
            int cnt = 0;
            for (int j = scaninfo_idx; j >= 0; j--)
            {
                if (mScanInfoList[j].Direction == DIRECTION.LR_RL) continue;
                cnt++;
                int thick_avg2 = mScanInfoList[j].GetAvg();
                if (Math.Abs((double)(thick_avg2 - thick_avg) / thick_avg) > 0.05) return false;
                eList.AddRange(mScanInfoList[j].equationList);
                if (cnt >= SolveCnt)
                {
                    break;//往回推solvecnt次
                }
            }
            if (cnt < SolveCnt) return false;
            if (eList.Count() < 100) return false;//测量值不到100个认为无效

            // Writes the solution straight into the cell's thicks; it is rejected if any bolt is
            // invalid, the mean drifts over 5% from the equations' mean, or MyMath.Sigma exceeds
            // half the mean.
            SolveEquation(mScanInfoList[scaninfo_idx].thicks, eList);
            for (int j = 0; j < sic.thicks.Count(); j++) if (!MyBase.ISVALIDATA(sic.thicks[j])) return false;
            int x = MyMath.Sigma(sic.thicks);
            int xbar = MyMath.Avg(sic.thicks);
            if (Math.Abs((double)(xbar - thick_avg) / thick_avg) > 0.05) return false;
            if (Math.Abs((double)x / xbar) > 0.5) return false;//过滤通过方程组解出来的两端的错误值
            // Circular moving average: indices wrap around, so with Smooth 1 and 88 bolts, bolt 0
            // averages bolts 87, 0 and 1, using integer division.
            if (Smooth > 0)
            {
                //做平滑用
                int[] thicks_tmp = new int[sic.thicks.Count()];
                for (int j = 0; j < sic.thicks.Count(); j++)
                {
                    int sum = 0;
                    for (int k = 0; k < Smooth * 2 + 1; k++)
                    {
                        int thickindex = j + k - Smooth;
                        if (thickindex < 0) thickindex += sic.thicks.Count();
                        else if (thickindex >= sic.thicks.Count()) thickindex -= sic.thicks.Count();
                        sum += sic.thicks[thickindex];
                    }
                    thicks_tmp[j] = sum / (Smooth * 2 + 1);
                }
                Array.Copy(thicks_tmp, sic.thicks, thicks_tmp.Count());
            }

            // The frame is dated by the start of the cell SolveCnt-1 positions earlier, e.g. index
            // 10 with SolveCnt 5 uses cell 6.
            sic.thicks_dt = mScanInfoList[scaninfo_idx-(SolveCnt-1)].StartTime;
            return true;
        }
        enum BindingMotion
        {
            Add, Remove
        }
        void BookmarkRestartToBinding(int scaninfo_idx, BindingMotion motion)
        {
            if (motion == BindingMotion.Add)
            {
                if (mScanInfoList[scaninfo_idx].bookmark == -1)
                {
                    int bookmark = mScanInfoList[scaninfo_idx].bookmark;
                    mBulkData.ChangeEmply(bookmark);
                    mScanInfoList[scaninfo_idx].bookmark = -1;
                    for (int j = mScanInfoList.Count() - 1; j > scaninfo_idx + 1; j--)
                    {
                        if (mScanInfoList[j].bookmark != -1)
                        {
                            int tmp = bookmark;
                            bookmark = mScanInfoList[j].bookmark;
                            mScanInfoList[j].bookmark = tmp;
                        }
                    }
                }
            }
            else
            {
                if (mScanInfoList[scaninfo_idx].bookmark != -1)
                {
                    int bookmark = mScanInfoList[scaninfo_idx].bookmark;
                    mBulkData.ChangeEmply(bookmark);
                    mScanInfoList[scaninfo_idx].bookmark = -1;
                    for (int j = scaninfo_idx + 1; j < mScanInfoList.Count(); j++)
                    {
                        if (mScanInfoList[j].bookmark != -1)
                        {
                            int tmp = bookmark;
                            bookmark = mScanInfoList[j].bookmark;
                            mScanInfoList[j].bookmark = tmp;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Only LR maps to L; RL and the mixed LR_RL both map to R.
        /// </summary>
        FR_DATA_TYPE Direction2FR_DATA_TYPE(DIRECTION direction)
        {
            if (direction == DIRECTION.LR) return FR_DATA_TYPE.L;
            else return FR_DATA_TYPE.R;
        }
        /// <summary>
        /// true if all is solved
        /// </summary>
        /// <param name="scaninfo_idx"></param>
        /// <returns></returns>
        private bool ToThicks(int scaninfo_idx)
        {
            // Returns true whenever a full, unlocked cell was attempted, and false for locked or
            // partial cells.
            ScanInfoCell sic = mScanInfoList[scaninfo_idx];
            // A full scan is solved once: after a successful solve lockbm stops it being solved
            // again; a failed solve is tried again when more of its points get angles.
            if (sic.IsFull)
            {
                if (sic.lockbm)
                {
                    return false;
                }
                else if (ToThicks_SolveEquation(scaninfo_idx))
                {
                    // A parked bookmark is reused before a new record is allocated.
                    if (sic.bookmark == -1) sic.bookmark = GetFreeBm();
                    if (sic.bookmark == -1) sic.bookmark = mBulkData.Add(sic.thicks, Direction2FR_DATA_TYPE(sic.Direction),sic.thicks_dt);
                    else mBulkData.Change(sic.bookmark, 0, sic.thicks, Direction2FR_DATA_TYPE(sic.Direction), sic.thicks_dt);
                    if (DataEvent != null) { DataEvent(this, new RenZiJiaDataEventArgs() { Time = sic.thicks_dt, EndTime = sic.EndTime, Direction = sic.Direction, RotatePeriod = mPDetect.RenZiJiaPeriod, RotationCnt = mPDetect.RotationCnt, Frame = sic.thicks }); }
                    mBulkData.Save();
                    sic.lockbm = true;
                }
                else
                {
                    //清空，等待收到此扫描的dt之后重新计算
                    for (int i = 0; i < sic.thicks.Count(); i++) sic.thicks[i] = MyBase.NULL_VALUE;
                    if (sic.bookmark != -1)
                    {
                        mBulkData.ChangeEmply(sic.bookmark);
                        SetFreeBm(sic.bookmark);
                        sic.bookmark = -1;
                    }
                }
                return true;
            }
            else
            {
                // Partial scans solve only main bolts, using the previous cell's thicks for
                // neighbours, and write back just the changed span. Example: main bolts 12, 14 and
                // 13 give start 12 and length 3.
                int[] org_thicks = null;
                if (scaninfo_idx != 0) org_thicks = mScanInfoList[scaninfo_idx - 1].thicks;
                ScanInfoCell.SolveQuickResult result = sic.SolveQuick(org_thicks);
                if (result.len > 0)
                {
                    if (sic.bookmark == -1) sic.bookmark = GetFreeBm();
                    if (sic.bookmark == -1) sic.bookmark = mBulkData.AddEmply();
                    int[] changeframe = sic.thicks.Where((t, i) => i >= result.start_index && i < result.start_index + result.len).ToArray();

                    mBulkData.Change(sic.bookmark, result.start_index, changeframe, Direction2FR_DATA_TYPE(sic.Direction), sic.thicks_dt);
                }

                return false;
            }
        }
        #endregion



        #region 解方程相关成员
        /// <summary>
        /// One measured point: position relative to the film edge, doubled thickness, the two
        /// angles and direction from GetFilmInfo, and its time.
        /// </summary>
        class ScanPosCell
        {
            public int pos;
            public int thick;
            public double angle1;
            public double angle2;
            public DIRECTION direction;
            public DateTime dt = DateTime.MinValue;
            public ScanPosCell Clone()
            {
                ScanPosCell spc = new ScanPosCell();
                spc.dt = dt;
                spc.pos = pos;
                spc.thick = thick;
                spc.angle1 = angle1;
                spc.angle2 = angle2;
                spc.direction = direction;
                return spc;
            }
        }
        /// <summary>
        /// One point as a linear equation: the sum of weight × bolt thickness over boltPower equals
        /// thick. Each Add adds one weight to each of two bolts, or two when both are the same
        /// bolt, plus one thickness. Example: Add(5,40,1000) twice gives {5:2, 40:2} with thick
        /// 2000.
        /// </summary>
        class EquationCell
        {
            public Dictionary<int, int> boltPower = new Dictionary<int, int>();
            public int thick = 0;
            public int mainBolt ;
            public void Add(int boltindex1, int boltindex2, int thick)
            {
                if (boltPower.ContainsKey(boltindex1))
                {
                    boltPower[boltindex1]++;
                }
                else{
                    boltPower.Add(boltindex1, 1);
                }
                if (boltPower.ContainsKey(boltindex2))
                {
                    boltPower[boltindex2]++;
                }
                else{
                    boltPower.Add(boltindex2, 1);
                }
                this.thick += thick;
            }
            public override string ToString()
            {
                string ret = "";
                foreach (KeyValuePair<int,int> kv in boltPower)
                {
                    ret += "[" + kv.Key.ToString() + "," + kv.Value.ToString() + "] ";
                }
                return ret;
            }

            /// <summary>
            /// Dense matrix row of length nbolts; every key must be below nbolts.
            /// </summary>
            public double[] GetPower(int nbolts)
            {
                double[] ret = new double[nbolts];
                for (int i = 0; i < ret.Count(); i++) ret[i] = 0;
                foreach (KeyValuePair<int, int> kv in boltPower)
                {
                    ret[kv.Key] = kv.Value;
                }
                return ret;
            }

            /// <summary>
            /// 返回本方程厚度的均值
            /// </summary>
            /// <returns></returns>
            public int GetAvg()
            {
                int power = 0;
                for (int i = 0; i < boltPower.Count(); i++)
                {
                    power += boltPower.Values.ElementAt(i);
                }
                if (power > 0) return thick / power;
                else return MyBase.NULL_VALUE;
            }
        }
        /// <summary>
        /// Per-scan state with three cursors: IndexOfToGetTime counts timed points,
        /// IndexOfToGetAngle counts the points of those that have angles and equations, and
        /// IndexOfToSolveEquationQuick counts equations already quick-solved.
        /// </summary>
        class ScanInfoCell
        {
            public List<ScanPosCell> frame = new List<ScanPosCell>();
            public DateTime StartTime;
            public DateTime EndTime;
            public DIRECTION Direction;
            /// <summary>
            /// -1 until a border is known; pollScan_DataPosEvent ignores a cell while it is not
            /// positive.
            /// </summary>
            public int width = -1;
            /// <summary>
            /// 将frame转换为equation list后，frame即作废了。
            /// </summary>
            public List<EquationCell> equationList = new List<EquationCell>();
            public int ScanNo;
            /// <summary>
            /// mBulkData record for this scan, or -1; lockbm is set after a successful full solve
            /// and stops later solves.
            /// </summary>
            public int bookmark = -1;
            public bool lockbm = false;
            public bool IsFull;

            public int IndexOfToGetTime;
            public int IndexOfToGetAngle;
            public int IndexOfToSolveEquationQuick;

            public int beginPos;
            public int endPos;

            /// <summary>
            /// Main bolt of the previous equation, used by AddEquation to report when the main bolt
            /// changes.
            /// </summary>
            private int boltindex1_last = -1;

            public DateTime thicks_dt;
            public int[] thicks;
            /// <summary>
            /// All bolts start as NULL_VALUE, with length fixed by the bolt count at creation.
            /// </summary>
            public ScanInfoCell(int scanNo, int nbolts)
            {
                Reset(scanNo);

                thicks = new int[nbolts];
                for (int i = 0; i < nbolts; i++)
                {
                    thicks[i] = MyBase.NULL_VALUE;
                }
            }
            public ScanInfoCell Clone()
            {
                ScanInfoCell sic = new ScanInfoCell(ScanNo, thicks.Count());
                sic.Direction = Direction;
                sic.ScanNo = ScanNo;
                sic.IsFull = IsFull;
                sic.IndexOfToGetTime = IndexOfToGetTime;
                foreach (ScanPosCell spc in frame)
                {
                    sic.frame.Add(spc.Clone());
                }
                sic.width = width;
                sic.beginPos = beginPos;
                sic.endPos = endPos;
                sic.lockbm = lockbm;
                return sic;
            }
            /// <summary>
            /// Clears measurement state for a new scan number but keeps thicks, bookmark, lockbm
            /// and the border.
            /// </summary>
            public void Reset(int scanNo)
            {
                ScanNo = scanNo;
                frame.Clear();
                equationList.Clear();
                IndexOfToSolveEquationQuick = 0;
                IsFull = false;
                IndexOfToGetTime = 0;
                IndexOfToGetAngle = 0;
                Direction = DIRECTION.LR;
            }
            /// <summary>
            /// Marks the cell full with the measured border; width counts both ends, e.g. 100..899
            /// gives 800.
            /// </summary>
            public void Reset_IsFull(int beginPos, int endPos)
            {
                this.beginPos = beginPos;
                this.endPos = endPos;
                width = endPos - beginPos + 1;
                IsFull = true;

                equationList.Clear();
                frame.Clear();
                IndexOfToGetTime = 0;
                IndexOfToGetAngle = 0;
            }
            private void ClearFrame()
            {
                equationList.Clear();
                frame.Clear();
                IndexOfToGetTime = 0;
                IndexOfToGetAngle = 0;
            }
            /// <summary>
            /// 重新获得angle之前调用
            /// </summary>
            public void Reset2GetAngle()
            {
                IndexOfToGetAngle = 0;
                equationList.Clear();
                IndexOfToSolveEquationQuick = 0;
                for (int i = 0; i < thicks.Count(); i++) thicks[i] = MyBase.NULL_VALUE;
            }
            public enum GetAngleResult
            {
                AllGet, PartGet, NothingToDo
            }
            /// <summary>
            /// Gives angles to timed points in order. Result 1 from GetFilmInfo means the info is
            /// not yet available, so it stops and keeps the index. A full cell reports AllGet only
            /// when every timed point got angles; a partial cell reports PartGet once any point
            /// changed the main bolt.
            /// </summary>
            private GetAngleResult GetAngle(BlowingDetect rdetect, int orgboltno, int sensorWidth,double filmlength)
            {
                bool get = false;
                for (; IndexOfToGetAngle < IndexOfToGetTime; IndexOfToGetAngle++)
                {
                    int index = IndexOfToGetAngle;
                    ScanPosCell spc = frame[index];
                    BlowingDetect.FilmInfo info;
                    int ret = rdetect.GetFilmInfo(out info, spc.dt, (double)width, spc.pos,filmlength);

                    if (ret == 1)
                    {
                        if (IsFull) return GetAngleResult.NothingToDo;
                        if (get) return GetAngleResult.PartGet;
                        return GetAngleResult.NothingToDo;
                    }
                    spc.angle1 = info.angle1;
                    spc.angle2 = info.angle2;
                    spc.direction = info.direction;
                    //设置方向
                    if (IndexOfToGetAngle == 0)
                    {
                        Direction = spc.direction;
                    }
                    else
                    {
                        if (Direction != spc.direction)
                        {
                            Direction = DIRECTION.LR_RL;
                        }
                    }
                    // Example: sensor width 250 on a film width of 1000 gives 45.
                    double sensorangle = sensorWidth * 180.0 / width;//传感器覆盖整个圆周的角度的一半
                    if (AddEquation(index, orgboltno, sensorangle)) get = true;
                }
                if (IsFull) return GetAngleResult.AllGet;
                if (get) return GetAngleResult.PartGet;
                return GetAngleResult.NothingToDo;
            }
            /// <summary>
            /// 获取角度，并生成方程
            /// </summary>
            /// <param name="orgboltno">起始螺栓编号</param>
            /// <param name="rdetect"></param>
            /// <returns></returns>
            public GetAngleResult GetAngle(BlowingDetect rdetect, int orgboltno, int sensorWidth)
            {
                return GetAngle(rdetect, orgboltno, sensorWidth, rdetect.FilmLength);
            }
            /// <summary>
            /// Maps an angle to a bolt: a/360 of the bolt count, shifted by orgboltno-1 and wrapped
            /// once. Example: 88 bolts, 90 degrees gives 22, and orgboltno 10 shifts it to 31.
            /// </summary>
            int GetBoltIndexFromAngle(double a, int orgboltno)
            {
                int boltindexOrg = 1;//传感器顺序和探测区顺序相差一个螺栓位置。
                int thicklen4calc = thicks.Count();
                // The footprint's angle1 ± j may leave [0,360); it is wrapped back first.
                if (a >= 360) a -= 360;
                else if (a < 0) a += 360;
                int boltindex = (int)((a / 360) * thicklen4calc);
                boltindex += orgboltno - boltindexOrg;
                if (boltindex >= thicklen4calc) boltindex -= thicklen4calc;
                return boltindex;
            }
            /// <summary>
            /// (只有当角度不跟随扫描产生时有效)传感器中心i,sensor_angle是(主传感器角度)的角度
            /// </summary>
            /// <param name="scanpos_idx"></param>
            /// <param name="orgboltno"></param>
            private bool AddEquation(int scanpos_idx, int orgboltno, double sensor_angle)
            {
                ScanPosCell spc = frame[scanpos_idx];
                // A new or cleared list has no previous main bolt, so the first equation always
                // counts as progress.
                if (equationList.Count() == 0) boltindex1_last = -1;
                EquationCell eq = new EquationCell();
                equationList.Add(eq);
                int boltindex1 = GetBoltIndexFromAngle(spc.angle1,orgboltno);
                eq.mainBolt = boltindex1;
                eq.Add(GetBoltIndexFromAngle(spc.angle1,orgboltno), GetBoltIndexFromAngle(spc.angle2,orgboltno), spc.thick);
                for (int j = 1; j < sensor_angle / 2; j++)
                {
                    eq.Add(GetBoltIndexFromAngle(spc.angle1 + j,orgboltno), GetBoltIndexFromAngle(spc.angle2 + j,orgboltno), spc.thick);
                    eq.Add(GetBoltIndexFromAngle(spc.angle1 - j,orgboltno), GetBoltIndexFromAngle(spc.angle2 - j,orgboltno), spc.thick);
                }

                //增加方程不再等到收到下一帧数据之后，使计算提前。
                if (boltindex1_last != boltindex1)
                {
                    boltindex1_last = boltindex1;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// 返回本扫描厚度的均值
            /// </summary>
            /// <returns></returns>
            public int GetAvg()
            {
                if (equationList.Count() < 0) return MyBase.NULL_VALUE;
                int thick_sum = 0;
                int count = 0;
                for (int j = 0; j < equationList.Count(); j++)
                {
                    EquationCell eC = equationList[j];

                    int avg = eC.GetAvg();
                    if (Misc.MyBase.ISVALIDATA(avg))
                    {
                        thick_sum += avg;
                        count++;
                    }
                }
                if (count > 0) return thick_sum / count;
                else return MyBase.NULL_VALUE;
            }

            /// <summary>
            /// 利用上一次扫描的结果，快速求出主螺栓的厚度
            /// </summary>
            /// <param name="org_thicks">上一次扫描的厚度，可为null</param>
            /// <returns></returns>
            public SolveQuickResult SolveQuick(int[] org_thicks)
            {
                List<int> boltindexs = new List<int>();
                // IndexOfToSolveEquationQuick advances with i, so each equation is used only once;
                // Reset and Reset2GetAngle zero it with the equations, Reset_IsFull does not.
                for (int i = IndexOfToSolveEquationQuick; i < equationList.Count; i++, IndexOfToSolveEquationQuick++)
                {
                    EquationCell eq = equationList[i];
                    int power = eq.boltPower[eq.mainBolt];
                    double sum = 0;
                    for (int j = 0; j < eq.boltPower.Count; j++)
                    {
                        int boltindex = eq.boltPower.Keys.ElementAt(j);
                        if (boltindex == eq.mainBolt) continue;
                        if (org_thicks == null || !MyBase.ISVALIDATA(org_thicks[boltindex]))
                        {
                            power += eq.boltPower[boltindex];
                        }
                        else
                        {
                            sum += eq.boltPower[boltindex] * org_thicks[boltindex];
                        }
                    }
                    thicks[eq.mainBolt] = (int)((eq.thick - sum) / power);
                    boltindexs.Add(eq.mainBolt);
                }
                SolveQuickResult result = new SolveQuickResult();
                if (boltindexs.Count > 0)
                {
                    result.start_index = boltindexs.Min();
                    result.len = boltindexs.Max() - boltindexs.Min() + 1;
                }
                return result;
            }

            /// <summary>
            /// len stays 0 when no new equation was solved, and ToThicks then writes nothing.
            /// </summary>
            public class SolveQuickResult
            {
                public int start_index;
                public int len=0;
            }
        }
        /// <summary>
        /// 解方程用
        /// </summary>
        private void SolveEquation(int[] frame_out, List<EquationCell> equationList)
        {
            int m = equationList.Count();
            DenseMatrix dmatrix = new DenseMatrix(m, NBolts);
            DenseMatrix dmatrixT = new DenseMatrix(NBolts, m);
            DenseVector dvector = new DenseVector(m);
            DenseVector dvector_out = new DenseVector(NBolts);
            int i = 0;
            foreach (EquationCell eq in equationList)
            {
                double[] power = eq.GetPower(NBolts);
                dmatrix.SetRow(i, power);
                dmatrixT.SetColumn(i, power);
                dvector[i] = eq.thick;
                i++;
            }
            DenseMatrix dmatrix2 = (DenseMatrix)dmatrix.TransposeThisAndMultiply(dmatrix);
            DenseVector dvector2 = (DenseVector)dmatrix.TransposeThisAndMultiply(dvector);
            DenseVector dvr = (DenseVector)dmatrix2.Solve(dvector2);
            for (int j = 0; j < NBolts; j++)
            {
                frame_out[j] = (int)dvr[j];
            }
        }

        #endregion

        #region 获取输入数据(GetBufList)
        /// <summary>
        /// Answers immediately through the callback with the current record range and mBufList.
        /// </summary>
        public void GetBufList(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            var ret = new GetBufListReponse();
            ret.lastbm = LastBM;
            ret.firstbm = FirstBM;
            ret.datas = mBufList;
            AsyncDelegate(AsyncState,ret);
        }
        #endregion





        #region 启动停止函数
        /// <summary>
        /// Proceeds only if the base start succeeds. It resets the border search, advances ScanNo
        /// and seeds the first cell; its width is -1, so points are ignored until the first scan
        /// end measures a border.
        /// </summary>
        public override bool Start()
        {
            bool isStart = base.Start();
            if (!isStart) return false;
            int udWidthMin, udWidthMax;
            mBorderSearch.Init();
            mBorderSearch.GetScanRange(out udWidthMin, out udWidthMax);
            ScanNo++;
            mScanPosDetect.ScanNo = ScanNo;
            ScanInfoCell sic = new ScanInfoCell(ScanNo, NBolts);
            mScanInfoList.Add(sic);
            mBulkData.InitPush();
            return Start2(udWidthMin, udWidthMax);
        }
        /// <summary>
        /// Emptying the list makes both scan handlers and OnPoll_GetAngle return early until the
        /// next Start.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            mScanInfoList.Clear();
        }
        /// <summary>
        /// Time stamping happens in the data events, while angle finding and solving run here on
        /// each poll.
        /// </summary>
        protected override void OnPoll()
        {
            base.OnPoll();
            OnPoll_GetAngle();
        }
        #endregion
    }
}
