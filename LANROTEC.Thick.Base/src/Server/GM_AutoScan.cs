/*
 * Counts down a delay one second at a time while running. When it reaches zero, it stops itself
 * and calls the rescan action given to Init. Start(delay) stores the delay and calls Start(),
 * which marks the mode running, reloads Counter from Delay, resets the one-second clock and
 * registers the poll handler. OnPoll then does the countdown. Init must have supplied ReScan
 * before the countdown ends, because ReScan is invoked without a check.
 */
using System;
using LANROTEC.Thick.Base.Common;
using Misc;

namespace LANROTEC.Thick.Base.Server
{
    public class GM_AutoScan : GM_Base
    {
        public int Delay { get; set; }//自动扫描命令间隔（秒）
        public int Counter//计时器
        {
            get { return counter; }
            set
            {
                if (counter != value)
                {
                    counter = value;
                    NotifyPropertyChanged("Counter");
                }
            }
        }
        private int counter = 5;
        private DateTime dtLast = DateTime.MinValue;
        private Action ReScan;

        public GM_AutoScan(BriveNia.QuaviVo7 quavivo)
            : base(quavivo)
        {
            this.GMState = Base.Common.CTRL_STATE.AUTOSCAN;
            Delay = 5;
            Counter = Delay;
        }
        public void Init(Action reScan)
        {
            ReScan = reScan;
        }
        protected override void OnPoll()
        {
            // Polls may come faster than once a second, but the counter only ticks after a gap of
            // at least one second since dtLast. With Delay 5, the rescan fires about five seconds
            // after Start.
            if ((DateTime.Now - dtLast).TotalSeconds >= 1)
            {
                dtLast = DateTime.Now;
                //counter
                if (Counter > 0)
                    Counter--;
                //scan
                if (Counter <= 0)
                {
                    Stop();
                    ReScan();
                }
            }
        }

        /// <summary>
        /// 启动自动扫描
        /// </summary>
        /// <param name="delay">自动扫描命令间隔（秒）</param>
        /// <returns></returns>
        public bool Start(int delay)
        {
            Delay = delay;
            return this.Start();
        }

        public override bool Start()
        {
            IsRunning = true;
            Counter = Delay;
            dtLast = DateTime.Now;
            FObjBase.PollModule.Current.Poll_Config(onpoll_func);
            return true;
        }
    }
}
