/*
 * Builds the server side of a blowing-film thickness gauge and wires its parts together. The
 * constructor makes a per-gauge parameter directory, creates the parameter, curve, warning and
 * history objects, and binds their properties to the shared DynArea. It then connects QuaviVo7 and
 * registers and starts the GM_Fix and GM_BlowingFix modes, which turn AD readings into thickness
 * through AD2Thick. Each EPC sample from GM_BlowingFix shifts the first curve's AD, and a one-shot
 * poll subscribes to bulk frame data so each non-empty frame is saved to history. A one-second
 * poll raises debounced AD range alarms, and DynArea property changes raise license and connection
 * warnings.
 */
using BriveNia;
using FObjBase;
using Misc;
using System;
using System.IO;
using LANROTEC.Thick.Base.Server;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using LANROTEC.Thick.RemoteHistory;
using LANROTEC.Thick.BulkDataModule;


namespace LANROTEC.Thick.Blowing.Server
{
    public class TDGage : ITDGageService
    {
        /// <summary>
        /// Debounced alarm for one error number: it raises ERROR only after the condition has held
        /// on cnt further polls, and raises NORMAL only if ERROR was raised.
        /// </summary>
        private class ErrNoForCheckItem
        {
            public ERRNO errno;
            public Func<bool> conditional;
            public int cnt;
            public IWarningServiceSimple mWarning;
            /// <summary>
            /// -1 means idle, a positive value counts down the remaining polls, and 0 means the
            /// alarm has been raised.
            /// </summary>
            private int timer = -1;
            public void Clear()
            {
                // Only a raised alarm is reported back as NORMAL, so an item that never reached 0
                // clears without writing a warning.
                if (timer == 0)
                {
                    mWarning.Add(errno.Type, errno.Code, errno.Descrption, ERR_STATE.NORMAL);
                }
                timer = -1;
            }
            public void OnPoll()
            {
                // With cnt 20 the first true poll sets timer to 20, and the 21st consecutive true
                // poll brings it to 0 and adds ERROR. While the condition still holds, timer stays
                // at 0 and ERROR is added again on every poll.
                if (conditional())
                {
                    if (timer < 0)
                        timer = cnt;
                    else
                    {
                        if (timer > 0)
                            timer--;
                        if (timer == 0)
                        {
                            mWarning.Add(errno.Type, errno.Code, errno.Descrption, ERR_STATE.ERROR);
                        }
                    }
                }
                else
                {
                    // A single false poll resets the countdown, so the condition must hold without
                    // a break to raise the alarm.
                    Clear();
                }
            }
        }
        /// <summary>
        /// Filled by ErrNoForCheckInit and walked by onpoll_checkErrNo once per second.
        /// </summary>
        List<ErrNoForCheckItem> ErrNoForCheckItems = new List<ErrNoForCheckItem>();
        //
        const int MARKNO_UPDATEV = 1;
        const int MARKNO_INITHISTORY = 2;
        const int MARKNO_PUSH_ACCESS = 3;
        //属性
        public string mParamDirectory;                //参数的存储目录。
        public string mName;                   //仪器名称
        public DynArea mDynArea;              //反映仪器的动态活动区，必须。
        public OBJ_FileBus.Server mServer;                //服务端
        public BlowingFixProfile mProfile;              //纠偏参数管理（吹膜纠偏）
        public CurveCollection mCurve;                   //曲线库
        public WarningSystem mWarning;                 //警报系统
        public Password mPassword;                  //密码
        public QuaviVo7 mQuaviVo;                 //AD模块物件
        private GageModeManager mGMManager;              //仪器模式管理器
        public GM_Fix mGMFix;                  //仪器模式为固定测量点

        public GM_BlowingFix mGMRenZiJiaFix;                //拔谷纠偏
        /// <summary>
        /// Records are added in the InitHistory callback, and its FileNameCustom follows the
        /// product name.
        /// </summary>
        public History<LanrotecData_ScanHistory> mHistory;
        public SysParam mSysParam;                 //系统参数
        public BulkDataService mBulk;                      //大数据交换
        public BulkDataServiceClientAdv mBulkClient;        //大数据交换

        //属性结束

