/*
 * Builds the server side of the object bus for one gauge. It creates one proxy per gauge service,
 * all on the same object-system index, then opens the server connection. Each proxy is given the
 * service it fronts. The remote history proxy also gets an explicit object id, and the detect
 * proxy gets the fix service's sub-object mPDetect. The connection starts last, after every proxy
 * exists, and receives the file-bus server and bulk-data proxy ids.
 */
using FObjBase;

namespace LANROTEC.Thick.Blowing.Server.OBJProxy
{
    public class OBJProxy
    {
        //主数据总线
        OBJ_FileBus.Server_OBJProxy mServerOBJProxy;
        //批量数据模块
        LANROTEC.Thick.BulkDataModule.BulkDataService_OBJProxy mBulkDataOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.Curve_OBJProxy mCurveOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.DynArea_OBJProxy mDynAreaOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.QuaviVo_OBJProxy mLanrotecADOBJProxy;
        LANROTEC.Thick.RemoteHistory.RemoteHistory_OBJProxy mRemoteHistoryOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.Fix_OBJProxy mFixOBJProxy;
        BlowingFixProfile_OBJProxy mProfileOBJProxy;
        //报警
        LANROTEC.Thick.Base.Server.OBJProxy.WarningSystem_OBJProxy mWarningOBJProxy;
        //登录口令
        LANROTEC.Thick.Base.Server.OBJProxy.Password_OBJProxy mPasswordOBJProxy;
        LANROTEC.Thick.Base.Server.OBJProxy.TDGage_OBJProxy mTDGageOBJProxy;
        BlowingFix_OBJProxy mBlowingOBJProxy;
        BlowingDetect_OBJProxy mBDetectOBJProxy;
        public OBJProxy(int objsys_idx, TDGage gage)
        {
            TDGage a = gage;
            mServerOBJProxy = new OBJ_FileBus.Server_OBJProxy(objsys_idx, a.mServer);
            mBulkDataOBJProxy = new LANROTEC.Thick.BulkDataModule.BulkDataService_OBJProxy(objsys_idx, a.mBulk);
            mProfileOBJProxy = new BlowingFixProfile_OBJProxy(objsys_idx, a.mProfile);
            mCurveOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.Curve_OBJProxy(objsys_idx, a.mCurve);
            mDynAreaOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.DynArea_OBJProxy(objsys_idx, a.mDynArea);
            mLanrotecADOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.QuaviVo_OBJProxy(objsys_idx, a.mQuaviVo);
            mRemoteHistoryOBJProxy = new LANROTEC.Thick.RemoteHistory.RemoteHistory_OBJProxy(objsys_idx, 0x300B0001, a.mHistory);
            mFixOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.Fix_OBJProxy(objsys_idx, a.mGMFix);
            mWarningOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.WarningSystem_OBJProxy(objsys_idx, a.mWarning);
            mPasswordOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.Password_OBJProxy(objsys_idx, a.mPassword);
            mTDGageOBJProxy = new LANROTEC.Thick.Base.Server.OBJProxy.TDGage_OBJProxy(objsys_idx, a);
            // The fix service goes in as IBlowingFixService. So this one proxy serves both the
            // base blowing members and the fix members under the blowing object id set by its base
            // constructor.
            mBlowingOBJProxy = new BlowingFix_OBJProxy(objsys_idx, a.mGMRenZiJiaFix);
            mBDetectOBJProxy = new BlowingDetect_OBJProxy(objsys_idx, a.mGMRenZiJiaFix.mPDetect);
            // The address comes from the system parameters' LocalEP. The call is reached through
            // the gauge proxy's CurrObjSys.
            mTDGageOBJProxy.CurrObjSys.Start_Conn_Server(a.mSysParam.LocalEP, new uint[] { mServerOBJProxy.ID, mBulkDataOBJProxy.ID /* 数据通道ID */ });
        }
    }
}
