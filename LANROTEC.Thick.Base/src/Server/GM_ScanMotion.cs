/*
 * Runs a back-and-forth scan between ScanStart and ScanEnd as a state machine, and each OnPoll
 * call advances it one step. A step either sends a drive command or checks the drive status
 * through WaitFinish. Start2 records the range and resets the cycle. After each leg finishes,
 * FlushAD reads that direction's grid buffer and raises EndEvent, and drive MiniGridEvent
 * callbacks are passed on as DataPosEvent only while a scan leg runs. When OrgInterval is above 0,
 * the drive is homed on the first cycle and then every OrgInterval round trips. A ScanCnt of -1
 * scans until stopped and lets gsample add a sampling move after each leg; otherwise the count
 * falls by one per leg and the scan stops at 0.
 */
using System;

using QuaviVo = BriveNia.QuaviVo7;
using LANROTEC.Thick.Base.Common;
using BriveNia;
using Misc;

namespace LANROTEC.Thick.Base.Server
{
    public abstract class GM_ScanMotion : GM_Base
    {
        /// <summary>
        /// Sampling helper, which may be null; every path that asks it for a range checks it for
        /// null and Check() first, so a null gsample gives plain scans only.
        /// </summary>
        protected GSample gsample;
        /// <summary>
        /// Legs left to run; OnPoll decrements it after each forward and each backward leg, and -1
        /// means endless and enables sampling. OnPoll writes this field directly, so those
        /// decrements raise no ScanCnt notification.
        /// </summary>
        private int scanCnt = 0;    // ×ÜÊý
        /// <summary>
        /// Round trips left before the next homing; Start2 sets it to 0, so the first cycle homes
        /// whenever OrgInterval is above 0.
        /// </summary>
        private int autoOriginCount;
        /// <summary>
        /// Round trips between homings; 0 or less disables homing in both IsOrging and IsOrgEnable.
        /// </summary>
        private int orgInterval = 0;
        private int scanStart;
        private int scanEnd;

        /// <summary>
        /// Steps of OnPoll; each WAIT step polls the drive until the move sent by the step before
        /// it has finished.
        /// </summary>
        private enum CTRLST
        {
            SORIGIN = 1,

            SORIGINWAIT = 2,

            SFORWARD = 3,
            SFORWAIT_1 = 4,
            SFORWAIT_2 = 5,

            SBACKWARD = 8,
            SBACKWAIT_1 = 9,
            SBACKWAIT_2 = 10,

            SFORWAIT_SAMPLE = 11,
            SFORW_SAMPLE = 12,
            SBACKWAIT_SAMPLE = 13,
            SBACKW_SAMPLE = 14,
        };

        /// <summary>
        /// Also read by the MiniGridEvent handler to decide whether grid data is passed on.
        /// </summary>
        private CTRLST state = CTRLST.SORIGIN;

        /// <summary>
        /// Set this before Start2, because Start2 derives OrgInterval from it when it is 0 or more.
        /// </summary>
        public int ScanCnt
        {
            get
            {
                return scanCnt;
            }
            set
            {
                if (scanCnt != value)
                {
                    scanCnt = value;
                    NotifyPropertyChanged("ScanCnt");
                }
            }
        }

        /// <summary>
        /// Start2 overwrites this when ScanCnt is 0 or more, so a value set from outside lasts only
        /// for endless scans.
        /// </summary>
        public int OrgInterval
        {
            get { return orgInterval; }
            set
            {
                if (orgInterval != value)
                {
                    orgInterval = value;
                    NotifyPropertyChanged("OrgInterval");
                }
            }
        }

        public int ScanStart
        {
            get { return scanStart; }
            set
            {
                if (scanStart != value)
                {
                    scanStart = value;
                    NotifyPropertyChanged("ScanStart");
                }
            }
        }

        public int ScanEnd
        {
            get { return scanEnd; }
            set
            {
                if (scanEnd != value)
                {
                    scanEnd = value;
                    NotifyPropertyChanged("ScanEnd");
                }
            }
        }

