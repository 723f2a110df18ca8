/*
 * Client-side mirror of a remote history store reached through the FObjBase object system. On
 * connection it asks the server for its parameters and state and subscribes to change pushes.
 * Replies and pushes both arrive in PushGetValue, which decodes the packet, updates the local
 * properties and raises PropertyChanged. Flush, GetPaths and GetRootPath send calls to the server,
 * and results come back through PushCallFunction to the handler the caller passed. KeeyDay and
 * SaveRows can be edited locally but reach the server only when Apply is called.
 */
using System.Linq;
using System;
using System.ComponentModel;

using FObjBase;

namespace LANROTEC.Thick.RemoteHistory
{
    public class RemoteHistorySerivceClient : FObj, IRemoteHistory, INotifyPropertyChanged
    {

        /// <summary>
        /// Id of the remote object that every request targets, passed alongside this object's own
        /// ID.
        /// </summary>
        private uint mServerID = 0;
        /// <summary>
        /// Null until ConnectNotify runs; every request is sent over this connection.
        /// </summary>
        private IFConn mConn = null;

        public RemoteHistorySerivceClient(uint serverid)
        {

            mServerID = serverid;
        }

        #region 数据库查询服务
        private int currdays = 0;
        /// <summary>
        /// State values have protected setters and change only from server pushes or get replies.
        /// </summary>
        public int CurrDays
        {
            get { return currdays; }
            protected set
            {
                if (currdays != value)
                {
                    currdays = value;
                    NotifyPropertyChanged("CurrDays");
                }
            }
        }
        private int keeyday;
        public int KeeyDay
        {
            get { return keeyday; }
            set
            {
                if (keeyday == value) return;

                // Same clamp as History<T>: 0 or less becomes 1.
                if (value <= 0) value = 1;

                if (keeyday != value)
                {
                    keeyday = value;
                    NotifyPropertyChanged("KeeyDay");
                }
            }
        }
        private int saverows;
        public int SaveRows
        {
            get { return saverows; }
            set
            {
                if (saverows != value)
                {
                    saverows = value;
                    NotifyPropertyChanged("SaveRows");
                }
            }
        }

        /// <summary>
        /// Sends both local parameter values in one SET_PARAMS packet; the change pushes the server
        /// then emits come back through PushGetValue.
        /// </summary>
        public void Apply()
        {
            REMOTEHISTORY_OBJ_INTERFACE.Pack_Params pk = new REMOTEHISTORY_OBJ_INTERFACE.Pack_Params()
            {
                keeyday = this.KeeyDay,
                saverows = this.SaveRows
            };
            CurrObjSys.SetValueEx(mConn, mServerID, ID, REMOTEHISTORY_OBJ_INTERFACE.SET_PARAMS, pk.ToBytes());
        }

        /// <summary>
        /// Holds from.IsConnected as of the latest ConnectNotify.
        /// </summary>
        public bool IsConnected = false;
        private int currrows;
        public int CurrRows
        {
            get { return currrows; }
            protected set
            {
                if (currrows != value)
                {
                    currrows = value;
                    NotifyPropertyChanged("CurrRows");
                }
            }
        }
        private string currpath = null;
        public string CurrPath
        {
            get { return currpath; }
            protected set
            {
                if (currpath != value)
                {
                    currpath = value;
                    NotifyPropertyChanged("CurrPath");
                }
            }
        }
        #endregion

