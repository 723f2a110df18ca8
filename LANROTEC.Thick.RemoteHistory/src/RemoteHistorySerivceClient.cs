/*
 * Mirrors a remote history store on the client side through the FObjBase object system. On
 * connecting, ConnectNotify fetches parameters and state and subscribes to pushes. Both pushes and
 * get replies land in PushGetValue, which copies the parsed values into local properties and
 * raises PropertyChanged. Local setters change only the local copy until Apply sends them.
 * GetPaths and GetRootPath send a request whose reply is parsed in PushCallFunction and handed to
 * the caller's handler along with its state.
 */
using System.ComponentModel;
using FObjBase;
using Misc;

#pragma warning disable 169, 67

namespace LANROTEC.Thick.RemoteHistory
{
    public class RemoteHistorySerivceClient : FObj, IRemoteHistory, INotifyPropertyChanged
    {
        /// <summary>
        /// Object id of the server-side proxy that every request addresses.
        /// </summary>
        uint mServerID;
        #region 变量
        /// <summary>
        /// Requests sent before the first ConnectNotify pass a null connection.
        /// </summary>
        IFConn mConn = null;
        int currdays = 0;
        int keeyday;
        string currpath = null;
        #endregion
        #region 属性
        /// <summary>
        /// Updated only by ConnectNotify.
        /// </summary>
        public bool IsConnected;
        public int CurrDays { get { return currdays; } protected set { if (currdays != value) { currdays = value; NotifyPropertyChanged("CurrDays"); } } }
        /// <summary>
        /// Values of zero or less become 1, also when they come from the server.
        /// </summary>
        public int KeeyDay { get { return keeyday; } set { if (value <= 0) value = 1; if (keeyday != value) { keeyday = value; NotifyPropertyChanged("KeeyDay"); } } }
        int saverows;
        public int SaveRows { get { return saverows; } set { if (saverows != value) { saverows = value; NotifyPropertyChanged("SaveRows"); } } }
        int currrows;
        public int CurrRows { get { return currrows; } protected set { if (currrows != value) { currrows = value; NotifyPropertyChanged("CurrRows"); } } }
        public string CurrPath { get { return currpath; } protected set { if (currpath != value) { currpath = value; NotifyPropertyChanged("CurrPath"); } } } 
        #endregion
        #region 公开方法
        public RemoteHistorySerivceClient(uint serverid)
        {
            mServerID = serverid;
        }


        /// <summary>
        /// Sends both limits in one SET_PARAMS pack; the proxy sets them on the store, and the
        /// store's changes are pushed back here.
        /// </summary>
        public void Apply()
        {
            REMOTEHISTORY_OBJ_INTERFACE.Pack_Params pack = new REMOTEHISTORY_OBJ_INTERFACE.Pack_Params();
            pack.keeyday = KeeyDay;
            pack.saverows = SaveRows;
            CurrObjSys.SetValueEx(mConn, mServerID, ID, REMOTEHISTORY_OBJ_INTERFACE.SET_PARAMS, pack.ToBytes());
        }