        /// <summary>
        /// Start2 raises StartEvent and Stop raises FinishEvent, both with null event arguments;
        /// EndEvent carries the grid buffer read after each leg.
        /// </summary>
        public event EndEventHandler DataPosEvent;
        public event EndEventHandler EndEvent;
        public event EventHandler StartEvent;
        public event EventHandler FinishEvent;

        /// <summary>
        /// Speed given to SetPosParam for scan legs; moves to a sample position use
        /// gsample.Velocity instead.
        /// </summary>
        public UInt32 Velocity { get; set; }

        public GM_ScanMotion(QuaviVo quavivo, GSample gsample)
            : base(quavivo)
        {
            GMState = CTRL_STATE.SCAN;

            this.gsample = gsample;
            // -1 marks an endless scan and an unset range until Start2 supplies one.
            this.ScanCnt = -1;
            this.ScanStart = -1;
            this.ScanEnd = -1;

            state = CTRLST.SORIGIN;
            // ½ø¶à´ÎprocÖ¸ÕëÕû¶¼Ìæ»»³sleep
            // Ì«ÂéÆäÁËËµÃ÷²»ºÃÓÅ»¯
            quavivo.MiniGridEvent += (s, e) =>
                {
                    // ½âËø²Å·¢ËÍÊÂ¼þ
                    if (this.state == CTRLST.SFORWAIT_1 || this.state == CTRLST.SBACKWAIT_1)
                        if (DataPosEvent != null)
                            DataPosEvent(this, e);
                };
        }

        /// <summary>
        /// The next OnPoll starts at SORIGIN. Example: ScanCnt 4 gives OrgInterval 5, but 4 legs
        /// make only 2 round trips, so only the first cycle homes.
        /// </summary>
        protected virtual bool Start2(int start, int end)
        {
            this.ScanStart = start;
            this.ScanEnd = end;

            autoOriginCount = 0;
            this.state = CTRLST.SORIGIN;
            if (this.ScanCnt >= 0)
                OrgInterval = this.ScanCnt + 1;
            // gsample receives the new range here, before any OnPoll step asks it for a sample
            // range.
            if (gsample != null)
                gsample.Init(this.ScanStart, this.ScanEnd);


            if (this.StartEvent != null) StartEvent(this, null);
            return true;
        }

        /// <summary>
        /// Raises FinishEvent and then calls base.Stop; OnPoll reaches this when the leg count hits
        /// 0 or the drive reports ERROR_RUN.
        /// </summary>
        public override void Stop()
        {
            if (FinishEvent != null) FinishEvent(this, null);
            base.Stop();
        }

        /// <summary>
        /// Checks the drive once per poll. FINISH or READY sets src (the state field, passed by
        /// ref) to next and returns true. ERROR_RUN reports the error, stops the scan and returns
        /// false. Any other status returns false and leaves src unchanged, so the same step is
        /// checked again on the next poll.
        /// </summary>
        private bool WaitFinish(ref CTRLST src, CTRLST next)
        {
            switch (mQuaviVo.DriveStatus)
            {
                case BriveNia.DRIVE_MAN_STATUS.ERROR_RUN:
                    NotifyError(ERRNO_Running_Manual);
                    this.Stop();
                    return false;
                case BriveNia.DRIVE_MAN_STATUS.FINISH:
                case BriveNia.DRIVE_MAN_STATUS.READY:
                    src = next;
                    return true;
            }
            return false;
        }

