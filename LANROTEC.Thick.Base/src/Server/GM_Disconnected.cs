/*
 * Tracks the device connection reported by DynArea. On a loss it marks itself running; on
 * reconnection it either hands over to auto scan or stops. A scan in progress at the moment of
 * loss is remembered by its time, so a reconnect within one minute restarts scanning through
 * GM_AutoScan with a 5 second delay. Init must be called to subscribe to DynArea.
 */
using System;

namespace LANROTEC.Thick.Base.Server
{
    public class GM_Disconnected : GM_Base
    {
        private GM_AutoScan mGMAutoScan;
        private Common.DynArea mDynArea;
        private DateTime dt_lastscan = DateTime.MinValue;        


        public GM_Disconnected(BriveNia.QuaviVo7 quavivo)
            : base(quavivo)
        {
            this.GMState = Base.Common.CTRL_STATE.DISCONNECTED;
        }

        public void Init(Common.DynArea dynarea, GM_AutoScan gmAutoScan)
        {
            mDynArea = dynarea;
            mGMAutoScan = gmAutoScan;
            mDynArea.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(mDynArea_PropertyChanged);
        }

        void mDynArea_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "QUAVIVOIsConnect")
            {
                if (!mDynArea.QUAVIVOIsConnect)//1
                {

                    if (mDynArea.ControllerState == Common.CTRL_STATE.SCAN)//记录上一次扫描时间
                    { 
                        // Only a loss during SCAN records a time. In any other state dt_lastscan
                        // stays MinValue, and the one-minute test below fails on reconnect.
                        dt_lastscan = DateTime.Now;
                    }
                    Start();
                }
                else//2
                {
                    if (IsRunning)
                    {
                        if (DateTime.Now - dt_lastscan < TimeSpan.FromMinutes(1))//3 1分钟以内，下一个是扫描命令则自动启动扫描功能
                        {
                            mGMAutoScan.Start(5);//获取距离上次扫描时间小于1分钟，自动开始扫描
                        }
                        else//4
                            Stop();
                    }
                    // Cleared after every reconnect, so an old scan time cannot trigger auto scan
                    // after a later, unrelated loss.
                    dt_lastscan = DateTime.MinValue;
                }
            }
        }

        public override bool Start()
        {
            IsRunning = true;
            return true;
        }

        public override void Stop()
        {
            IsRunning = false;
        }

    }
}
