/*
 * Converts the device's time-grid samples to thickness while the gauge stays in place. Each batch
 * from QuaviVo7 is collected, and once about a second of samples has built up, their average goes
 * into DynArea. Each batch is also converted sample by sample and passed on to handlers added
 * through RegistTimeGridEvent. Unlike the GM_Base modes, Start and Stop only flip IsRunning; the
 * handler is subscribed in the constructor and runs whether or not the mode is running. Init must
 * supply DynArea and the conversion function before the first batch arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BriveNia;
using System.ComponentModel;
using LANROTEC.Thick.Base.Common;
using Misc;

namespace LANROTEC.Thick.Base.Server
{
    public class GM_Fix : IGageMode, INotifyPropertyChanged, IService.IFixService
    {
        protected QuaviVo7 mQuaviVo;
        protected Common.DynArea mDynArea;
        protected AD2ThickHandler AD2Thick;
        public Common.CTRL_STATE GMState { get { return Common.CTRL_STATE.FIX; } }//gageInfo继续fix
 
        public bool IsRunning
        {
            get { return isrunning; }
            protected set
            {
                if (isrunning != value)
                {
                    isrunning = value;
                    NotifyPropertyChanged("IsRunning");
                }
            }
        }
        private bool isrunning = false;
        private List<int> Data1s = new List<int>();

        public GM_Fix(QuaviVo7 quavivo)
        {
            mQuaviVo = quavivo;
            quavivo.TimeGridEvent += new TimeGridEventHandler(quavivo_TimeGridEvent);

            
        }

        public void Init(Common.DynArea dynarea, AD2ThickHandler func_ad2thick)
        {
            mDynArea = dynarea;
            AD2Thick = func_ad2thick;
        }

        void quavivo_TimeGridEvent(object sender, BriveNia.TimeGridEventArgs e)

        {
            TimeSpan ts = e.Ts;
            // The copy is converted in place below, so the sender's array keeps its raw AD values.
            int[] t = (int[])e.Data.Clone();
            Data1s.AddRange(t);
            // Treats Ts as the time of one sample. With Ts of 1 ms (10000 ticks), 1000 collected
            // samples give 1000*10000/10000000 = 1, so the average is published and the list is
            // cleared.
            if (Data1s.Count * ts.Ticks / TimeSpan.TicksPerSecond >= 1)
            {
                int avgad = MyMath.Avg(Data1s.ToArray());
                Data1s.Clear();

                mDynArea.AD = avgad;
                mDynArea.Thick = AD2Thick(avgad);
            }
            for (int i = 0; i < t.Length; i++)
                t[i] = AD2Thick(t[i]);

            if (TimeGridEvent != null)
                TimeGridEvent(this, new Common.TimeGridEventArgs()
                {
                    time = e.Time,
                    ts = e.Ts,
                    data = t,
                });
        }

        public bool Start()
        {
            IsRunning = true;
            return true;
        }

        public void Stop()
        {
            IsRunning = false;
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;

        private event IService.TimeGridEventHandler TimeGridEvent;
        public void RegistTimeGridEvent(IService.TimeGridEventHandler handler)
        {
            TimeGridEvent += handler;
        }

        public void UnRegistTimeGridEvent(IService.TimeGridEventHandler handler)
        {
            TimeGridEvent -= handler;
        }
    }
}