        protected override void OnPoll()
        {
            switch (state)
            {
                case CTRLST.SORIGIN:
                    state = CTRLST.SFORWARD;
                    // Counts down one round trip when homing is enabled. Example with OrgInterval
                    // 3: cycle 1 homes and sets the count to 3, cycles 2 and 3 leave 2 and 1, and
                    // cycle 4 reaches 0 and homes again.
                    if (IsOrgEnable() && autoOriginCount > 0) autoOriginCount--;
                    if (IsOrging())
                    {
                        this.autoOriginCount = this.OrgInterval;           // »Ö¸´¼ÆÊý
                        this.mQuaviVo.Origin();
                        state = CTRLST.SORIGINWAIT;
                    }

                    break;
                case CTRLST.SORIGINWAIT:
                    // The result is ignored: on ERROR_RUN, WaitFinish has already stopped the
                    // scan, and other statuses just keep this state.
                    WaitFinish(ref state, CTRLST.SFORWARD);
                    break;
                case CTRLST.SFORWARD:
                    int fpos = ScanEnd;
                    // Only endless scans sample. With a sample range, an FlIMONLY motor ends this
                    // leg at up and samples there; other motors run to end and later make a
                    // separate move to up.
                    if (this.scanCnt == -1)
                    {
                        if (gsample != null && gsample.Check())
                        {
                            int end, up;
                            if (gsample.GetSampleRange(DIRECTION.FORWARD, out end, out up))
                            {
                                if (this.mQuaviVo.MotorType == MOTORTYPE.FlIMONLY)
                                {
                                    fpos = up;
                                }
                                else
                                {
                                    fpos = end;
                                }
                            }
                        }
                    }
                    // Every SetPosParam call in this class passes UInt32.MaxValue for all
                    // arguments after the velocity.
                    this.mQuaviVo.SetPosParam(this.Velocity, UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue, uint.MaxValue);
                    this.mQuaviVo.Runto(fpos);
                    state = CTRLST.SFORWAIT_1;
                    break;
                case CTRLST.SFORWAIT_1:
                    // The forward grid buffer is read once, on the poll that leaves this state.
                    if (WaitFinish(ref state, CTRLST.SFORWAIT_2)) FlushAD(DIRECTION.FORWARD);  // ·­Ò³¡£ÊýÊý¾Ýµ½Î»
                    break;
                case CTRLST.SFORWAIT_2:
                    state = CTRLST.SBACKWARD;
                    // ÅÐ¶ÏÐÐ³Ì
                    if (scanCnt > 0) this.scanCnt--;
                    if (this.scanCnt == 0)
                    {
                        this.Stop();
                    }
                    else if (this.scanCnt == -1)
                    {
                        // The range is asked for again rather than kept from SFORWARD. The motor
                        // type chooses between sampling where the leg ended (FlIMONLY) and a move
                        // to up at gsample.Velocity first.
                        if (gsample != null && gsample.Check())
                        {
                            int end, up;
                            if (gsample.GetSampleRange(DIRECTION.FORWARD, out end, out up))
                            {
                                if (this.mQuaviVo.MotorType == MOTORTYPE.FlIMONLY)
                                {
                                    state = CTRLST.SFORW_SAMPLE;
                                }
                                else
                                {
                                    this.mQuaviVo.SetPosParam(gsample.Velocity, UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue, uint.MaxValue);
                                    this.mQuaviVo.Runto(up);
                                    state = CTRLST.SFORWAIT_SAMPLE;
                                }
                            }
                        }
                    }

                    break;
                case CTRLST.SFORWAIT_SAMPLE:
                    WaitFinish(ref state, CTRLST.SFORW_SAMPLE);
                    break;
                case CTRLST.SFORW_SAMPLE:
                    // gsample is not null here, because this state is reached only after the null
                    // check in SFORWAIT_2.
                    gsample.Do(DIRECTION.FORWARD);
                    state = CTRLST.SBACKWARD;
                    break;
                case CTRLST.SBACKWARD:
                    var spos = ScanStart;
                    // Mirror of SFORWARD: an FlIMONLY motor ends the backward leg at end, while
                    // other motors stop at up and then move on to end.
                    if (this.scanCnt == -1)
                    {
                        if (gsample != null && gsample.Check())
                        {
                            int end, up;
                            if (gsample.GetSampleRange(DIRECTION.BACKWORD, out end, out up))
                            {
                                if (this.mQuaviVo.MotorType == MOTORTYPE.FlIMONLY)
                                {
                                    spos = end;
                                }
                                else
                                {
                                    spos = up;
                                }
                            }
                        }
                    }
                    this.mQuaviVo.SetPosParam(this.Velocity, UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue, uint.MaxValue);
                    this.mQuaviVo.Runto(spos);
                    state = CTRLST.SBACKWAIT_1;
                    break;
                case CTRLST.SBACKWAIT_1:
                    // Reads the backward grid buffer once the backward leg has finished.
                    if (WaitFinish(ref state, CTRLST.SBACKWAIT_2)) FlushAD(DIRECTION.BACKWORD);     // ·­Ò³¡£ÊýÊý¾ÝµÄµÍÒ³
                    break;
                case CTRLST.SBACKWAIT_2:
                    // Defaults to SORIGIN, so the next poll counts toward homing. This second
                    // decrement means each round trip uses two counts.
                    state = CTRLST.SORIGIN;
                    // ÅÐ¶ÏÐÐ³Ì
                    if (this.scanCnt > 0) this.scanCnt--;
                    if (this.scanCnt == 0)
                    {
                        this.Stop();
                    }
                    else if (this.scanCnt == -1)
                    {
                        if (gsample != null && gsample.Check())
                        {
                            int end, up;
                            if (gsample.GetSampleRange(DIRECTION.BACKWORD, out end, out up))
                            {
                                if (this.mQuaviVo.MotorType == MOTORTYPE.FlIMONLY)
                                {
                                    state = CTRLST.SBACKW_SAMPLE;
                                }
                                else
                                {
                                    this.mQuaviVo.SetPosParam(gsample.Velocity, UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue, uint.MaxValue);
                                    // The backward sample move goes to end at gsample.Velocity,
                                    // mirroring the forward move to up.
                                    this.mQuaviVo.Runto(end);
                                    state = CTRLST.SBACKWAIT_SAMPLE;
                                }
                            }
                        }
                    }
                    break;
                case CTRLST.SBACKWAIT_SAMPLE:
                    WaitFinish(ref state, CTRLST.SBACKW_SAMPLE);
                    break;

                case CTRLST.SBACKW_SAMPLE:
                    gsample.Do(DIRECTION.BACKWORD);
                    state = CTRLST.SORIGIN;
                    break;
            }
        }