        //构造
        public TDGage(string nam)
        {
            this.mName = nam;
            mParamDirectory = mName;
            if (!Directory.Exists(mParamDirectory))
            {
                Directory.CreateDirectory(mParamDirectory);
            }
            // The working directory changes before BackupFile checks its relative file names and
            // before the parameter objects are built, so those names resolve inside the gauge
            // directory.
            Environment.CurrentDirectory = mParamDirectory;
            BackupFile.Add("sysparam.xml", BackupFile.xml_isFileOK);
            BackupFile.Add("curve.xml", BackupFile.xml_isFileOK);
            BackupFile.Add("renzijiafix.xml", BackupFile.xml_isFileOK);
            BackupFile.Add("blowingdetect.xml", BackupFile.xml_isFileOK);
            BackupFile.CheckResult r = BackupFile.Check();
            mSysParam = new SysParam(null);
            mProfile = new BlowingFixProfile(null);
            mCurve = new CurveCollection(null);
            mWarning = new WarningSystem(null);
            mPassword = new Password(null);
            mHistory = new History<LanrotecData_ScanHistory>("history");
            mDynArea = new DynArea();
            // Reads the file version of the entry assembly at construction time.
            mDynArea.Version = Version;
            mDynArea.GageType = GAGE_TYPE.BLOWING;
            // Ties the product parameters to the matching DynArea properties, so the name, target,
            // alarm and Comp values that history records read from DynArea come from the product
            // profile.
            BindingOperations.SetBinding(mProfile.Param, "PName", mDynArea, "ProductName");
            BindingOperations.SetBinding(mProfile.Param, "Target", mDynArea, "Target");
            BindingOperations.SetBinding(mProfile.Param, "Alarm", mDynArea, "Alarm");
            BindingOperations.SetBinding(mProfile.Param, "Comp", mDynArea, "Comp");
            mDynArea.PropertyChanged += mDynArea_PropertyChanged;
            mGMManager = new GageModeManager();
            BindingOperations.SetBinding(mGMManager, "State", mDynArea, "ControllerState");
            //创建AD连接管道对象、初始化绑定
            mQuaviVo = new QuaviVo7();
            // Only this binding is TwoWay, so the CRC flag stays in step between SysParam and
            // QuaviVo7.
            BindingOperations.SetBinding(mSysParam, "QUAVIVO7_HasCRC", mQuaviVo, "HasCRC", BindingOperations.BindingMode.TwoWay);

            //连接AD放块
            mQuaviVo.Connect(mSysParam.QUAVIVO7EP);
            // Bound only after Connect has already used the stored QUAVIVO7EP.
            BindingOperations.SetBinding(mQuaviVo, "LocalEP", mSysParam, "QUAVIVO7EP");
            BindingOperations.SetBinding(mQuaviVo, "IStatus", mDynArea, "IStatus");
            BindingOperations.SetBinding(mQuaviVo, "OStatus", mDynArea, "OStatus");
            BindingOperations.SetBinding(mQuaviVo, "Position", mDynArea, "Position");
            BindingOperations.SetBinding(mQuaviVo, "Position2", mDynArea, "Position2");
            BindingOperations.SetBinding(mQuaviVo, "Surplus", mDynArea, "Hrs");
            BindingOperations.SetBinding(mQuaviVo, "IsConnected", mDynArea, "QUAVIVOIsConnect");

            //绑定报警模块参数
            mWarning.Init(mQuaviVo);

            //仪器模式:固定测量点
            mGMFix = new GM_Fix(mQuaviVo);
            // AD2Thick is passed as the converter, so this mode shares the curve and Comp scaling
            // with the blowing mode.
            mGMFix.Init(mDynArea, AD2Thick);
            mGMManager.AddGM(mGMFix);

            //吹膜纠偏
            mGMRenZiJiaFix = new GM_BlowingFix(mQuaviVo);
            //绑定IGM_BlowingFix参数
            BindingOperations.SetBinding(mProfile.Param, "MMode", mGMRenZiJiaFix, "MMode");
            BindingOperations.SetBinding(mProfile.Param, "FilmWidth", mGMRenZiJiaFix, "FilmWidth");
            BindingOperations.SetBinding(mProfile.Param, "FilmPosH", mGMRenZiJiaFix, "FilmPosH");
            BindingOperations.SetBinding(mProfile.Param, "BagFold0", mGMRenZiJiaFix, "BagFold0");
            BindingOperations.SetBinding(mProfile.Param, "BagFold1", mGMRenZiJiaFix, "BagFold1");

            BindingOperations.SetBinding(mGMRenZiJiaFix.mPDetect, "FilmVelocity", mDynArea, "FilmVelocity");

            mGMManager.AddGM(mGMRenZiJiaFix);
            //传感器数据发布
            mBulk = new BulkDataService(mGMRenZiJiaFix.NBolts, 1, 400);
            mBulkClient = new BulkDataServiceClientAdv(mBulk);
            // mBulk has to exist before Init, because GM_BlowingFix is given it here along with
            // AD2Thick and DynArea.
            mGMRenZiJiaFix.Init(mBulk, AD2Thick, this.mDynArea);
            mGMRenZiJiaFix.EPCSampled += mGMRenZiJiaFix_EPCSampled;
            mGMRenZiJiaFix.Start();
            mServer = new OBJ_FileBus.Server("");
            // InitHistory runs once on a later poll instead of inside the constructor, tagged
            // MARKNO_INITHISTORY.
            PollModule.Current.Poll_JustOnce(InitHistory, this, MARKNO_INITHISTORY);
            ErrNoForCheckInit();
        }

