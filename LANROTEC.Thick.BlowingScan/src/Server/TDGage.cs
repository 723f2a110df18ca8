/*
 * Builds and runs the server side of a blown-film thickness gauge around one QuaviVo7 board. The
 * constructor checks backed-up parameter files, creates the parameter objects, connects the board,
 * and ties board status, profile and parameter values into the shared DynArea through bindings and
 * change handlers. It then registers each gauge mode object with the GageModeManager, whose State
 * feeds DynArea.ControllerState, and StartP1 and StartP2 start those modes on request. Film
 * velocity, data validity and warnings come from board events, a one-second poll and a one-second
 * dispatcher timer. AD2Thick turns raw AD counts into thickness for the fix and blowing-scan
 * modes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using FObjBase;
using OBJ_FileBus;
using Misc;
using System.IO;
using BriveNia;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.Server;

namespace LANROTEC.Thick.BlowingScan.Server
{
    using Common = LANROTEC.Thick.Base.Common;
    using Server = LANROTEC.Thick.Base.Server;
    using IService = LANROTEC.Thick.Base.IService;
    using Remote = LANROTEC.Thick.RemoteHistory;

    /// <summary>
    /// Wires the blown-film gauge: loads parameters, connects the QuaviVo7 board, registers every
    /// gauge mode with the mode manager and binds board and parameter values into DynArea.
    /// </summary>
    public class TDGage : IService.ITDGageService
    {
        /// <summary>
        /// Mark numbers passed with this object to PollModule.Poll_JustOnce to tag the deferred
        /// jobs it queues.
        /// </summary>
        private const int MARKNO_UPDATEV = 1;
        private const int MARKNO_INITHISTORY = 2;
        private const int MARKNO_PUSH_ACCESS = 3;

        /// <summary>
        /// Set to the gauge name and made the process working directory by the constructor, so
        /// relative file names used afterwards resolve inside it.
        /// </summary>
        public string mParamDirectory;
        public string mName;
        public Common.DynArea mDynArea;
        public OBJ_FileBus.Server mServer;
        public Server.InitParam mInitParam = null;
        public Server.Profile mProfile = null;
        public Server.BorderSearch mBorderSearch = null;
        public Server.CurveCollection mCurve = null;
        public Server.WarningSystem mWarning = null;
        public Server.ScanWarning mScanWarning = null;

        public Server.Password mPassword = null;

        public BriveNia.QuaviVo7 mQuaviVo = null;

        public Server.GSample mGetSample = null;

        /// <summary>
        /// Holds every mode object the constructor adds; its State is bound to
        /// DynArea.ControllerState.
        /// </summary>
        private Server.GageModeManager mGMManager = null;
        private Server.GM_Disconnected mGMDisconnected = null;
        private Server.GM_Pause mGMPause = null;
        private Server.GM_AutoScan mGMAutoScan = null;
        private Server.GM_Forward mGMForw = null;
        private Server.GM_Backward mGMBackw = null;
        private Server.GM_Origin mGMOrg = null;
        private Server.GM_Stop mGMStop = null;
        private Server.GM_Goto mGMRunto = null;
        public Server.GM_ScanCorr mGMScanCorr = null;
        public Server.GM_Scan mGMScan = null;
        public Server.GM_Fix mGMFix = null;
        public GM_BlowingScan mGMRenZiJiaScan = null;
        public Server.GM_GageInfo mGMGageInfo;
        public Remote.History<Common.LanrotecData_ScanHistory> mHistory = null;

        public Server.SysParam mSysParam = null;
        public BulkDataModule.BulkDataService mBulk = null;
        public BulkDataModule.BulkDataServiceClientAdv mBulkClient = null;

        /// <summary>
        /// AD range checks polled once a second by onpoll_checkErrNo; each raises its warning only
        /// after its condition has held over a run of polls.
        /// </summary>
        private List<ErrNoForCheckItem> ErrNoForCheckItems = new List<ErrNoForCheckItem>();

        /// <summary>
        /// Only takes effect when DataValidSrc is BYDEVICESTATE. update_datavalid has no case for
        /// that source, so this is the only shown path that sets DataValid for it.
        /// </summary>
        public void SetDeviceState(bool devicestate) {

            if (mInitParam.DataValidSrc == Common.DATAVALIDSRC.BYDEVICESTATE)
            {
                mDynArea.DataValid = devicestate;
            }
        }

        /// <summary>
        /// Starts the blowing-scan mode; the constructor also hands this method to GM_AutoScan as
        /// its start callback.
        /// </summary>
        public void StartP1()
        {
            mGMRenZiJiaScan.Start();
        }
        public void StartP2(Common.STARTP2_MODE mode) {
            StartP2(mode, 0);
        }
        /// <summary>
        /// Picks the mode object for a manual command: FW and FW_WORKING both start the forward
        /// jog, BW and BW_WORKING the backward jog, and SOURCE starts GM_Stop. targetpos is only
        /// used for RUNTO, and any other mode value does nothing.
        /// </summary>
        public void StartP2(Common.STARTP2_MODE mode, int targetpos)
        {
            switch (mode) { 

                case Common.STARTP2_MODE.ORIGIN:
                    mGMOrg.Start();
                    break;
                case Common.STARTP2_MODE.SOURCE:
                    mGMStop.Start();
                    break;
                case Common.STARTP2_MODE.FW:
                case Common.STARTP2_MODE.FW_WORKING:
                    mGMForw.Start();
                    break;
                case Common.STARTP2_MODE.BW:
                case Common.STARTP2_MODE.BW_WORKING:
                    mGMBackw.Start();
                    break;
                case Common.STARTP2_MODE.RUNTO:
                    mGMRunto.Start(targetpos);
                    break;
            }
        }
        /// <summary>
        /// Counts DynArea.RollDown up by one per call.
        /// </summary>
        public void RollDown()
        {
            mDynArea.RollDown++;
        }


        /// <summary>
        /// Order matters here: the directory must exist and be current before the backup check and
        /// parameter objects, mWarning must exist before the check result can be reported, and
        /// mBulk must exist before ScanWarning and the blowing-scan Init use it.
        /// </summary>
        public TDGage(string nam)
        {
            mName = nam;
            mParamDirectory = mName;
            if (!Directory.Exists(mParamDirectory))
            {
                Directory.CreateDirectory(mParamDirectory);
            }
            // The BackupFile names registered next are relative, so they now resolve inside
            // mParamDirectory.
            Environment.CurrentDirectory = mParamDirectory;


            BackupFile.Add("sysparam.xml", BackupFile.xml_isFileOK);
            BackupFile.Add(1, "initparam.xml", BackupFile.xml_isFileOK);
            BackupFile.Add(1, "scancorr.csv", BackupFile.csv_isFileOK);
            BackupFile.Add(1, "gageinfo.xml", BackupFile.xml_isFileOK);
            BackupFile.Add(1, "gsample.xml", BackupFile.xml_isFileOK);
            BackupFile.Add("curve.xml", BackupFile.xml_isFileOK);
            BackupFile.Add("renzijiascan.xml", BackupFile.xml_isFileOK);
		
	        // The result is kept in ck and only reported once mWarning exists: Error adds the
	        // restore-failed warning and Repair adds the restored warning, each as a ONCE entry.
	        BackupFile.CheckResult ck = BackupFile.Check(); 
	
            mSysParam = new Server.SysParam(null);

            mInitParam = new Server.InitParam(null);
            // HasHold is forced off before the binding below, so UpdateValidRange spans the full
            // stroke whenever PosLength changes.
            mInitParam.HasHold = false;



            mProfile = new Server.Profile(null);
            mBorderSearch = new Server.BorderSearchPlastic(null);
            mCurve = new Server.CurveCollection(null);
            mPassword = new Server.Password(null);


            BindingOperations.SetBinding(mInitParam, new string[] { "HasHold", "PosLength" }, UpdateValidRange);
           

            mHistory = new Remote.History<Common.LanrotecData_ScanHistory>("history");

            mDynArea = new Common.DynArea();
            mDynArea.Version = Version;
            BindingOperations.SetBinding(mProfile, "PName", mDynArea, "ProductName");
            BindingOperations.SetBinding(mProfile, "Target", mDynArea, "Target");
            BindingOperations.SetBinding(mProfile, "Alarm", mDynArea, "Alarm");
            BindingOperations.SetBinding(mProfile, "Comp", mDynArea, "Comp");
            BindingOperations.SetBinding(mProfile, "Shift", mDynArea, "Shift");

            BindingOperations.SetBinding(mBorderSearch, new string[] { "Width" }, UpdateWidth);
            mInitParam.PropertyChanged += mInitParam_PropertyChanged;


            mDynArea.PropertyChanged += mDynArea_PropertyChanged;

            mGMManager = new Server.GageModeManager();
            BindingOperations.SetBinding(mGMManager, "State", mDynArea, "ControllerState");

            mQuaviVo = new QuaviVo7();
            // Connects with the endpoint stored in SysParam; the binding on the next line copies
            // the board's LocalEP back into QUAVIVO7EP.
            mQuaviVo.Connect(mSysParam.QUAVIVO7EP);
            BindingOperations.SetBinding(mQuaviVo, "LocalEP", mSysParam, "QUAVIVO7EP");

            // PosLength flows into the board, while position, I/O status, Surplus (shown as Hrs)
            // and connection state flow out to DynArea, and PosOfGrid flows from the board back
            // into InitParam.
            BindingOperations.SetBinding(mInitParam, "PosLength", mQuaviVo, "PosLen");
            BindingOperations.SetBinding(mQuaviVo, "IStatus", mDynArea, "IStatus");
            BindingOperations.SetBinding(mQuaviVo, "OStatus", mDynArea, "OStatus");
            BindingOperations.SetBinding(mQuaviVo, "Position", mDynArea, "Position");
            BindingOperations.SetBinding(mQuaviVo, "Position2", mDynArea, "Position2");
            BindingOperations.SetBinding(mQuaviVo, "Surplus", mDynArea, "Hrs");
            BindingOperations.SetBinding(mQuaviVo, "IsConnected", mDynArea, "QUAVIVOIsConnect");
            BindingOperations.SetBinding(mQuaviVo, "PosOfGrid", mInitParam, "PosOfGrid");

            mQuaviVo.PropertyChanged += mQuaviVo_PropertyChanged_Speed;
            mQuaviVo.PropertyChanged += mQuaviVo_PropertyChanged_Speed2;
		
            // Must follow the creation of mQuaviVo, because it subscribes the ROUND film-velocity
            // handler to the board's IStatus events.
            InitRoundFilmVelocity();
	
            mQuaviVo.IStatusChangedEvent += mQuaviVo_IStatusChangedEvent;

            BindingOperations.SetBinding(mInitParam, new string[] { "DataValidSrc" },  update_datavalid);
            // The handlers run when any listed property changes, and UpdatePosParam pushes all
            // five motion values together even if only one changed.
            BindingOperations.SetBinding(mQuaviVo, new string[] { "Ratio02", "Ratio01" },  UpdateSpeed1Scale);
            BindingOperations.SetBinding(mInitParam, new string[] { "SVelocity", "ATime", "DTime", "HVelocity1", "HVelocity2" }, UpdatePosParam);

            BindingOperations.SetBinding(mQuaviVo, new string[] { "IsConnected" }, mQuaviVo_IsConnectedChanged);

            mWarning = new Server.WarningSystem(null);
            mWarning.Init(mQuaviVo);
            if (ck == BackupFile.CheckResult.Error)
                mWarning.Add(ERRNOs.BASE_ERRNO_FILE_ERR_RESTORE, Common.ERR_STATE.ONCE);
            else if (ck == BackupFile.CheckResult.Repair)
                mWarning.Add(ERRNOs.BASE_ERRNO_FILE_RESTORE, Common.ERR_STATE.ONCE);

            mGMFix = new Server.GM_Fix(mQuaviVo);
            // GM_Fix and GM_BlowingScan both receive AD2Thick, so both convert with the same
            // curve, Comp and Shift.
            mGMFix.Init(mDynArea, AD2Thick);
            mGMManager.AddGM(mGMFix);

            mGMAutoScan = new Server.GM_AutoScan(mQuaviVo);
            mGMAutoScan.Init(StartP1);
            BindingOperations.SetBinding(mGMAutoScan, "Counter", mDynArea, "AutoScanCounter");
            mGMManager.AddGM(mGMAutoScan);

            mGMDisconnected = new Server.GM_Disconnected(mQuaviVo);
            mGMDisconnected.Init(mDynArea, mGMAutoScan);
            mGMManager.AddGM(mGMDisconnected);


            mGMPause = new Server.GM_Pause(mQuaviVo);
            mGMPause.Init(mDynArea, mGMAutoScan);
            // Pause takes its Delay from ReStartDelay and its Enable from AutoF1F3.
            BindingOperations.SetBinding(mInitParam, "ReStartDelay", mGMPause, "Delay");
            BindingOperations.SetBinding(mInitParam, "AutoF1F3", mGMPause, "Enable");
            mGMManager.AddGM(mGMPause);

            mGMForw = new Server.GM_Forward(mQuaviVo);
            BindingOperations.SetBinding(mInitParam, "VJOG", mGMForw, "Velocity");
            mGMManager.AddGM(mGMForw);

            mGMBackw = new Server.GM_Backward(mQuaviVo);
            BindingOperations.SetBinding(mInitParam, "VJOG", mGMBackw, "Velocity");
            mGMManager.AddGM(mGMBackw);

            mGMRunto = new Server.GM_Goto(mQuaviVo);
            BindingOperations.SetBinding(mInitParam, "VJOG", mGMRunto, "Velocity");
            mGMManager.AddGM(mGMRunto);

            mGMOrg = new Server.GM_Origin(mQuaviVo);
            mGMManager.AddGM(mGMOrg);

            mGMStop = new Server.GM_Stop(mQuaviVo);
            mGMManager.AddGM(mGMStop);

            mGMGageInfo = new Server.GM_GageInfo(mQuaviVo);
            BindingOperations.SetBinding(mInitParam, "VAccuracy", mGMGageInfo, "Velocity");
            mGMManager.AddGM(mGMGageInfo);

            mGMScanCorr = new Server.GM_ScanCorr(mQuaviVo);
            mGMManager.AddGM(mGMScanCorr);
            mQuaviVo.CorrectADs = mGMScanCorr.CorrectADs;
            BindingOperations.SetBinding(mInitParam, "VAccuracy", mGMScanCorr, "Velocity");
            // OneWayToSource: GM_ScanCorr's ValidBegin and ValidEnd are written into
            // BorderSearch.Valid, the same range that UpdateValidRange sets when HasHold is false.
            BindingOperations.SetBinding(mBorderSearch.Valid, "Begin", mGMScanCorr, "ValidBegin", BindingOperations.BindingMode.OneWayToSource);
            BindingOperations.SetBinding(mBorderSearch.Valid, "End", mGMScanCorr, "ValidEnd", BindingOperations.BindingMode.OneWayToSource);

            mGetSample = new Server.GSample(mQuaviVo, mGMGageInfo);
            // Relies on Samples holding at least one cell; the first sample's AD feeds
            // BorderSearch.CurrTempAD.
            BindingOperations.SetBinding(mGetSample.Samples[0], "AD", mBorderSearch, "CurrTempAD");
            BindingOperations.SetBinding(mInitParam, "VAccuracy", mGetSample, "Velocity");
            mGetSample.SampleChangedEvent += getSample_SampleChangedEvent;


            

            mGMRenZiJiaScan = new GM_BlowingScan(mQuaviVo, mGetSample);
            mGMManager.AddGM(mGMRenZiJiaScan);
            // Bulk storage is sized with the scan's current NBolts, and
            // mGMRenZiJiaScan_PropertyChanged keeps mBulk.NBolts in step later.
            mBulk = new BulkDataModule.BulkDataService(mGMRenZiJiaScan.NBolts, 1, 400);
            mBulkClient = new BulkDataModule.BulkDataServiceClientAdv(mBulk);


            mScanWarning = new Server.ScanWarning();
            mScanWarning.Init(mWarning, mDynArea, mBulk);

            BindingOperations.SetBinding(mInitParam, "AutoOrgInterval", mGMRenZiJiaScan, "OrgInterval");
            BindingOperations.SetBinding(mInitParam, "VScan", mGMRenZiJiaScan, "Velocity");
            BindingOperations.SetBinding(mGMRenZiJiaScan, "FilmVelocity", mDynArea, "FilmVelocity");

		

            // Data and scan bolt ranges both span 1..NBolts (1..120 for 120 bolts); the NBolts
            // handler repeats these writes.
            mDynArea.NBolts = mGMRenZiJiaScan.NBolts;
            mDynArea.FirstBoltNo = 1;
            mDynArea.DataBoltNoBegin = 1;
            mDynArea.DataBoltNoEnd = mGMRenZiJiaScan.NBolts;
            mDynArea.ScanBoltNoBegin = 1;
            mDynArea.ScanBoltNoEnd = mGMRenZiJiaScan.NBolts;

            mGMRenZiJiaScan.Init(mBulk, mBorderSearch, mDynArea, AD2Thick);
            mGMRenZiJiaScan.PropertyChanged += mGMRenZiJiaScan_PropertyChanged;


            mServer = new OBJ_FileBus.Server("");

            // InitHistory runs once from the poll loop rather than inline, tagged with
            // MARKNO_INITHISTORY.
            PollModule.Current.Poll_JustOnce(InitHistory, this, MARKNO_INITHISTORY);
            // Starts the one-second AD range polling; the items need mWarning, which is already
            // set by this point.
            ErrNoForCheckInit();
        }
       

        /// <summary>
        /// With HasHold false the valid range covers every position, so PosLength 8000 gives Begin
        /// 0 and End 7999. With HasHold true nothing is written here, leaving the range to other
        /// writers such as the GM_ScanCorr binding.
        /// </summary>
        void UpdateValidRange()
        {
            if (!mInitParam.HasHold)
            {
                mBorderSearch.Valid.Begin = 0;
                mBorderSearch.Valid.End = mInitParam.PosLength - 1;
            }
        }

        /// <summary>
        /// Width is scaled by Encoder1_mmpp, so Width 5000 with Encoder1_mmpp 0.2 gives 1000.
        /// mInitParam_PropertyChanged repeats this, so a change to either factor updates
        /// DynArea.Width.
        /// </summary>
        void UpdateWidth()
        {
            mDynArea.Width = mBorderSearch.Width * mInitParam.Encoder1_mmpp;
        }

        void mInitParam_PropertyChanged(object s, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Encoder1_mmpp")
            {
                mDynArea.Width = mBorderSearch.Width * mInitParam.Encoder1_mmpp;
            }
        }

        /// <summary>
        /// Speed times Encoder1_mmpp is then multiplied by 60 and divided by 1000: Speed 1000 with
        /// Encoder1_mmpp 0.1 gives 100, then 6. Velocity follows Speed whatever FilmVSrc is.
        /// </summary>
        void mQuaviVo_PropertyChanged_Speed(object s, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Speed")
            {
                double v = mQuaviVo.Speed * mInitParam.Encoder1_mmpp;
                v = v * 60 / 1000;
                mDynArea.Velocity = v;
            }
        }
        /// <summary>
        /// Only writes FilmVelocity when FilmVSrc is EN2, with the same scaling using
        /// Encoder2_mmpp. The ROUND source is handled instead by the IStatus bit-10 handler and
        /// round_t.
        /// </summary>
        void mQuaviVo_PropertyChanged_Speed2(object s, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Speed2")
            {
                if (mInitParam.FilmVSrc != Common.FilmVSRC.EN2) return;
                double v = mQuaviVo.Speed2 * mInitParam.Encoder2_mmpp;
                v = v * 60 / 1000;
                mDynArea.FilmVelocity = v;
            }
        }

        /// <summary>
        /// In ISTATUSBIT5 mode DataValid follows input bit 5, but only on events that flag bit 5 in
        /// IChanged; other input changes leave DataValid alone.
        /// </summary>
        private void mQuaviVo_IStatusChangedEvent(object s, IStatusChangedEventArgs e)
        {
            if (mInitParam.DataValidSrc != Common.DATAVALIDSRC.ISTATUSBIT5) return;
            if (MyBase.CHECKBIT(e.IChanged, 5))
            {
                if (!MyBase.CHECKBIT(e.IStatus, 5)) mDynArea.DataValid = false; else mDynArea.DataValid = true;
            }
        }
        /// <summary>
        /// Speed1Scale is Ratio02 over Ratio01, so 3 and 2 give 1.5; the double cast keeps the
        /// division fractional even when both ratios are integers.
        /// </summary>
        void UpdateSpeed1Scale()
        {
            mInitParam.Speed1Scale = mQuaviVo.Ratio02 / (double)mQuaviVo.Ratio01;
        }

        void UpdatePosParam()
        {
            // Writes are deferred to the poll loop; MARKNO_UPDATEV is shared with the connect handler.
            PollModule.Current.Poll_JustOnce(() =>
            {
                mQuaviVo.SetPosParam(UInt32.MaxValue, mInitParam.SVelocity, mInitParam.ATime, mInitParam.DTime, mInitParam.HVelocity1, mInitParam.HVelocity2);
            }, this, MARKNO_UPDATEV);
        }

        /// <summary>
        /// After a connect the board is sent the current motion parameters again, through the same
        /// deferred job and mark as UpdatePosParam.
        /// </summary>
        void mQuaviVo_IsConnectedChanged()
        {
            if (mQuaviVo.IsConnected)
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    mQuaviVo.SetPosParam(UInt32.MaxValue, mInitParam.SVelocity, mInitParam.ATime, mInitParam.DTime, mInitParam.HVelocity1, mInitParam.HVelocity2);
                }, this, MARKNO_UPDATEV);
            }
        }

        /// <summary>
        /// Keeps bulk storage and the DynArea bolt ranges in step when the scan's bolt count
        /// changes, using the same writes the constructor makes.
        /// </summary>
        void mGMRenZiJiaScan_PropertyChanged(object s, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NBolts")
            {
                mBulk.NBolts = mGMRenZiJiaScan.NBolts;
                mDynArea.NBolts = mGMRenZiJiaScan.NBolts;
                mDynArea.FirstBoltNo = 1;
                mDynArea.DataBoltNoBegin = 1;
                mDynArea.DataBoltNoEnd = mGMRenZiJiaScan.NBolts;
                mDynArea.ScanBoltNoBegin = 1;
                mDynArea.ScanBoltNoEnd = mGMRenZiJiaScan.NBolts;
            }
        }

        /// <summary>
        /// Two AD checks: low when AD is under 1% of ADMax and high when over 98%, so ADMax 10000
        /// means below 100 or above 9800. Each needs its condition to hold for 20 further
        /// consecutive polls after the first before START is raised.
        /// </summary>
        private void ErrNoForCheckInit()
        {
            ErrNoForCheckItems.Add(new ErrNoForCheckItem
            {
                errno = ERRNOs.BASE_ERRNO_AD_MIN,
                cnt = 20,
                conditional = () => {
                    return mDynArea.AD < mDynArea.ADMax * 0.01;
                }
            });

            ErrNoForCheckItems.Add(new ErrNoForCheckItem
            {
                errno = ERRNOs.BASE_ERRNO_AD_MAX,
                cnt = 20,
                conditional = () => {
                    return mDynArea.AD > mDynArea.ADMax * 0.98;
                }
            });


            foreach (var item in ErrNoForCheckItems)
            {
                item.mWarning = mWarning;
            }
            // The poll runs every second, so with cnt 20 a warning starts about 21 seconds after
            // its condition first holds.
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.REPEAT, onpoll_checkErrNo, TimeSpan.FromSeconds(1));
        }
        /// <summary>
        /// While the board is disconnected every item is cleared, which ends any warning already
        /// raised and restarts its count, so stale AD values raise nothing.
        /// </summary>
        private void onpoll_checkErrNo()
        {
            if (!mDynArea.QUAVIVOIsConnect)
            {
                foreach (var item in ErrNoForCheckItems) item.Clear();
            }
            else
            {
                foreach (var item in ErrNoForCheckItems) item.OnPoll();
            }
        }
        /// <summary>
        /// timer is -1 when idle, counts down from cnt while the condition holds, and stays at 0
        /// once START has been sent.
        /// </summary>
        class ErrNoForCheckItem
        {
            int timer = -1;
            public Common.ERRNO errno;
            public Func<bool> conditional;
            public int cnt;
            public IService.IWarningServiceSimple mWarning;
            /// <summary>
            /// END is only sent if START was reached (timer 0), so a condition that clears partway
            /// through the count adds no warning entry.
            /// </summary>
            public void Clear()
            {
                if (timer == 0)
                {
                    mWarning.Add(errno.Type, errno.Code, errno.Descrption, Common.ERR_STATE.END);
                }
                timer = -1;
            }
            /// <summary>
            /// The first true poll loads cnt without counting. Later true polls count down and add
            /// START when timer reaches 0, and while the condition stays true at 0, each further
            /// poll adds START again. A false poll goes through Clear.
            /// </summary>
            public void OnPoll()
            {
                if (conditional())
                {

                    if (timer < 0)
                        timer = cnt;
                    else
                    {
                        if (timer > 0) timer--;
                        if (timer == 0)
                        {
                            mWarning.Add(errno.Type, errno.Code, errno.Descrption, Common.ERR_STATE.START);

                        }
                    }
                }
                else
                {
                    Clear();
                }

            }
        }
		
	   /// <summary>
	   /// round_t re-checks film velocity between bit-10 edges. dtRound is the time of the last
	   /// accepted edge, with MinValue meaning there is none.
	   /// </summary>
	   private System.Windows.Threading.DispatcherTimer round_t = null;
       private DateTime dtRound = DateTime.MinValue;
        private void InitRoundFilmVelocity()
        {
            round_t = new System.Windows.Threading.DispatcherTimer();
            round_t.Interval = TimeSpan.FromSeconds(1);
            round_t.Tick += round_t_Tick;
			
            mQuaviVo.IStatusChangedEvent += mQuaviVo_IStatusChangedEvent_round;
        }

        /// <summary>
        /// ROUND film velocity acts only when input bit 10 has changed and is now clear, and events
        /// not later than the last edge are dropped. Velocity is MmOfR/1000 divided by the minutes
        /// since the previous edge, so MmOfR 3000 over 0.5 minutes gives 6.
        /// </summary>
        private void mQuaviVo_IStatusChangedEvent_round(object sender, IStatusChangedEventArgs e)
        {
            if (mInitParam.FilmVSrc != Common.FilmVSRC.ROUND) return;
            if (!MyBase.CHECKBIT(e.IChanged, 10)) return;
            if (MyBase.CHECKBIT(e.IStatus, 10)) return;

            DateTime dt = e.Time;
            if (dt <= dtRound) return;
            if (dtRound != DateTime.MinValue)
            {
                var v = this.mInitParam.MmOfR / 1000 / dt.Subtract(dtRound).TotalMinutes;
                // A result under 1 sets velocity to 0 and clears the reference, so the next edge
                // only re-arms without computing.
                if (v < 1)
                {
                    dt = DateTime.MinValue;
                    v = 0;
                }
                mDynArea.FilmVelocity = v;
            }
            dtRound = dt;

            // The timer starts once a reference edge exists, so velocity can fall between edges
            // when the film slows or stops.
            if (dtRound != DateTime.MinValue)
            {
                if (!round_t.IsEnabled) round_t.Start();
            }
        }
        /// <summary>
        /// Between edges the elapsed time only grows, so this estimate only falls. The timer stops
        /// when FilmVSrc leaves ROUND or there is no reference edge.
        /// </summary>
        private void round_t_Tick(object sender, EventArgs e)
        {
            if (mInitParam.FilmVSrc != Common.FilmVSRC.ROUND)
            {
                round_t.Stop();
                return;
            }

            if (dtRound == DateTime.MinValue)
            {
                round_t.Stop();
                return;
            }

            DateTime dt = DateTime.Now;
            if (dt <= dtRound) return;

            double v = mInitParam.MmOfR / 1000 / dt.Subtract(dtRound).TotalMinutes;
            // The estimate is applied only when it is more than 1 below the current value: MmOfR
            // 3000 after one minute gives 3, which replaces 6. Under 2 it drops to 0, clears the
            // reference and stops the timer.
            if (v < mDynArea.FilmVelocity - 1)
            {
                if (v < 2)
                {
                    dtRound = DateTime.MinValue;
                    v = 0;
                }
                mDynArea.FilmVelocity = v;
            }

            if (dtRound == DateTime.MinValue)
            {
                round_t.Stop();
                return;
            }
        }

        /// <summary>
        /// FilmVelocity re-evaluates DataValid. Hrs strictly between 0 and 48 adds a ONCE license
        /// tip on each change, and SecuteLock and QUAVIVOIsConnect start or end their warnings to
        /// match the new value.
        /// </summary>
        void mDynArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Position")
            {
               
            }
            else if (e.PropertyName == "FilmVelocity")
            {
                update_datavalid();
            }
            else if (e.PropertyName == "Hrs")
            {
                if (mDynArea.Hrs < 48 && mDynArea.Hrs > 0)
                {
                    mWarning.Add(ERRNOs.BASE_ERRNO_LICENSE_TIP.Type, ERRNOs.BASE_ERRNO_LICENSE_TIP.Code, ERRNOs.BASE_ERRNO_LICENSE_TIP.Descrption, Common.ERR_STATE.ONCE);
                }
            }
            else if (e.PropertyName == "SecuteLock")
            {
                if (mDynArea.SecuteLock)
                {
                    mWarning.Add(ERRNOs.BASE_ERRNO_LICENSE.Type, ERRNOs.BASE_ERRNO_LICENSE.Code, ERRNOs.BASE_ERRNO_LICENSE.Descrption, Common.ERR_STATE.START);
                }
                else
                {
                    mWarning.Add(ERRNOs.BASE_ERRNO_LICENSE.Type, ERRNOs.BASE_ERRNO_LICENSE.Code, ERRNOs.BASE_ERRNO_LICENSE.Descrption, Common.ERR_STATE.END);
                }
            }
            else if (e.PropertyName == "QUAVIVOIsConnect")
            {
                if (!mDynArea.QUAVIVOIsConnect) {
                    mWarning.Add(ERRNOs.BASE_ERRNO_QUAVIVO7DISCONNECTED.Type, ERRNOs.BASE_ERRNO_QUAVIVO7DISCONNECTED.Code, ERRNOs.BASE_ERRNO_QUAVIVO7DISCONNECTED.Descrption, Common.ERR_STATE.START);
                }
                else { 
                    mWarning.Add(ERRNOs.BASE_ERRNO_QUAVIVO7DISCONNECTED.Type, ERRNOs.BASE_ERRNO_QUAVIVO7DISCONNECTED.Code, ERRNOs.BASE_ERRNO_QUAVIVO7DISCONNECTED.Descrption, Common.ERR_STATE.END);
                }
            }
        }

        /// <summary>
        /// Runs on DataValidSrc and FilmVelocity changes. FILMVELOCITY treats values under 2 as
        /// invalid, so 1.9 gives false and 2 gives true. BYDEVICESTATE has no case and keeps
        /// whatever SetDeviceState last wrote.
        /// </summary>
        private void update_datavalid() 
        {
            switch (mInitParam.DataValidSrc)
            {
                case Common.DATAVALIDSRC.SOFTWARE:
                    mDynArea.DataValid = true;
                    break;
                case Common.DATAVALIDSRC.POWEROFF:
                    mDynArea.DataValid = false;
                    break;
                case Common.DATAVALIDSRC.FILMVELOCITY:
                    if (mDynArea.FilmVelocity < 2) mDynArea.DataValid = false; else mDynArea.DataValid = true;
                    break;
                case Common.DATAVALIDSRC.ISTATUSBIT5:
                    if (!MyBase.CHECKBIT(mQuaviVo.IStatus, 5)) mDynArea.DataValid = false; else mDynArea.DataValid = true;
                    break;


            }
        }

        private void InitHistory()
        {
            // Each frame returned with a real time is stored with the DynArea settings as they
            // stand when the callback runs; frames whose dt is MinValue are skipped.
            mBulk.PushNewFrameData(new BulkDataModule.BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam() { mix = 1 }, (AyncState, retData) => {
                BulkDataModule.BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataReturn retData_ = retData as BulkDataModule.BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataReturn;
                if (retData_.dt != DateTime.MinValue)
                {
                    Common.LanrotecData_ScanHistory item = new Common.LanrotecData_ScanHistory();
                    item.Time = retData_.dt;
                    item.Comp = mDynArea.Comp;
                    item.Shift = mDynArea.Shift;
                    item.Target = mDynArea.Target;
                    item.Alarm = mDynArea.Alarm;
                    item.Valid = mDynArea.DataValid;
                    item.BoltCnt = mDynArea.NBolts;
                    item.BoltNo1st = mDynArea.FirstBoltNo;
                    item.Data = retData_.result;
                    // Only the first three sample ADs are copied into the history item.
                    for (int i = 0; i < 3; i++) item.SampleAD[i] = mDynArea.SampleAD[i];
                    mHistory.Add(item);
                }

            }, this);

            BindingOperations.SetBinding(mDynArea, "ProductName", mHistory, "FileNameCustom");
        }


        /// <summary>
        /// Read from the file version of the entry assembly; the constructor copies it into
        /// DynArea.Version once.
        /// </summary>
        public string Version
        {
            get
            {
                System.Reflection.Assembly asm = System.Reflection.Assembly.GetEntryAssembly() ?? typeof(TDGage).Assembly; // no entry assembly in a test host

                FileInfo fi = new FileInfo(asm.Location);
                FileVersionInfo vi = FileVersionInfo.GetVersionInfo(asm.Location);
                return vi.FileVersion;
            }
        }

        /// <summary>
        /// An invalid AD gives NULL_VALUE. Otherwise the curve value, using samples only when
        /// mGetSample.Enable is set, is scaled by Comp, truncated to int, then offset by Shift: 500
        /// with Comp 1.02 and Shift -3 gives 510, then 507.
        /// </summary>
        int AD2Thick(int ad) {
            int v = MyBase.NULL_VALUE;
            if (MyBase.ISVALIDATA(ad))
            {
                if (mGetSample.Enable)
                    v = mCurve.AD2Value(ad, Common.AD2ValueFlag.USESAMPLE);
                else
                    v = mCurve.AD2Value(ad, Common.AD2ValueFlag.NOUSESAMPLE);
                v = (int)(v * mProfile.Comp);
                v += mProfile.Shift;
            }
            return v;
        }

        /// <summary>
        /// Mirrors every sample AD into DynArea.SampleAD. Then, only if the sample set is OK,
        /// enabled samples that are not check-only and have a positive AD are fed into the curve as
        /// OrgAD and CurrAD pairs, and the curve is revised.
        /// </summary>
        void getSample_SampleChangedEvent(object sender)
        {
            CurveCollection cc = mCurve;
            GSample gs = mGetSample;
            for (int i = 0; i < gs.Samples.Count(); i++)
            {
                mDynArea.SampleAD[i] = gs.Samples[i].AD;
            }
            if (gs.OK())
            {
                List<CurveCollection.ExChange> c = new List<CurveCollection.ExChange>();
                for (int i = 0; i < gs.Samples.Count(); i++)
                {
                    IService.ISampleCell sl = gs.Samples[i];
                    if (sl.Enable && !sl.JustForCheck && sl.AD > 0)
                    {
                        c.Add(new CurveCollection.ExChange {
                            OrgAD = sl.OrgAD,
                            CurrAD = sl.AD
                        });
                    }
                }
                cc.ModifyExChange(c);
                cc.ReviseCurve();
                // SampleValue is recomputed after ReviseCurve, check-only samples included, so it
                // reflects the revised curve.
                for (int i = 0; i < gs.Samples.Count(); i++)
                {
                    IService.ISampleCell sl = gs.Samples[i];
                    if (sl.Enable && sl.AD > 0)
                    {
                        sl.SampleValue = mCurve.AD2Value(sl.AD, Common.AD2ValueFlag.USESAMPLE);
                    }
                }
            }
        }
    }
}
