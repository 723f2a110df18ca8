/*
 * Acts as the client-side proxy of a remote bulk data object reached through FObjBase: it sends
 * calls to the object identified by ServerID over Conn, and takes replies and pushes through the
 * overridden PushCallFunction, PushGetValue and PushInfo. The Get and PushNewFrameData methods
 * send a request and record a DataRequest in dataRequestList. Each pushed reply goes to every
 * record whose Param IsSameParam accepts against it, and the Close methods or ClosePush drop
 * records. On connect, ConnectNotify empties the local FR_DATA cache and asks the server for
 * params, both record lists and info pushes, whose replies fill Datas through AddList and raise
 * DatasChanged. When Count or CurrentBookmark changes, Datas is trimmed from the front to at most
 * Count entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FObjBase;
using System.ComponentModel;

namespace LANROTEC.Thick.BulkDataModule
{
    public partial class BulkDataServiceClient : FObj, INotifyPropertyChanged, IBulkDataService
    {
        #region NotifyPropertyChanged相关
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the constructor attaches
        /// BulkDataServiceClient_PropertyChanged, so every instance starts with one handler.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
    public partial class BulkDataServiceClient : FObj, INotifyPropertyChanged, IBulkDataService
    {
        #region 属性
        /// <summary>
        /// Id of the remote object that all calls target; the parameterless constructor sets it to
        /// BULKDATA_OBJ_INTERFACE.ID.
        /// </summary>
        uint mServerID = 0;
        public uint ServerID
        {
            get
            {
                return mServerID;
            }
            set
            {
                if (mServerID != value)
                {
                    mServerID = value;
                    NotifyPropertyChanged("ServerID");
                }
            }
        }

        /// <summary>
        /// Connection passed to every call; it stays null until the first ConnectNotify or an
        /// outside set of Conn.
        /// </summary>
        IFConn mConn;
        public IFConn Conn
        {
            get
            {
                return mConn;
            }
            // Unlike the other setters, this one raises PropertyChanged even when the value is
            // unchanged.
            set
            {
                mConn = value;
                NotifyPropertyChanged("Conn");
            }
        }
        bool isconnected;
        /// <summary>
        /// Mirrors Conn.IsConnected as of the latest ConnectNotify; only this class or a subclass
        /// can change it.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return isconnected;
            }
            protected set
            {
                if (isconnected != value)
                {
                    isconnected = value;
                    NotifyPropertyChanged("IsReady");
                }
            }
        }

        /// <summary>
        /// One recorded request: the parameters sent, the caller's AsyncState, and the callback
        /// invoked with that state and each parsed reply.
        /// </summary>
        class DataRequest
        {
            public object Param;
            public object AsyncState;
            public AsyncCBHandler AsyncDelegate;
            /// <summary>
            /// Two records are equal when their AsyncState values are equal by object.Equals (two
            /// nulls count as equal) and IsSameParam accepts their Params. AsyncDelegate is
            /// ignored, which lets the Close methods, which build records without a callback, match
            /// and remove a record made by a request method.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is DataRequest)) return false;
                DataRequest dest = obj as DataRequest;

                if (!object.Equals(this.AsyncState, dest.AsyncState)) return false;

                if (!IsSameParam(this.Param, dest.Param)) return false;

                return true;
            }

            /// <summary>
            /// Matches only when both are Pack_CallPushNewFrameDataParam (or derived types, since
            /// is is used) with the same mix.
            /// </summary>
            private Boolean IsSameParam_PushNewFrameData(Object src, Object dest)
            {
                if (src is BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam && dest is BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam)
                {
                    var p_src = src as BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam; var p_dest = dest as BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam;
                    if (p_src.mix == p_dest.mix)
                    {
                        return true;
                    }
                    else return false;
                }
                return false;
            }

            /// <summary>
            /// Matches when both are Pack_CallClosePushFrameData with equal bm and mix.
            /// </summary>
            private Boolean IsSameParam_GetFrameData(Object src, Object dest)
            {
                if (src is BULKDATA_OBJ_INTERFACE.Pack_CallClosePushFrameData && dest is BULKDATA_OBJ_INTERFACE.Pack_CallClosePushFrameData)
                {
                    var p_src = src as BULKDATA_OBJ_INTERFACE.Pack_CallClosePushFrameData; var p_dest = dest as BULKDATA_OBJ_INTERFACE.Pack_CallClosePushFrameData;
                    if (p_src.bm == p_dest.bm && p_src.mix == p_dest.mix)
                    {
                        return true;
                    }
                    else return false;
                }
                return false;
            }

            /// <summary>
            /// Matches when both are Pack_CallClosePushTrendData with the same mix and the same
            /// fromBoltNo and toBoltNo; e.g. mix 1 with bolts 0 to 79 differs from mix 1 with bolts
            /// 0 to 39.
            /// </summary>
            private Boolean IsSameParam_GetTrendData(Object src, Object dest)
            {
                if(src is BULKDATA_OBJ_INTERFACE.Pack_CallClosePushTrendData && dest is BULKDATA_OBJ_INTERFACE.Pack_CallClosePushTrendData)
                {
                    var p_src = src as BULKDATA_OBJ_INTERFACE.Pack_CallClosePushTrendData; var p_dest = dest as BULKDATA_OBJ_INTERFACE.Pack_CallClosePushTrendData;
                    if(p_src.mix == p_dest.mix && p_src.fromBoltNo ==p_dest.fromBoltNo && p_src.toBoltNo == p_dest.toBoltNo)
                    {
                        return true;
                    }
                    else return false;
                }
                return false;
            }
            /// <summary>
            /// Leaves the comparison to the request type's own IsSame, with src as the receiver.
            /// </summary>
            private Boolean IsSameParam_GetFrameDataMix(Object src, Object dest)
            {
                if (src is Pack_CallClosePushFrameDataMixRequest && dest is Pack_CallClosePushFrameDataMixRequest)
                {
                    return ((Pack_CallClosePushFrameDataMixRequest)src).IsSame(dest as Pack_CallClosePushFrameDataMixRequest);
                }
                return false;
            }
            /// <summary>
            /// Tries each type-specific check in turn and accepts on the first match; both
            /// arguments must pass the same check's type tests, so a mixed pair or a pair of any
            /// other types is never the same. It reads no instance fields, so PushCallFunction
            /// calls it on each record with that record's own Param.
            /// </summary>
            public Boolean IsSameParam(Object src,Object dest)
            {
                if (IsSameParam_GetFrameData(src, dest)) return true;
                if (IsSameParam_GetTrendData(src, dest)) return true;
                if (IsSameParam_PushNewFrameData(src, dest)) return true;
                if(IsSameParam_GetFrameDataMix(src, dest)) return true;
                
                return false;
            }

        }

        /// <summary>
        /// Recorded requests: added by the request methods, removed by the Close methods and
        /// ClosePush, and all dropped when the connection goes down.
        /// </summary>
        List<DataRequest> dataRequestList = new List<DataRequest>();

        
        /// <summary>
        /// Local cache built by AddList; Datas hands out this same list, so outside changes to it
        /// change the cache directly.
        /// </summary>
        private List<FR_DATA> m_fr_data = new List<FR_DATA>();

        public List<FR_DATA> Datas
        {
            get
            {
                return this.m_fr_data;
            }
        }

        /// <summary>
        /// Raised by AddList after each change to Datas; the trim in the PropertyChanged handler
        /// and the clear in ConnectNotify raise no event.
        /// </summary>
        public event NotifyDatasChangedEventHandler DatasChanged;

        /// <summary>
        /// Number of entries the server reports, also the limit the PropertyChanged handler trims
        /// Datas to.
        /// </summary>
        int count = 0;
        public int Count
        {
            get
            {
                return count;
            }
            set
            {
                if (count != value)
                {
                    count = value;
                    NotifyPropertyChanged("Count");
                }
            }
        }
        /// <summary>
        /// Stays -1 until GET_PARAMS arrives, and is reset to -1 on every connect.
        /// </summary>
        int currentbookmark = -1;
        public int CurrentBookmark
        {
            get
            {
                return currentbookmark;
            }
            set
            {
                if (currentbookmark != value)
                {
                    currentbookmark = value;
                    NotifyPropertyChanged("CurrentBookmark");
                }
            }
        }
        /// <summary>
        /// The defaults of 80 bolts and first bolt number 0 hold until the server's params are
        /// parsed in PushGetValue.
        /// </summary>
        int nbolts = 80;
        public int NBolts
        {
            get
            {
                return nbolts;
            }
            protected set
            {
                if (nbolts != value)
                {
                    nbolts = value;
                    NotifyPropertyChanged("NBolts");
                }
            }
        }
        int boltNo1st = 0;
        public int BoltNo1st
        {
            get
            {
                return boltNo1st;
            }
            protected set
            {
                if (boltNo1st != value)
                {
                    boltNo1st = value;
                    NotifyPropertyChanged("BoltNo1st");
                }
            }
        }
        #endregion
    }
    public partial class BulkDataServiceClient : FObj, INotifyPropertyChanged, IBulkDataService
    {
        public BulkDataServiceClient()
            : this(BULKDATA_OBJ_INTERFACE.ID)
        {

        }
        /// <summary>
        /// Hooks this object's own PropertyChanged so that Count and CurrentBookmark updates trim
        /// the cache.
        /// </summary>
        public BulkDataServiceClient(uint id)
        {
            this.ServerID = id;
            this.PropertyChanged += new PropertyChangedEventHandler(BulkDataServiceClient_PropertyChanged);
        }
        private void BulkDataServiceClient_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Example: with 10 cached entries and Count set to 6, RemoveRange(0, 4) drops the
            // first four and keeps the last six; with Count 0 all are removed. Nothing happens
            // when the cache already holds Count entries or fewer.
            if (e.PropertyName == "Count" || e.PropertyName == "CurrentBookmark")
            {
                if (this.Datas.Count() > Count)
                {
                    this.Datas.RemoveRange(0, this.Datas.Count() - Count);
                }
            }
        }
        #region 实现BulkDataServiceClient
        public void GetFrameData(BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam param, AsyncCBHandler AsyncDelegate, Object AsyncState)
        {
            // Sends the request first, then records it so replies pushed later can be routed to
            // AsyncDelegate.
            this.CurrObjSys.CallFunctionEx(this.mConn, this.mServerID, this.ID, BULKDATA_OBJ_INTERFACE.funID_GetFrameData, param.ToBytes());

            var dr = new DataRequest() { Param = param, AsyncState = AsyncState, AsyncDelegate = AsyncDelegate };
            // A second call with the same AsyncState and an equal Param still sends the request
            // but keeps the first record, so its callback fires once per reply, not twice.
            if (!dataRequestList.Exists(_dr => _dr.Equals(dr)))
            {
                dataRequestList.Add(dr);
            }
        }
        public void ClosePushFrameData(BULKDATA_OBJ_INTERFACE.Pack_CallClosePushFrameData param, Object AsyncState)
        {
            // Tells the server to stop, then removes the local record equal to a callback-less
            // record with this param and state; List.Remove removes only the first equal entry.
            FObjSys.Current.CallFunctionEx(this.mConn, this.mServerID, this.ID, BULKDATA_OBJ_INTERFACE.funID_ClosePushFrameData, param.ToBytes());

            var dr = new DataRequest() { Param = param, AsyncState = AsyncState };
            dataRequestList.Remove(dr);
        }
        public void GetTrendData(BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam param, AsyncCBHandler AsyncDelegate, Object AsyncState)
        {
            // Same send-then-record pattern as GetFrameData, with the trend-data function id.
            this.CurrObjSys.CallFunctionEx(this.mConn, this.mServerID, this.ID, BULKDATA_OBJ_INTERFACE.funID_GetTrendData, param.ToBytes());

            var dr = new DataRequest() { Param = param, AsyncState = AsyncState, AsyncDelegate = AsyncDelegate };
            if (!dataRequestList.Exists(_dr => _dr.Equals(dr)))
            {
                dataRequestList.Add(dr);
            }
        }
        public void ClosePushTrendData(BULKDATA_OBJ_INTERFACE.Pack_CallClosePushTrendData param, Object AsyncState)
        {
            FObjSys.Current.CallFunctionEx(this.mConn, this.mServerID, this.ID, BULKDATA_OBJ_INTERFACE.funID_ClosePushTrendData, param.ToBytes());

            var dr = new DataRequest() { Param = param, AsyncState = AsyncState };
            dataRequestList.Remove(dr);
        }
        public void PushNewFrameData(BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam param, AsyncCBHandler AsyncDelegate, Object AsyncState)
        {
            this.CurrObjSys.CallFunctionEx(this.mConn, this.mServerID, this.ID, BULKDATA_OBJ_INTERFACE.funID_PushNewFrameData, param.ToBytes());

            var dr = new DataRequest() { Param = param, AsyncState = AsyncState, AsyncDelegate = AsyncDelegate };
            if (!dataRequestList.Exists(_dr => _dr.Equals(dr)))
            {
                dataRequestList.Add(dr);
            }
        }
        public void ClosePushNewFrameData(BULKDATA_OBJ_INTERFACE.Pack_CallClosePushNewFrameData param, Object AsyncState)
        {
            FObjSys.Current.CallFunctionEx(this.mConn, this.mServerID, this.ID, BULKDATA_OBJ_INTERFACE.funID_ClosePushNewFrameData, param.ToBytes());

            var dr = new DataRequest() { Param = param, AsyncState = AsyncState };
            dataRequestList.Remove(dr);
        }
        public void GetFrameDataMix(Pack_CallGetFrameDataMixRequest param, AsyncCBHandler AsyncDelegate, Object AsyncState)
        {
            // Uses the second frame-data function id; its replies arrive under funID_GetFrameData2
            // in PushCallFunction.
            this.CurrObjSys.CallFunctionEx(this.mConn, this.mServerID, this.ID, BULKDATA_OBJ_INTERFACE.funID_GetFrameData2, param.ToBytes());

            var dr = new DataRequest() { Param = param, AsyncState = AsyncState, AsyncDelegate = AsyncDelegate };
            if (!dataRequestList.Exists(_dr => _dr.Equals(dr)))
            {
                dataRequestList.Add(dr);
            }
        }
        public void ClosePushFrameDataMix(Pack_CallClosePushFrameDataMixRequest param, Object AsyncState)
        {
            FObjSys.Current.CallFunctionEx(this.mConn, this.mServerID, this.ID, BULKDATA_OBJ_INTERFACE.funID_ClosePushFrameData2, param.ToBytes());

            var dr = new DataRequest() { Param = param, AsyncState = AsyncState };
            dataRequestList.Remove(dr);
        }
        #endregion
        public void Clear()
        {
            // Asks the server to clear all its data with no arguments; the local Datas and the
            // recorded requests are left as they are here.
            FObjSys.Current.CallFunctionEx(this.mConn, this.mServerID
                , this.ID, BULKDATA_OBJ_INTERFACE.funID_ClearAll, null/*参数为空*/);
        }
        public void ClosePush(Predicate<Object> match)
        {
            // Drops every record whose AsyncState the predicate accepts, without telling the
            // server; e.g. a match of s => s == owner drops all records one caller made with owner
            // as its state.
            dataRequestList.RemoveAll(dr => match(dr.AsyncState));
        }
        public override void ConnectNotify(IFConn from)
        {
            this.Conn = from;
            this.IsReady = this.Conn.IsConnected;

            // A lost connection drops all recorded requests, so callers must make their requests
            // again after reconnecting; Datas is kept until the next successful connect.
            if (!from.IsConnected)
            {
                dataRequestList.Clear();
            }
            else
            {
                // Starts from an empty cache before the list requests below refill it; setting
                // Count to 0 also runs the trim handler, which then has nothing to remove.
                Datas.Clear();
                CurrentBookmark = -1;
                Count = 0;

                // Requests the params (answered in PushGetValue) and both record lists (answered
                // in PushCallFunction through AddList), then registers for the info pushes handled
                // by PushInfo.
                this.CurrObjSys.GetValueEx(this.mConn, this.mServerID, this.ID
                    , BULKDATA_OBJ_INTERFACE.GET_PARAMS);
                this.CurrObjSys.CallFunctionEx(this.mConn, this.mServerID, this.ID
                    , BULKDATA_OBJ_INTERFACE.funID_RequestList, null);
                this.CurrObjSys.CallFunctionEx(this.mConn, this.mServerID, this.ID
                    , BULKDATA_OBJ_INTERFACE.funID_RequestList2, null);
                this.CurrObjSys.SenseConfigEx(this.mConn, this.mServerID, this.ID, 0xffffffff
                    , SENSE_CONFIG.SENSE);
            }
        }
        #region RPCall
        public override void PushCallFunction(IFConn from, UInt32 srcid, UInt32 magic, UInt16 funcid, Byte[] retdata, Object AsyncDelegate, Object AsyncState)
        {
            // Routes each pushed function result by funcid; an unparsable payload or an unknown id
            // is ignored without error.
            switch (funcid)
            {
                case BULKDATA_OBJ_INTERFACE.funID_PushNewFrameData:
                    {
                        var param = new BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataReturn();
                        if (!param.TryParse(retdata)) return;

                        // Every record whose stored Param IsSameParam accepts against the parsed
                        // reply gets its own AsyncState and the reply; FindAll copies the matches
                        // first, so a callback that changes dataRequestList does not disturb this
                        // loop.
                        var dr_new = dataRequestList.FindAll(dr =>dr.IsSameParam( dr.Param,param ));
                        foreach(var _dr in dr_new)
                        {
                            _dr.AsyncDelegate(_dr.AsyncState, param);
                        }
                    }
                    break;
                case BULKDATA_OBJ_INTERFACE.funID_GetFrameData:
                    {
                        var param = new BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataReturn();
                        if (!param.TryParse(retdata)) return;

                        var dr_new = dataRequestList.FindAll(dr => dr.IsSameParam(dr.Param, param) );
                        foreach (var _dr in dr_new)
                        {
                            _dr.AsyncDelegate(_dr.AsyncState, param);
                        }
                    }
                    break;
                case BULKDATA_OBJ_INTERFACE.funID_GetTrendData:
                    {
                        var param = new BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataReturn();
                        if (!param.TryParse(retdata)) return;

                        var dr_new = dataRequestList.FindAll(dr => dr.IsSameParam(dr.Param, param ));
                        foreach (var _dr in dr_new)
                        {
                            _dr.AsyncDelegate(_dr.AsyncState, param);
                        }
                    }
                    break;
                case BULKDATA_OBJ_INTERFACE.funID_GetFrameData2:
                    {
                        var param = new Pack_CallGetFrameDataMixReponse();
                        if(!param.TryParse(retdata))return;

                        var dr_new = dataRequestList.FindAll(dr => dr.IsSameParam(dr.Param , param ));
                        foreach(var _dr in dr_new)
                        {
                            _dr.AsyncDelegate(_dr.AsyncState, param);
                        }
                    }
                    break;
                // Both list replies share one packet type and go through AddList, so their entries
                // land in the same cache.
                case BULKDATA_OBJ_INTERFACE.funID_RequestList:
                    {
                        var param = new BULKDATA_OBJ_INTERFACE.Pack_CallGetListReponse();
                        if (!param.TryParse(retdata)) return;
                        AddList(param.list);
                    }
                    break;
                case BULKDATA_OBJ_INTERFACE.funID_RequestList2:
                    {
                        var param = new BULKDATA_OBJ_INTERFACE.Pack_CallGetListReponse();
                        if (!param.TryParse(retdata)) return;
                        AddList(param.list);
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion
        #region 属性pushget
        public override void PushGetValue(IFConn from, UInt32 srcid, UInt16 memid, Byte[] infodata)
        {
            // Applies the server's params; Count is set before CurrentBookmark, and each change
            // can trim Datas through the PropertyChanged handler.
            switch (memid)
            {
                case BULKDATA_OBJ_INTERFACE.GET_PARAMS:
                    {
                        var param = new BULKDATA_OBJ_INTERFACE.Pack_Params();
                        if (!param.TryParse(infodata)) return;
                        Count = param.count;
                        CurrentBookmark = param.currentbookmark;
                        NBolts = param.nbolts;
                        BoltNo1st = param.boltNo1st;
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion
        #region 信息pushget
        public override void PushInfo(IFConn from, UInt32 srcid, UInt16 infoid, Byte[] infodata)
        {
            switch (infoid)
            {
                case BULKDATA_OBJ_INTERFACE.infoID_Params:
                    // Pushed params reuse the GET_PARAMS parsing, so both paths update the
                    // properties the same way.
                    PushGetValue(from, srcid, BULKDATA_OBJ_INTERFACE.GET_PARAMS, infodata);
                    break;
                case BULKDATA_OBJ_INTERFACE.infoID_Changed:
                    {
                        var param = new BULKDATA_OBJ_INTERFACE.Pack_PushChanged();
                        if (!param.TryParse(infodata)) return;
                        // The parsed change data goes to AddList, which merges it into the cache
                        // and raises DatasChanged.
                        AddList(param.data);
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region 数据队列处理
        /// <summary>
        /// Puts a batch at the front of the cache: AddRange into an empty list and InsertRange at 0
        /// both leave it at indices 0 to n-1, so both branches report Add with NewStartingIndex 0
        /// and the same list as Items. Entries are not checked against cached bookmarks here.
        /// </summary>
        private void AddList(List<FR_DATA> datas)
        {
            if (this.Datas.Count == 0)
            {
                this.Datas.AddRange(datas);
                if (DatasChanged != null)
                {
                    DatasChanged(this, new NotifyDatasChangedEventArgs() 
                        { Action = NotifyDatasChangedAction.Add, Items = datas ,NewStartingIndex = 0});
                }
            }
            else
            {
                this.Datas.InsertRange(0, datas);
                if (DatasChanged != null)
                {
                    DatasChanged(this, new NotifyDatasChangedEventArgs() 
                        { Action = NotifyDatasChangedAction.Add, Items = datas,NewStartingIndex = 0 });
                }
            }
        }
        private void AddList(FR_DATA data)
        {
            // A null entry stands for a reset: the whole cache is cleared and Reset is reported
            // with no items.
            if (data == null)
            {
                this.Datas.Clear();
                if (DatasChanged != null)
                {
                    DatasChanged(this, new NotifyDatasChangedEventArgs()
                        { Action = NotifyDatasChangedAction.Reset });
                }
            }
            else
            {
                // Entries merge by bookmark. Example: with bookmarks 5, 6, 7 cached, bookmark 8 is
                // appended and reported as Add at index 3, while bookmark 6 replaces the entry at
                // index 1 and is reported as Replace at 1.
                var index = this.Datas.FindIndex(d => d.bookmark == data.bookmark);
                if (index == -1)
                {
                    this.Datas.Add(data);
                    if (DatasChanged != null)
                    {
                        DatasChanged(this, new NotifyDatasChangedEventArgs()
                        {
                            Action = NotifyDatasChangedAction.Add,
                            Items = new List<FR_DATA>() { data },
                            NewStartingIndex = this.Datas.Count() - 1
                        });
                    }
                }
                else
                {
                    this.Datas[index] = data;
                    if (DatasChanged != null)
                    {
                        DatasChanged(this, new NotifyDatasChangedEventArgs()
                        {
                            Action = NotifyDatasChangedAction.Replace,
                            Items = new List<FR_DATA>() { data },
                            NewStartingIndex = index
                        });
                    }
                }
            }
        }
        #endregion
    }
}
