/*
 * Exposes the feedback server's objects to clients. It wraps the gage's server, heat history,
 * feedback loop, heat buffer, heat cells, snapshot buffer and warning system in proxies on one
 * object-system index, then opens the listening port. Every proxy is built before listening
 * starts.
 */
namespace LANROTEC.FeedbackRenZiJia.Server.OBJProxy
{
    using OBJ_FileBus;
    using System;
    using System.Linq;
    using System.Net;

    /// <summary>
    /// The fields keep every proxy referenced for as long as this object lives.
    /// </summary>
    public class OBJProxy
    {
        Server_OBJProxy mServerOBJProxy;
        LANROTEC.Thick.RemoteHistory.RemoteHistory_OBJProxy mRemoteHistoryOBJProxy;
        FeedbackHeat_OBJProxy mFeedbackOBJProxy;
        HeatBuf_OBJProxy mBufOBJProxy;
        HeatCell_OBJProxy mCellOBJProxy;
        SnapShotBuf_OBJProxy mSnapShotOBJProxy;
        LANROTEC.OBJComponents.Server.OBJProxy.WarningSystem_OBJProxy mWarnSystemOBJProxy;

        public OBJProxy(Int32 objsys_idx, TDGage gage)
        {
            // Each proxy below reads a member of g.mfeedback, so the gage must have built its
            // feedback loop (as TDGage.Init1 does) before this constructor runs.
            var g = gage;
            mServerOBJProxy = new Server_OBJProxy(objsys_idx, g.mServer);
            // Object IDs REMOTEHISTORY_ID and WARNING_OBJ_ID are fixed here and must match what clients request.
            mRemoteHistoryOBJProxy = new LANROTEC.Thick.RemoteHistory.RemoteHistory_OBJProxy(objsys_idx, LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE.OBJ_INTERFACE_ID.REMOTEHISTORY_ID, g.mfeedback.mHeatBuf.mHistory);
            mFeedbackOBJProxy = new FeedbackHeat_OBJProxy(objsys_idx, g.mfeedback);
            mBufOBJProxy = new HeatBuf_OBJProxy(objsys_idx, g.mfeedback.mHeatBuf);
            mCellOBJProxy = new HeatCell_OBJProxy(objsys_idx, g.mfeedback.mHeatCell);
            mSnapShotOBJProxy = new SnapShotBuf_OBJProxy(objsys_idx, g.mfeedback.mSnapShotBuf);

            mWarnSystemOBJProxy = new LANROTEC.OBJComponents.Server.OBJProxy.WarningSystem_OBJProxy(objsys_idx, LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE.OBJ_INTERFACE_ID.WARNING_OBJ_ID, g.mfeedback.mWarning);
            
            // Starts listening on every interface at the configured port; only the server proxy's
            // ID is passed in this list.
            mFeedbackOBJProxy.CurrObjSys.Start_Conn_Server(new IPEndPoint(IPAddress.Any, gage.OBJ_Port),
                    new uint[]{
                        mServerOBJProxy.ID
                    });
        }

    }
}
