/*
 * Raises a scan-overrun warning when a pushed frame has AlarmCnt consecutive valid points farther
 * from Target than AlarmLine * Alarm. Init stores the warning and bulk-data services and binds
 * Target and Alarm with the dynarea object. It then schedules a subscription for frame pushes at
 * resolution Mix. Each pushed frame reaches GetFrameDataCB and is checked only while Enable is
 * true. A Mix change after Init closes the old subscription and opens a new one.
 */
using System;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.BulkDataModule;
using FObjBase;
using Misc;
using System.ComponentModel;
using LANROTEC.Thick.Base.Common;


namespace LANROTEC.Thick.Base.Server
{
    public class ScanWarning : ISaveToXml,INotifyPropertyChanged, IScanWarningService
    {
        #region<IService>
        IWarningServiceSimple mWarning;
        IBulkDataService mBulkData;
        /// <summary>
        /// This is the Mix of the subscription currently open. It is kept because Mix already holds
        /// the new value by the time its change is reported.
        /// </summary>
        int curr_frame_mix;
        #endregion

        #region<Property>
        bool enable;
        int target;
        int alarm;
        double alarmline;
        int alarmcnt;
        int mix;
        public bool Enable
        {
            get
            {
                return enable;
            }
            set
            {
                if (enable != value)
                {
                    enable = value;
                    NotifyPropertyChanged("Enable");
                }
            }
        }
        public int Target
        {
            get 
            {
                return target; 
            }
            protected set
            {
                if (target != value)
                {
                    target = value;
                    NotifyPropertyChanged("Target");
                }
            }
        }
        public int Alarm
        {
            get 
            {
                return alarm; 
            }
            protected set
            {
                if (alarm != value)
                {
                    alarm = value;
                    NotifyPropertyChanged("Alarm");
                }
            }
        }
        public double AlarmLine
        {
            get 
            {
                return alarmline; 
            }
            set
            {
                if (alarmline != value)
                {
                    alarmline = value;
                    NotifyPropertyChanged("AlarmLine");
                }
            }
        }
        public int AlarmCnt
        {
            get 
            { 
                return alarmcnt; 
            }
            set 
            {
                if (alarmcnt != value)
                {
                    alarmcnt = value;
                    NotifyPropertyChanged("AlarmCnt");
                }
            }
        }
        public int Mix
        {
            get
            {
                return mix;
            }
            set
            {
                if (mix != value)
                {
                    mix = value;
                    NotifyPropertyChanged("Mix");
                }
            }
        }
        #endregion

        #region<Funcs>
        /// <summary>
        /// Counts consecutive out-of-band points, and an invalid or in-band point resets the count.
        /// For example, Target 3000, Alarm 100, AlarmLine 1 and AlarmCnt 5 give true for five
        /// points in a row outside 2900..3100; a reading exactly 100 away does not count.
        /// </summary>
        bool Check(int []data)
        {
            int n = 0;
            for (int i = 0; i < data.Length; i++)//检查扫描数据是否符合错位条件
            {
                int val = data[i];
                if (!MyBase.ISVALIDATA(val))
                {
                    n = 0;
                    continue;
                }
                int diff = Math.Abs(val - Target);
                if (diff > AlarmLine * Alarm)
                {
                    //报警逻辑
                    n++;
                    if (n >= AlarmCnt) return true;
                    //报警逻辑
                }
                else
                {
                    n = 0;//数据只有在满足一定连续次数的情况下才会报警
                }
            }
            return false;
        }
        #endregion

        public void Apply()
        {
            Save();
        }
        #region<constructor>
        /// <summary>
        /// Defaults are set before Load so the file can override them. These Mix changes happen
        /// before Init attaches the resubscribe handler, so no bulk-data call is made.
        /// </summary>
        public ScanWarning()
        {
            this.Mix = 6;
            this.AlarmCnt = 5;
            this.AlarmLine = 1;
            this.Enable = false;
            Load();
        }
        #endregion

        #region<Inits:poperties with ThickCurveModule>
        /// <summary>
        /// Must run before frames or Mix changes are handled, because the callback and the Mix
        /// handler use mWarning and mBulkData.
        /// </summary>
        public void Init( IWarningServiceSimple warning , DynArea dynarea , IBulkDataService bulkdata )
        {
            mWarning = warning;
            mBulkData = bulkdata;
            BindingOperations.SetBinding(dynarea, "Target", this, "Target");
            BindingOperations.SetBinding(dynarea, "Alarm", this, "Alarm");
            // The handler is attached only after the services are stored, so Mix changes from the
            // constructor or Load never reach the bulk-data service.
            PropertyChanged += new PropertyChangedEventHandler(ScanWarning_PropertyChanged);
            PollModule.Current.Poll_JustOnce(new PollModule.PollHandler(() =>
            {
                curr_frame_mix = Mix;
                mBulkData.PushNewFrameData(
                    new BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam() { mix = Mix },
                    new AsyncCBHandler(GetFrameDataCB), this);
            }), this, 1);
        }
        /// <summary>
        /// Frames arriving while Enable is false are dropped unchecked. A positive check adds one
        /// SCAN_ERRNO_OVERRUN entry per offending frame.
        /// </summary>
        void GetFrameDataCB(object AyncState, object retData)
        {
            BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataReturn ret = retData as BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataReturn;
            if (Enable)
            {
                if (Check(ret.result))
                {
                    //需要执行错位保护
                    //发出错位警告信息
                    mWarning.Add(ERRNOs.SCAN_ERRNO_OVERRUN.Type, ERRNOs.SCAN_ERRNO_OVERRUN.Code, ERRNOs.SCAN_ERRNO_OVERRUN.Descrption, ERR_STATE.ONCE);
                }
            }
        }
        #endregion

        #region<handler>
        /// <summary>
        /// The push opened with the previous Mix is closed before one with the new value is
        /// requested.
        /// </summary>
        void ScanWarning_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Mix")
            {
                BULKDATA_OBJ_INTERFACE.Pack_CallClosePushNewFrameData closeParam = new BULKDATA_OBJ_INTERFACE.Pack_CallClosePushNewFrameData();
                closeParam.mix = curr_frame_mix;
                mBulkData.ClosePushNewFrameData(closeParam, this);
                curr_frame_mix = Mix;
                mBulkData.PushNewFrameData(
                    new BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam() { mix = curr_frame_mix },
                    new AsyncCBHandler(GetFrameDataCB), this);
            }
        }
        #endregion

        #region<ISaveToXml>
        public void Save()
        {
            SaveToXmlHepler.Save("scanwarning.xml", this);
        }
        public bool Load()
        {
            return SaveToXmlHepler.Load("scanwarning.xml", this);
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
        /// Target and Alarm are not persisted, because their values come through the binding set up
        /// in Init.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[]{ 
                "Enable",
                "Mix",
                "AlarmLine",
                "AlarmCnt"
            };
        }
        #endregion
    }
}
