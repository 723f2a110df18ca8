/*
 * Sends the gauge back to its origin when data becomes invalid during scanning. Starts auto scan
 * when data becomes valid again while fixed or paused. Changes of DataValid on DynArea are only
 * acted on while Enable is true, and a reported Enable change runs the same check or stops a
 * running pause. Start runs QuaviVo7.Origin, and OnPoll waits in WAIT_ORG until the device reports
 * IsFinish, then stays in WAIT_RESCAN. Init must supply the DynArea and the GM_AutoScan to drive.
 */
namespace LANROTEC.Thick.Base.Server
{
    public class GM_Pause : GM_Base
    {
        private enum STATE
        {
            WAIT_ORG,
            WAIT_RESCAN,
        }
        private Common.DynArea mDynArea;
        private GM_AutoScan mGMAutoScan;
        private STATE mState;
        /// <summary>
        /// Seconds passed to GM_AutoScan.Start. It is not assigned in this class, so it stays 0
        /// unless set elsewhere, and a 0 delay makes the rescan happen on the first one-second
        /// tick.
        /// </summary>
        public int Delay { get; set; }
        public bool Enable { get; set; }
        

        public GM_Pause(BriveNia.QuaviVo7 quavivo)
            : base(quavivo)
        {
            this.GMState = Base.Common.CTRL_STATE.PAUSE;
            Enable = false;
            this.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(GM_Pause_PropertyChanged);
        }

        /// <summary>
        /// Listens to this object's own notifications. An "Enable" change to true reapplies the
        /// current DataValid rule at once; a change to false stops the pause if it is running.
        /// </summary>
        void GM_Pause_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Enable")
            {
                if (Enable)
                {
                    update_datavalid();
                }
                else
                {
                    if (IsRunning)//fix继续自动扫描
                        Stop();
                }
            }
        }

        public void Init(Common.DynArea dynarea,GM_AutoScan gmAutoScan)
        {
            mDynArea = dynarea;
            mGMAutoScan = gmAutoScan;
            mDynArea.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(mDynArea_PropertyChanged);
        }

        /// <summary>
        /// Valid data in FIX or PAUSE starts auto scan; valid data in other states does nothing.
        /// Invalid data in SCAN or AUTOSCAN starts this pause; in any other state auto scan is
        /// stopped.
        /// </summary>
        private void update_datavalid()
        {
            if (mDynArea.DataValid)                                             //dataValid状态改变{有效的：GM_FIX,AUTOSCAN时 上位机自动寻找命令}
            {
                switch (mDynArea.ControllerState)
                {
                    case Common.CTRL_STATE.FIX:
                    case Common.CTRL_STATE.PAUSE:
                        mGMAutoScan.Start(Delay);
                        break;

                }
            }
            else                                                                 //DataValid不 ：scan或者autoscan时启动与原点状态
            {
                switch (mDynArea.ControllerState)
                {
                    case Common.CTRL_STATE.SCAN:
                    case Common.CTRL_STATE.AUTOSCAN:
                        Start();
                        break;
                    default:
                        mGMAutoScan.Stop();
                        break;
                }
            }
        }

        void mDynArea_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DataValid")
            {
                if (Enable)
                    update_datavalid();
            }
        }

        protected override void OnPoll()
        {
            switch (mState)
            {
                case STATE.WAIT_ORG:
                    if (mQuaviVo.IsFinish)                                    //复位完成之后 判断是否为false
                    {
                        mState = STATE.WAIT_RESCAN;
                    }
                    break;
                case STATE.WAIT_RESCAN:
                    // Nothing further happens in this state. A later valid-data change while the
                    // controller is in PAUSE is what starts auto scan.
                    break;
            }
        }

        public override bool Start()
        {
            bool rtn = base.Start();
            if (!rtn)
                return false;
            // Set before Origin, so the first poll already waits for the homing move to finish.
            mState = STATE.WAIT_ORG;
            mQuaviVo.Origin();//复位开始
            return true;
        }
    }
}
