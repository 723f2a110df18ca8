/*
 * Base for a gage mode that runs while a poll handler is registered. Start refuses when the mode
 * is already running or the QuaviVo7 is not connected, reporting either case through
 * ErrorArisenEvent. Otherwise it sets IsRunning and registers OnPoll with PollModule.Current.
 * OnPoll calls Stop once the device reports IsFinish, and Stop unregisters the handler and clears
 * IsRunning. Derived modes call base.Start first and issue device commands only when it succeeds.
 */
using System.ComponentModel;
using BriveNia;
using FObjBase;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;


namespace LANROTEC.Thick.Base.Server
{
    public abstract class GM_Base : IGageMode, INotifyPropertyChanged, INotifyErrorArisen
    {
        /// <summary>
        /// Error codes carried in ErrorArisenEventArgs.Errno by NotifyError.
        /// </summary>
        public const byte ERRNO_StartUp_IsRunning = 0x01;
        public const byte ERRNO_StartUp_QuaviVoNoConnected = 0x02;
        public const byte ERRNO_StartUp_Param = 0x03;
        public const byte ERRNO_Running_Manual = 0x04;
        public event ErrorArisenEventHander ErrorArisenEvent;
        protected void NotifyError(byte errno)
        {
            if (ErrorArisenEvent != null)
            {
                ErrorArisenEvent(this, new ErrorArisenEventArgs() { Errno = errno });
            }
        }

        CTRL_STATE gmstate;
        public CTRL_STATE GMState
        {
            get { return gmstate; }
            protected set { gmstate = value; }
        }

        protected QuaviVo7 mQuaviVo;
        public GM_Base(QuaviVo7 quavivo)
        {
            mQuaviVo = quavivo;
            // Created once, so that the enable call in Start and the disable call in Stop pass the
            // same delegate instance.
            onpoll_func = new PollModule.PollHandler(OnPoll);
        }
        protected PollModule.PollHandler onpoll_func;
        protected virtual void OnPoll()
        {
            if (mQuaviVo.IsFinish)
            {
                Stop();
            }
        }
        bool isrunning;
        public bool IsRunning 
        {
            get { return isrunning; }
            protected set
            {
                if(isrunning != value)
                {
                    isrunning = value;
                    NotifyPropertyChanged("IsRunning");
                }
            }
        }

        /// <summary>
        /// Both checks run before any state changes, so a refused start leaves IsRunning and the
        /// poll registration untouched.
        /// </summary>
        public virtual bool Start()
        {
            if (IsRunning)
            {
                NotifyError(ERRNO_StartUp_IsRunning);
                return false;
            }

            if (mQuaviVo.IsConnected == false)
            {
                NotifyError(ERRNO_StartUp_QuaviVoNoConnected);
                return false;
            }

            IsRunning = true;
            PollModule.Current.Poll_Config(onpoll_func);
            return true;
        }
        public virtual void Stop()
        {
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.PC_DISABLE, onpoll_func);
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

        /// <summary>
        /// Returns true on idle or ready. A trigger error is reported as ERRNO_Running_Manual and
        /// stops the mode. Any other status returns false with no side effect.
        /// </summary>
        protected bool WaitFinish()
        {
            switch (mQuaviVo.DriveStatus)
            {
                case DRIVE_MAN_STATUS.DM_IDLE:
                case DRIVE_MAN_STATUS.DM_READY:
                    return true;
                case DRIVE_MAN_STATUS.DM_TRIGGERERROR:
                    NotifyError(ERRNO_Running_Manual);
                    Stop();
                    return false;
            }
            return false;
        }
    }
}