        /// <summary>
        /// True when homing is enabled and the round-trip countdown has reached 0.
        /// </summary>
        private bool IsOrging()
        {
            if (autoOriginCount == 0 && OrgInterval > 0) return true;
            else return false;
        }

        private bool IsOrgEnable()
        {
            if (OrgInterval > 0) return true;
            else return false;
        }

        /// <summary>
        /// Converts the configured range to grid indices and reads that block from the drive.
        /// Example with ScanStart 105, ScanEnd 890, PosOfGrid 10: grid_start 10, grid_end 89, count
        /// 80. It uses ScanStart and ScanEnd even when the leg stopped at a sample position.
        /// </summary>
        private void FlushAD(DIRECTION direction)
        {
            var start_point = ScanStart;
            var end_point = ScanEnd;
            var grid_start = start_point / (int)mQuaviVo.PosOfGrid;
            var grid_end = end_point / (int)mQuaviVo.PosOfGrid;
            // Integer division truncates toward zero, so -1 already gives 0, while a start such as
            // -25 gives -2 and is raised to 0 here.
            if (grid_start < 0) grid_start = 0;
            var count = grid_end - grid_start + 1;
            int[] buf;
            mQuaviVo.GetGrid(direction, grid_start, count, out buf);
            if (EndEvent != null)
            {
                // posOfGrid is sent with the buffer so that a listener can turn grid indices back
                // into positions.
                EndEvent(this, new BriveNia.MiniGridEventArgs
                {
                    grid_start = grid_start,
                    direction = direction,
                    posOfGrid = (int)mQuaviVo.PosOfGrid,
                    buf = buf
                });
            }
        }
    }
}
