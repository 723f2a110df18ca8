/*
 * Exposes a local IBulkDataService to remote peers through the FObj object system, under a
 * configurable interface ID. Incoming function calls are parsed into BULKDATA_OBJ_INTERFACE
 * packets and forwarded to the service. Replies from the service's callbacks go back to the caller
 * using the connection, source id and magic number stored in a ConnContext. The service's data and
 * property change events become PUSH_CHANGED and PUSH_PARAMS pushes, and when a connection drops,
 * the service is told to close the pushes tagged with that connection.
 */
namespace LANROTEC.Thick.BulkDataModule
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using FObjBase;
    using System.ComponentModel;

    /// <summary>
    /// 批量数据上下位机交互模块
    /// </summary>
    public class BulkDataService_OBJProxy : FObj
    {

        /// <summary>
        /// Mark number passed, together with this object, to Poll_JustOnce for the params push job.
        /// </summary>
        private static readonly int MARKNO_PUSH_PARAMS = 1;

        /// <summary>
        /// The service that every call and event is routed to; it is set once in the constructor.
        /// </summary>
        private IBulkDataService mBulkData;

        /// <summary>
        /// 批量数据上下位机交互模块
        /// </summary>
        /// <param name="objsys_idx">FObjSys IDX</param>
        /// <param name="bulkdata">本地接口</param>
        public BulkDataService_OBJProxy(int objsys_idx, IBulkDataService bulkdata)
            : this(objsys_idx, bulkdata, BULKDATA_OBJ_INTERFACE.ID)
        {

        }

        /// <summary>
        /// 批量数据上下位机交互模块
        /// </summary>
        /// <param name="objsys_idx">FObjSys IDX</param>
        /// <param name="bulkdata">本地接口</param>
        /// <param name="id">起始ID</param>
        public BulkDataService_OBJProxy(int objsys_idx, IBulkDataService bulkdata, uint id) : base(objsys_idx)
        {
            // Replies below are sent with ID as their source, so a proxy built with a different id
            // answers under that id.
            mBulkData = bulkdata;
            ID = id;
            // From the end of construction onward, changes in the service drive pushes to
            // connected peers.
            mBulkData.DatasChanged += MBulkData_DatasChanged;
            mBulkData.PropertyChanged += MBulkData_PropertyChanged;
        }

        /// <summary>
        /// Forwards each data change as one PUSH_CHANGED packet. Add and Replace carry only the
        /// first changed item. Reset and any other action send an empty record, because
        /// Pack_PushChanged.ToBytes fills in a blank FR_DATA when data is null.
        /// </summary>
        void MBulkData_DatasChanged(object sender, NotifyDatasChangedEventArgs e)
        {
            BULKDATA_OBJ_INTERFACE.Pack_PushChanged d = new BULKDATA_OBJ_INTERFACE.Pack_PushChanged();
            d.Action = e.Action;
            switch (e.Action)
            {
                case NotifyDatasChangedAction.Add:
                    d.data = e.Items[0];
                    break;
                case NotifyDatasChangedAction.Replace:
                    d.data = e.Items[0];
                    break;
                case NotifyDatasChangedAction.Reset:
                    break;
                default:
                    break;
            }
            CurrObjSys.PushObjInfoEx(this, BULKDATA_OBJ_INTERFACE.PUSH_CHANGED, d.ToBytes());
        }

        void MBulkData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two properties trigger a params push. Changes to NBolts or BoltNo1st
            // raise no push here, even though both appear in the packet.
            if (e.PropertyName == "Count" || e.PropertyName == "CurrentBookmark")
            {
                // The push is handed to PollModule.Current.Poll_JustOnce, keyed by this object and
                // MARKNO_PUSH_PARAMS, rather than sent inline. It calls GetValue with a null
                // connection, so the pushed bytes match a GET_PARAMS read.
                PollModule.Current.Poll_JustOnce(() =>
                    {
                        byte[] bytes;
                        GetValue(null, 0, BULKDATA_OBJ_INTERFACE.GET_PARAMS, out bytes);
                        CurrObjSys.PushObjInfoEx(this, BULKDATA_OBJ_INTERFACE.PUSH_PARAMS, bytes);
                    }, this, MARKNO_PUSH_PARAMS);
            }
        }

        /// <summary>
        /// Called on connection state changes, but only a disconnect acts. ClosePush gets a
        /// predicate that matches ConnContext states whose from is the dropped connection; these
        /// are the same kind of objects CallFunction attaches to each request.
        /// </summary>
        public override void ConnectNotify(IFConn from)
        {
            if (!from.IsConnected)
            {
                mBulkData.ClosePush((AsyncState) =>
                    {
                        if (!(AsyncState is ConnContext))
                            return false;

                        ConnContext c = (ConnContext)AsyncState;
                        if (c.from != from)
                            return false;

                        return true;

                    });
            }
        }

        /// <summary>
        /// Dispatches on funcid. A body that fails TryParse breaks out with no reply, and an
        /// unknown funcid is ignored. Asynchronous requests pass a new ConnContext as state, so the
        /// service callback can address the reply to the original caller with the same magic and
        /// funcid.
        /// </summary>
        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case BULKDATA_OBJ_INTERFACE.CALL_PUSH_NEWFRAMEDATA:
                    {
                        BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam pack = new BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam();
                        if (!pack.TryParse(infodata))
                            break;

                        mBulkData.PushNewFrameData(pack, (AsyncState, retData) =>
                        {
                            // The state is the ConnContext created below, and retData is cast to
                            // the concrete reply class so it can be serialised.
                            ConnContext cc = (ConnContext)AsyncState;

                            CurrObjSys.PushCallFunctionEx(cc.from, cc.srcid, ID, cc.magic, BULKDATA_OBJ_INTERFACE.CALL_PUSH_NEWFRAMEDATA, ((BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataReturn)retData).ToBytes());

                        }, new ConnContext(from, srcid, magic));

                        break;
                    }
                case BULKDATA_OBJ_INTERFACE.CALL_CLOSE_PUSH_NEWFRAMEDATA:
                    {
                        BULKDATA_OBJ_INTERFACE.Pack_CallClosePushNewFrameData pack = new BULKDATA_OBJ_INTERFACE.Pack_CallClosePushNewFrameData();
                        if (!pack.TryParse(infodata))
                            break;

                        // Close requests send no reply; the ConnContext identifies the caller to
                        // the service.
                        mBulkData.ClosePushNewFrameData(pack, new ConnContext(from, srcid, magic));
                        break;
                    }
                case BULKDATA_OBJ_INTERFACE.CALL_GET_FRAMEDATA:
                    {
                        BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam pack = new BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam();
                        if (!pack.TryParse(infodata))
                            break;

                        mBulkData.GetFrameData(pack, (AsyncState, retData) =>
                        {
                            ConnContext cc = (ConnContext)AsyncState;

                            CurrObjSys.PushCallFunctionEx(cc.from, cc.srcid, ID, cc.magic, BULKDATA_OBJ_INTERFACE.CALL_GET_FRAMEDATA, ((BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataReturn)retData).ToBytes());

                        }, new ConnContext(from, srcid, magic));
                    }
                    
                    break;
                case BULKDATA_OBJ_INTERFACE.CALL_CLOSE_PUSH_FRAMEDATA:
                    {
                        BULKDATA_OBJ_INTERFACE.Pack_CallClosePushFrameData pack = new BULKDATA_OBJ_INTERFACE.Pack_CallClosePushFrameData();
                        if (!pack.TryParse(infodata))
                            break;

                        mBulkData.ClosePushFrameData(pack, new ConnContext(from,srcid,magic));
                        break;
                    }
                case BULKDATA_OBJ_INTERFACE.CALL_GET_TRENDDATA:
                    {
                        BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam pack = new BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam();
                        if (!pack.TryParse(infodata))
                            break;

                        mBulkData.GetTrendData(pack, (AsyncState, retData) =>
                            {
                                ConnContext cc = (ConnContext)AsyncState;

                                CurrObjSys.PushCallFunctionEx(cc.from, cc.srcid, ID, cc.magic, BULKDATA_OBJ_INTERFACE.CALL_GET_TRENDDATA, ((BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataReturn)retData).ToBytes());

                            }, new ConnContext(from, srcid, magic));

                        break;
                    }
                case BULKDATA_OBJ_INTERFACE.CALL_CLOSE_PUSH_TRENDDATA:
                    {
                        BULKDATA_OBJ_INTERFACE.Pack_CallClosePushTrendData pack = new BULKDATA_OBJ_INTERFACE.Pack_CallClosePushTrendData();
                        if (!pack.TryParse(infodata))
                            break;

                        mBulkData.ClosePushTrendData(pack, new ConnContext(from, srcid, magic));

                        break;
                    }
                case BULKDATA_OBJ_INTERFACE.CALL_CLEAR:
                    // Takes no packet and sends no reply.
                    mBulkData.Clear();
                    break;
                case BULKDATA_OBJ_INTERFACE.CALL_GET_FRAMEDATAMIX:
                    {
                        Pack_CallGetFrameDataMixRequest pack = new Pack_CallGetFrameDataMixRequest();
                        if (!pack.TryParse(infodata))
                            break;

                        mBulkData.GetFrameDataMix(pack, (AsyncState, retData) =>
                        {
                            ConnContext cc = (ConnContext)AsyncState;

                            CurrObjSys.PushCallFunctionEx(cc.from, cc.srcid, ID, cc.magic, BULKDATA_OBJ_INTERFACE.CALL_GET_FRAMEDATAMIX, ((Pack_CallGetFrameDataMixReponse)retData).ToBytes());

                        }, new ConnContext(from, srcid, magic));

                        break;
                    }
                case BULKDATA_OBJ_INTERFACE.CALL_CLOSE_PUSH_FRAMEDATAMIX:
                    {
                        Pack_CallClosePushFrameDataMixRequest pack = new Pack_CallClosePushFrameDataMixRequest();
                        if (!pack.TryParse(infodata))
                            break;

                        mBulkData.ClosePushFrameDataMix(pack, new ConnContext(from,srcid,magic));

                        break;
                    }
                case BULKDATA_OBJ_INTERFACE.CALL_GET_LIST_NEW_10:
                    {
                        BULKDATA_OBJ_INTERFACE.Pack_CallGetListReponse pack = new BULKDATA_OBJ_INTERFACE.Pack_CallGetListReponse();

                        // Sends at most the 10 newest entries, in stored order. With 25 entries,
                        // Skip(15) yields entries 15 to 24; with 4 entries, all 4 are sent.
                        int cnt = mBulkData.Datas.Count;
                        if (cnt > 0)
                        {
                            if (cnt > 10) cnt = 10;
                            pack.list.AddRange(mBulkData.Datas.Skip(mBulkData.Datas.Count - cnt));
                        }

                        // The reply is sent even when the list is empty, as a bare 4-byte zero
                        // count.
                        CurrObjSys.PushCallFunctionEx(from, srcid, ID, magic, funcid, pack.ToBytes());
                        break;
                    }
                case BULKDATA_OBJ_INTERFACE.CALL_GET_LIST_OTHER:
                    {
                        BULKDATA_OBJ_INTERFACE.Pack_CallGetListReponse pack = new BULKDATA_OBJ_INTERFACE.Pack_CallGetListReponse();

                        int cnt = mBulkData.Datas.Count;
                        // Complements CALL_GET_LIST_NEW_10 by sending everything before the newest
                        // 10. With 25 entries, Take(15) yields entries 0 to 14; with 10 or fewer,
                        // the list stays empty.
                        if (cnt > 10)
                        {
                            pack.list.AddRange(mBulkData.Datas.Take(cnt - 10));
                        }

                        CurrObjSys.PushCallFunctionEx(from, srcid, ID, magic, funcid, pack.ToBytes());
                        break;
                    }
                default:
                    break;
            }
        }


        /// <summary>
        /// Answers only GET_PARAMS; any other memid returns null infodata. from and srcid are never
        /// read, which is why the property handler can pass null.
        /// </summary>
        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            infodata = null;
            switch (memid)
            {
                case BULKDATA_OBJ_INTERFACE.GET_PARAMS:
                    BULKDATA_OBJ_INTERFACE.Pack_Params pack = new BULKDATA_OBJ_INTERFACE.Pack_Params();
                    pack.count = mBulkData.Count;
                    pack.currentbookmark = mBulkData.CurrentBookmark;
                    pack.nbolts = mBulkData.NBolts;
                    pack.boltNo1st = mBulkData.BoltNo1st;
                    infodata = pack.ToBytes();
                    break;
            }
        }


    }
}