        /// <summary>
        /// The sample is stored in SampleAD[0] even when there are no curves. Otherwise the first
        /// curve's AD is paired with the new reading, for example OrgAD 5000 and CurrAD 5100, and
        /// ReviseCurve rebuilds the revised curve that AD2Thick reads with AD2ValueFlag.Revised.
        /// </summary>
        private void mGMRenZiJiaFix_EPCSampled(int ad)
        {
            var curves = this.mCurve;
            this.mDynArea.SampleAD[0] = ad;
            var li = new List<CurveCollection.ExChange>();
            if (curves.Curves.Count == 0)
                return;
            li.Add(new CurveCollection.ExChange()
            {
                OrgAD = curves.Curves[0].AD,
                CurrAD = ad
            });
            curves.ModifyExChange(li);
            curves.ReviseCurve();
        }

        private void ErrNoForCheckInit()
        {
            ErrNoForCheckItems.Add(new ErrNoForCheckItem()
            {
                errno = ERRNOs.BASE_ERRNO_AD_MIN,
                cnt = 20,
                conditional = () => mDynArea.AD < mDynArea.ADMax * 0.01
            });
            ErrNoForCheckItems.Add(new ErrNoForCheckItem()
            {
                errno = ERRNOs.BASE_ERRNO_AD_MAX,
                cnt = 20,
                conditional = () => mDynArea.AD > mDynArea.ADMax * 0.98
            });

            foreach (var n in this.ErrNoForCheckItems)
            {
                // The warning sink is set after the items are created, because the initializers do
                // not set it.
                n.mWarning = this.mWarning;
            }
            // Fixed one-second repeat, so cnt 20 means a condition must persist for about 21
            // seconds before it alarms.
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.REPEAT_FIX, onpoll_checkErrNo, TimeSpan.FromSeconds(1));

        }
        private void onpoll_checkErrNo()
        {
            // While the device is disconnected, any raised AD range alarms are returned to NORMAL,
            // the countdowns are reset, and no checks run.
            if (!mDynArea.QUAVIVOIsConnect)
            {
                foreach (var n in this.ErrNoForCheckItems)
                    n.Clear();
                return;
            }
            foreach (var n in this.ErrNoForCheckItems)
                n.OnPoll();


        }

