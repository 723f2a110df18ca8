/*
 * Takes a TDGage and hands each of its service fields, or the gauge itself, to the matching proxy
 * constructor, so that every service can be reached over the connection. Every proxy receives the
 * same objsys_idx. The proxies are held only in private fields, which keep them referenced for as
 * long as this object lives. The constructor is the only member, and it also opens the server once
 * all proxies exist. The server listens on the local endpoint taken from the gauge's system
 * parameters.
 */
using OBJ_FileBus;
using LANROTEC.Thick.BulkDataModule;
using LANROTEC.Thick.Base.Server.OBJProxy;
using LANROTEC.Thick.RemoteHistory;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.BlowingScan.OBJ_INTERFACE;

namespace LANROTEC.Thick.BlowingScan.Server.OBJProxy
{
    /// <summary>
    /// Builds one network proxy for each gauge service, all on the same object system, and then
    /// starts the server.
    /// </summary>
    public class OBJProxys
    {
        /// <summary>
        /// Each field is assigned once in the constructor. After that, only the IDs of the file bus
        /// and bulk data proxies and the TDGage proxy's CurrObjSys are read again.
        /// </summary>
        OBJ_FileBus.Server_OBJProxy mServerOBJProxy;
        LANROTEC.Thick.BulkDataModule.BulkDataService_OBJProxy mBulkDataOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.Initparam_OBJProxy mInitParamOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.BorderSearch_OBJProxy mBorderSearchOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.Curve_OBJProxy mCurveOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.DynArea_OBJProxy mDynAreaOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.GetSample_OBJProxy mGetSampleOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.ScanCorr_OBJProxy mScanCorrOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.QuaviVo_OBJProxy mLanrotecADOBJProxy;
        LANROTEC.Thick.RemoteHistory.RemoteHistory_OBJProxy mRemoteHistoryOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.GageInfo_OBJProxy mGageInfoOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.Fix_OBJProxy mFixOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.Profile_OBJProxy mProfileOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.WarningSystem_OBJProxy mWarningOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.ScanWarning_OBJProxy mScanWarningOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.Password_OBJProxy mPasswordOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.TDGage_OBJProxy mTDGageOBJProxy;
        BlowingScan_OBJProxy mBlowingOBJProxy;
        BlowingDetect_OBJProxy mBDetectOBJProxy;

        /// <summary>
        /// Every service is read from gage once, here, and the proxies are built in the order
        /// written.
        /// </summary>
        public OBJProxys(int objsys_idx, TDGage gage)
        {
            var g = gage;
            mServerOBJProxy = new OBJ_FileBus.Server_OBJProxy(objsys_idx, g.mServer);
            mBulkDataOBJProxy = new BulkDataService_OBJProxy(objsys_idx, g.mBulk);
            mProfileOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.Profile_OBJProxy(objsys_idx, g.mProfile);
            mBorderSearchOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.BorderSearch_OBJProxy(objsys_idx, g.mBorderSearch);
            mCurveOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.Curve_OBJProxy(objsys_idx, g.mCurve);
            mDynAreaOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.DynArea_OBJProxy(objsys_idx, g.mDynArea);
            mGetSampleOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.GetSample_OBJProxy(objsys_idx, g.mGetSample);
            mInitParamOBJProxy = new Initparam_OBJProxy(objsys_idx, g.mInitParam);
            mScanCorrOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.ScanCorr_OBJProxy(objsys_idx, g.mGMScanCorr);
            mLanrotecADOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.QuaviVo_OBJProxy(objsys_idx, g.mQuaviVo);
            // This proxy takes its object id as an argument, unlike the others.
            mRemoteHistoryOBJProxy = new LANROTEC.Thick.RemoteHistory.RemoteHistory_OBJProxy(objsys_idx, 0x300B0001, g.mHistory);
            mGageInfoOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.GageInfo_OBJProxy(objsys_idx, g.mGMGageInfo);
            mFixOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.Fix_OBJProxy(objsys_idx, g.mGMFix);
            mWarningOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.WarningSystem_OBJProxy(objsys_idx, g.mWarning);
            mScanWarningOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.ScanWarning_OBJProxy(objsys_idx, g.mScanWarning);
            mPasswordOBJProxy = new Password_OBJProxy(objsys_idx, g.mPassword);
            // The TDGage proxy wraps the whole gauge rather than one service, and its CurrObjSys
            // is the one used below to start the server.
            mTDGageOBJProxy = new TDGage_OBJProxy(objsys_idx, g);
            // The scan proxy subscribes to mGMRenZiJiaScan's events in its own constructor, so
            // setting changes and frames are forwarded from this point on.
            mBlowingOBJProxy = new BlowingScan_OBJProxy(objsys_idx, g.mGMRenZiJiaScan);
            // The detection proxy uses the detector owned by the blowing scan service, so the scan
            // service must be created first.
            mBDetectOBJProxy = new BlowingDetect_OBJProxy(objsys_idx, g.mGMRenZiJiaScan.mPDetect);

            // Runs last so that every proxy already exists when clients can connect; the two ids
            // passed are the file bus and the bulk data proxies.
            mTDGageOBJProxy.CurrObjSys.Start_Conn_Server(g.mSysParam.LocalEP, new uint[] { mServerOBJProxy.ID, mBulkDataOBJProxy.ID });
        }
    }
}
