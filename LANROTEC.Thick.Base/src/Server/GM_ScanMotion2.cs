/*
 * Runs a back-and-forth scan over the drive's full travel, from 0 to PosLen, as a state machine
 * that OnPoll advances one step per call. Start2 restarts it at READY_ORIGIN, which homes the
 * drive and parks it at 0 before the first forward leg; later cycles do not home again. After each
 * leg, FlushAD reads the whole grid buffer for that direction and raises EndEvent. Drive
 * MiniGridEvent callbacks are passed on as DataPosEvent only while a leg runs. ScanCnt counts
 * round trips, -1 runs until stopped, and any other value stops the scan when it reaches 0.
 */
using System;

using QuaviVo = BriveNia.QuaviVo7;
using LANROTEC.Thick.Base.Common;
using BriveNia;
using Misc;

namespace LANROTEC.Thick.Base.Server
{
    public abstract class GM_ScanMotion2 : GM_Base
    {
        /// <summary>
        /// Round trips left; OnPoll decrements it through the ScanCnt property, so each change
        /// raises a notification.
        /// </summary>
        private int scanCnt = 0;    // ×ÜÊý

        /// <summary>
        /// The READY steps run once per Start2; SFORWARD through SBACKWAIT_2 repeat for each round
        /// trip.
        /// </summary>
        private enum CTRLST
        {
            READY_ORIGIN = 1,

            READY_ORIGINWAIT,

            READY_BACKW,
            READY_BACKWAIT,

            SFORWARD,
            SFORWAIT_1,
            SFORWAIT_2,

            SBACKWARD,
            SBACKWAIT_1,
            SBACKWAIT_2,
        };

        private CTRLST state = CTRLST.READY_ORIGIN;

        protected int ScanCnt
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


        public event EndEventHandler DataPosEvent;
        public event EndEventHandler EndEvent;
        public event EventHandler StartEvent;
        public event EventHandler FinishEvent;

        public UInt32 Velocity { get; set; }

        public GM_ScanMotion2(QuaviVo quavivo)
            : base(quavivo)
        {
            GMState = CTRL_STATE.SCAN;

            // Starts as endless; a derived class sets a count through the protected property.
            this.ScanCnt = -1;
            state = CTRLST.READY_ORIGIN;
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
        /// Only resets the step and raises StartEvent; set ScanCnt before calling this.
        /// </summary>
        protected virtual bool Start2()
        {
            state = CTRLST.READY_ORIGIN;
            if (this.StartEvent != null) StartEvent(this, null);
            return true;
        }

        public override void Stop()
        {
            if (FinishEvent != null) FinishEvent(this, null);
            base.Stop();
        }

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
                case CTRLST.READY_ORIGIN:
                    this.mQuaviVo.Origin();
                    state = CTRLST.READY_ORIGINWAIT;
                    break;
                case CTRLST.READY_ORIGINWAIT:
                    // The result is ignored: on ERROR_RUN, WaitFinish has already stopped the
                    // scan.
                    WaitFinish(ref state, CTRLST.READY_BACKW);
                    break;
                case CTRLST.READY_BACKW:
                    this.mQuaviVo.SetPosParam(this.Velocity, UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue, uint.MaxValue);
                    // After homing, the drive moves to 0 so that the first forward leg starts at
                    // the low end of travel.
                    this.mQuaviVo.Runto(0);
                    state = CTRLST.READY_BACKWAIT;
                    break;
                case CTRLST.READY_BACKWAIT:
                    WaitFinish(ref state, CTRLST.SFORWARD);
                    break;

                case CTRLST.SFORWARD:
                    // The forward target is the drive's PosLen; this class has no sample range.
                    var fpos = mQuaviVo.PosLen;
                    this.mQuaviVo.SetPosParam(this.Velocity, UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue, uint.MaxValue);
                    this.mQuaviVo.Runto(fpos);
                    state = CTRLST.SFORWAIT_1;
                    break;
                case CTRLST.SFORWAIT_1:
                    // The forward grid buffer is read once, on the poll that leaves this state.
                    if(WaitFinish(ref state, CTRLST.SFORWAIT_2)) FlushAD(DIRECTION.FORWARD);  // ·­Ò³¡£ÊýÊý¾Ýµ½Î»
                    break;
                case CTRLST.SFORWAIT_2:
                    state = CTRLST.SBACKWARD;
                    break;

                case CTRLST.SBACKWARD:
                    this.mQuaviVo.SetPosParam(this.Velocity, UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue, uint.MaxValue);
                    this.mQuaviVo.Runto(0);
                    state = CTRLST.SBACKWAIT_1;
                    break;
                case CTRLST.SBACKWAIT_1:
                    if (WaitFinish(ref state, CTRLST.SBACKWAIT_2)) FlushAD(DIRECTION.BACKWORD);     // ·­Ò³¡£ÊýÊý¾ÝµÄµÍÒ³
                    break;
                case CTRLST.SBACKWAIT_2:
                    // Unlike GM_ScanMotion, the count drops once per round trip, after the
                    // backward leg. A ScanCnt of 1 stops after one round trip; 0 also stops there,
                    // because it is not decremented but still equals 0.
                    state = CTRLST.SFORWARD;
                    // ÅÐ¶ÏÐÐ³Ì
                    if (this.ScanCnt > 0) this.ScanCnt--;
                    if (this.ScanCnt == 0)
                    {
                        this.Stop();
                    }
                    break;
            }
        }


        /// <summary>
        /// Reads grid entries 0 through PosLen / PosOfGrid inclusive. Integer division truncates,
        /// so PosLen 8905 with PosOfGrid 10 gives grid_end 890 and count 891.
        /// </summary>
        private void FlushAD(DIRECTION direction)
        {
            int buf_st = 0;
            int grid_end = mQuaviVo.PosLen / mQuaviVo.PosOfGrid;
            int count = grid_end - buf_st + 1;
            int[] buf;
            mQuaviVo.GetGrid(direction, buf_st, count, out buf);
            if (EndEvent != null)
            {
                EndEvent(this, new BriveNia.MiniGridEventArgs
                {
                    grid_start = buf_st,
                    direction = direction,
                    posOfGrid = mQuaviVo.PosOfGrid,
                    buf = buf
                });
            }
        }
    }
}