        #region 对象系统接口
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }
        public override void Dispose()
        {
            CurrObjSys.ObjRemove(this, mConn);
        }
        public override void ConnectNotify(FObjBase.IFConn from)
        {
            mConn = from;
            this.IsConnected = from.IsConnected;
            // Requests are sent only while connected; a disconnect leaves the last received values
            // in place.
            if (from.IsConnected)
            {
                //获取参数
                CurrObjSys.GetValueEx(mConn, mServerID, ID, REMOTEHISTORY_OBJ_INTERFACE.GET_PARAMS);
                //获取状态
                CurrObjSys.GetValueEx(mConn, mServerID, ID, REMOTEHISTORY_OBJ_INTERFACE.GET_STATE);
                //申请变化通知，所有内容通知
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.EMIT);

            }
        }
        /// <summary>
        /// The two cases also serve get replies, because GET_PARAMS equals PUSH_PARAMS and
        /// GET_STATE equals PUSH_STATE. A packet that fails TryParse is dropped and the properties
        /// keep their old values.
        /// </summary>
        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case REMOTEHISTORY_OBJ_INTERFACE.PUSH_PARAMS:
                    {
                        REMOTEHISTORY_OBJ_INTERFACE.Pack_Params pk = new REMOTEHISTORY_OBJ_INTERFACE.Pack_Params();
                        if (pk.TryParse(infodata))
                        {
                            KeeyDay = pk.keeyday;
                            SaveRows = pk.saverows;
                        }
                    }
                    break;
                case REMOTEHISTORY_OBJ_INTERFACE.PUSH_STATE:
                    {
                        REMOTEHISTORY_OBJ_INTERFACE.Pack_State pk = new REMOTEHISTORY_OBJ_INTERFACE.Pack_State();
                        if (pk.TryParse(infodata))
                        {
                            CurrRows = pk.currrows;
                            CurrPath = pk.currpath;
                            CurrDays = pk.currdays;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Pushed infos use the same ids and packets as get replies, so they share one handler.
        /// </summary>
        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            PushGetValue(from, srcid, infoid, infodata);
        }
        public override void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object AsyncDelegate, object AsyncState)
        {
            switch (funcid)
            {
                case REMOTEHISTORY_OBJ_INTERFACE.CALL_GETPATHS:
                    {
                        REMOTEHISTORY_OBJ_INTERFACE.Pack_GetPathsResponse pk = new REMOTEHISTORY_OBJ_INTERFACE.Pack_GetPathsResponse();
                        if (!pk.TryParse(retdata)) return;
                        // AsyncDelegate is the return_func given to GetPaths or GetRootPath and is
                        // cast back by function id; when the reply fails to parse, the caller's
                        // handler is never invoked.
                        GetPathsReponseHandler handler = (GetPathsReponseHandler)AsyncDelegate;
                        handler(pk.paths, AsyncState);
                        break;
                    }
                case REMOTEHISTORY_OBJ_INTERFACE.CALL_GETROOTPATH:
                    {
                        REMOTEHISTORY_OBJ_INTERFACE.Pack_GetRootPathResponse pk = new REMOTEHISTORY_OBJ_INTERFACE.Pack_GetRootPathResponse();
                        if (!pk.TryParse(retdata)) return;
                        GetRootPathReponseHandler handler = (GetRootPathReponseHandler)AsyncDelegate;
                        handler(pk.rootpath, AsyncState);
                        break;
                    }
            }
        }
        #endregion

        #region 数据查询接口
        public void Flush()
        {
            // Sent with no arguments and no reply handler; its effect shows up as a state push
            // when the server's properties change.
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, REMOTEHISTORY_OBJ_INTERFACE.CALL_FLUSH, null);
        }
        /// <summary>
        /// 获取文件路径
        /// </summary>
        public void GetPaths(DateTime dt_begin, DateTime dt_end, string profilename, GetPathsReponseHandler return_func, object state)
        {
            REMOTEHISTORY_OBJ_INTERFACE.Pack_GetPathsRequest pk = new REMOTEHISTORY_OBJ_INTERFACE.Pack_GetPathsRequest()
            {
                dt_begin = dt_begin,
                dt_end = dt_end,
                profilename = profilename
            };
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, REMOTEHISTORY_OBJ_INTERFACE.CALL_GETPATHS, pk.ToBytes(), return_func, state);
        }
        /// <summary>
        /// 获取数据存储系统根目录
        /// </summary>
        public void GetRootPath(GetRootPathReponseHandler return_func, object state)
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, REMOTEHISTORY_OBJ_INTERFACE.CALL_GETROOTPATH, null, return_func, state);
        }
        #endregion

    }

}