        /// <summary>
        /// No reply is handled for this call, because PushCallFunction ignores CALL_FLUSH.
        /// </summary>
        public void Flush()
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, REMOTEHISTORY_OBJ_INTERFACE.CALL_FLUSH, null);
        }

        /// <summary>
        /// The handler and state travel with the call. PushCallFunction later casts the returned
        /// delegate to GetPathsReponseHandler, so the handler type must match the function id.
        /// </summary>
        public void GetPaths(System.DateTime dt_begin, System.DateTime dt_end, string profilename, GetPathsReponseHandler return_func, object state)
        {
            REMOTEHISTORY_OBJ_INTERFACE.Pack_GetPathsRequest pack = new REMOTEHISTORY_OBJ_INTERFACE.Pack_GetPathsRequest();
            pack.dt_begin = dt_begin;
            pack.dt_end = dt_end;
            pack.profilename = profilename;
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, REMOTEHISTORY_OBJ_INTERFACE.CALL_GETPATHS, pack.ToBytes(), return_func, state);
        }

        public void GetRootPath(GetRootPathReponseHandler return_func, object state)
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, REMOTEHISTORY_OBJ_INTERFACE.CALL_GETROOTPATH, null, return_func, state);
        }
        #endregion
        #region 通知
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }
        #endregion

        #region 对接通道
        public override void Dispose()
        {
            CurrObjSys.ObjRemove(this, mConn);
        }

        /// <summary>
        /// Keeps the connection even when it reports disconnected. On connect, it requests the
        /// current parameters and state, then subscribes with an all-ones mask to every push from
        /// the server object.
        /// </summary>
        public override void ConnectNotify(FObjBase.IFConn from)
        {
            mConn = from;
            IsConnected = from.IsConnected;
            if (from.IsConnected)
            {
                CurrObjSys.GetValueEx(mConn, mServerID, ID, REMOTEHISTORY_OBJ_INTERFACE.GET_PARAMS);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, REMOTEHISTORY_OBJ_INTERFACE.GET_STATE);
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, 0xFFFFFFFF, SENSE_CONFIG.SENSE);
            }
        }

        /// <summary>
        /// A pack that fails to parse leaves the properties as they were, and only values that
        /// differ raise PropertyChanged.
        /// </summary>
        public override void PushGetValue(FObjBase.IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case REMOTEHISTORY_OBJ_INTERFACE.GET_PARAMS:
                    {
                        REMOTEHISTORY_OBJ_INTERFACE.Pack_Params pack = new REMOTEHISTORY_OBJ_INTERFACE.Pack_Params();
                        if (pack.TryParse(infodata))
                        {
                            KeeyDay = pack.keeyday;
                            SaveRows = pack.saverows;
                        }
                        break;
                    }
                case REMOTEHISTORY_OBJ_INTERFACE.GET_STATE:
                    {
                        REMOTEHISTORY_OBJ_INTERFACE.Pack_State pack = new REMOTEHISTORY_OBJ_INTERFACE.Pack_State();
                        if (pack.TryParse(infodata))
                        {
                            CurrRows = pack.currrows;
                            CurrPath = pack.currpath;
                            CurrDays = pack.currdays;
                        }
                        break;
                    }
                default: break;
            }
        }

        /// <summary>
        /// Push ids equal the matching get ids, so pushed params and state reuse the get handler.
        /// </summary>
        public override void PushInfo(FObjBase.IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            PushGetValue(from, srcid, infoid, infodata);
        }

        /// <summary>
        /// If the reply fails to parse, the handler is never called. Replies for other function ids
        /// fall through unhandled.
        /// </summary>
        public override void PushCallFunction(FObjBase.IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, System.Object AsyncDelegate, object AsyncState)
        {
            switch (funcid)
            {
                case REMOTEHISTORY_OBJ_INTERFACE.CALL_GETPATHS:
                    {
                        REMOTEHISTORY_OBJ_INTERFACE.Pack_GetPathsResponse pack = new REMOTEHISTORY_OBJ_INTERFACE.Pack_GetPathsResponse();
                        if (!pack.TryParse(retdata)) return;
                        var del = (GetPathsReponseHandler)AsyncDelegate;
                        del(pack.paths, AsyncState);
                        break;
                    }
                case REMOTEHISTORY_OBJ_INTERFACE.CALL_GETROOTPATH:
                    {
                        REMOTEHISTORY_OBJ_INTERFACE.Pack_GetRootPathResponse pack = new REMOTEHISTORY_OBJ_INTERFACE.Pack_GetRootPathResponse();
                        if (!pack.TryParse(retdata)) return;
                        var del = (GetRootPathReponseHandler)AsyncDelegate;
                        del(pack.rootpath, AsyncState);
                        break;
                    }
            }
        }
        #endregion
    } 
}