        void mDynArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Hrs")
            {
                // Zero is excluded, and every Hrs change inside 1 to 47 adds the tip message
                // again.
                if (mDynArea.Hrs < 48 && mDynArea.Hrs > 0)
                {
                    mWarning.Add(ERRNOs.BASE_ERRNO_LICENSE_TIP.Type, ERRNOs.BASE_ERRNO_LICENSE_TIP.Code, ERRNOs.BASE_ERRNO_LICENSE_TIP.Descrption, ERR_STATE.MESSAGE);
                }
            }
            else if (e.PropertyName == "SecuteLock")
            {
                // The lock state maps straight onto the license warning: set gives ERROR and
                // cleared gives NORMAL.
                if (mDynArea.SecuteLock)
                {
                    mWarning.Add(ERRNOs.BASE_ERRNO_LICENSE.Type, ERRNOs.BASE_ERRNO_LICENSE.Code, ERRNOs.BASE_ERRNO_LICENSE.Descrption, ERR_STATE.ERROR);
                }
                else
                {
                    mWarning.Add(ERRNOs.BASE_ERRNO_LICENSE.Type, ERRNOs.BASE_ERRNO_LICENSE.Code, ERRNOs.BASE_ERRNO_LICENSE.Descrption, ERR_STATE.NORMAL);
                }
            }
            else if (e.PropertyName == "QUAVIVOIsConnect")
            {
                if (!mDynArea.QUAVIVOIsConnect)
                {
                    this.mWarning.Add(ERRNOs.BASE_ERRNO_QUAVIVO7DISCONNECTED.Type, ERRNOs.BASE_ERRNO_QUAVIVO7DISCONNECTED.Code, ERRNOs.BASE_ERRNO_QUAVIVO7DISCONNECTED.Descrption, ERR_STATE.ERROR);
                }
                else
                {
                    this.mWarning.Add(ERRNOs.BASE_ERRNO_QUAVIVO7DISCONNECTED.Type, ERRNOs.BASE_ERRNO_QUAVIVO7DISCONNECTED.Code, ERRNOs.BASE_ERRNO_QUAVIVO7DISCONNECTED.Descrption, ERR_STATE.NORMAL);
                }
            }
        }



        private void InitHistory()
        {
            // Requests frame data with mix 1. The callback builds one history record from the
            // returned frame and the current DynArea values.
            mBulk.PushNewFrameData(new LANROTEC.Thick.BulkDataModule.BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam() { mix = 1 }, (AyncState, retData) =>
            {
                var ret = (retData as LANROTEC.Thick.BulkDataModule.BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataReturn);
                // A frame time of DateTime.MinValue marks an empty frame, which is skipped.
                if (ret.dt == DateTime.MinValue)
                {
                    //不保存空包
                }
                else
                {
                    var rec = new LanrotecData_ScanHistory()
                    {
                        Time = ret.dt,
                        Comp = this.mDynArea.Comp,
                        Shift = this.mDynArea.Shift,
                        Target = this.mDynArea.Target,
                        Alarm = this.mDynArea.Alarm,
                        Valid = this.mDynArea.DataValid,
                        BoltCnt = this.mDynArea.NBolts,
                        BoltNo1st = this.mDynArea.FirstBoltNo,
                        Data = ret.result
                    };
                    // Copies the first three SampleAD entries into the record. EPC samples update
                    // only index 0.
                    for (int i = 0; i < 3; i++)
                        rec.SampleAD[i] = this.mDynArea.SampleAD[i];
                    this.mHistory.Add(rec);
                }
            }, this);

            // Each change of product name sets the history's custom file name.
            Misc.BindingOperations.SetBinding(this.mDynArea, "ProductName", this.mHistory, "FileNameCustom");
        }

        //属性
        public string Version
        {
            get
            {
                Assembly a = Assembly.GetEntryAssembly();
                FileInfo fi = new FileInfo(a.Location);
                FileVersionInfo finfo = FileVersionInfo.GetVersionInfo(a.Location);
                return finfo.FileVersion;
            }
        }
        //方法
        #region  实现接口
        int AD2Thick(int ad)
        {
            // Invalid AD input yields NULL_VALUE rather than a converted value.
            int thick = Misc.MyBase.NULL_VALUE;
            if (Misc.MyBase.ISVALIDATA(ad))
            {
                thick = this.mCurve.AD2Value(ad, AD2ValueFlag.Revised);
                // Scaled by Comp and truncated toward zero: a curve value of 999 with Comp 1.05
                // gives 1048.95 and then 1048.
                thick = (int)(thick * mProfile.Param.Comp);
            }
            return thick;
        }
        #endregion
        public void SetDeviceState(bool devicestate)
        {

        }
        /// <summary>
        /// Restarts GM_BlowingFix, the same action as StartP2 with MEASURING.
        /// </summary>
        public void StartP1()
        {
            mGMRenZiJiaFix.Start();
        }
        /// <summary>
        /// Forwards with target position 0.
        /// </summary>
        public void StartP2(STARTP2_MODE mode)
        {
            StartP2(mode, 0);
        }
        public void StartP2(STARTP2_MODE mode, int targetpos)
        {
            // Of the listed modes, only MEASURING does anything here, and it starts GM_BlowingFix.
            // targetpos is not read.
            switch (mode)
            {
                case STARTP2_MODE.MEASURING:
                    mGMRenZiJiaFix.Start();
                    break;
                case STARTP2_MODE.MASKINGLEFT:
                    break;
                case STARTP2_MODE.MASKINGRIGHT:
                    break;
                case STARTP2_MODE.F8PROGRAM:
                    break;
                case STARTP2_MODE.REMARKERCENTER:
                    break;
                default: break;
            }
        }

        public void RollDown()
        {
            // Counts roll changes in DynArea, one per call.
            this.mDynArea.RollDown++;
        }
    }

}
