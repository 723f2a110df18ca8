/*
 * Exposes an IRemoteHistory store as an object on the FObjBase object system so that
 * RemoteHistorySerivceClient instances can reach it. Incoming get, set and call requests are
 * decoded with the REMOTEHISTORY_OBJ_INTERFACE packs and applied to the store. In the other
 * direction, the store's PropertyChanged events become PUSH_PARAMS or PUSH_STATE messages built
 * from this object's own GetValue.
 */
using System.ComponentModel;
using System.Linq;
using FObjBase;

namespace LANROTEC.Thick.RemoteHistory
{
    public class RemoteHistory_OBJProxy : FObj
    {
        /// <summary>
        /// Mark numbers passed to Poll_JustOnce, one for each push kind.
        /// </summary>
        const int MARKNO_PUSH_PARAMS = 1;
        const int MARKNO_PUSH_STATE = 2;
        IRemoteHistory mRemoteHistory;
        /// <summary>
        /// The store is shared, not copied: setters called through SetValue change the same object
        /// whose events this proxy pushes.
        /// </summary>
        public RemoteHistory_OBJProxy(int objsys_idx, uint objid, IRemoteHistory remotehistory) : base(objsys_idx)
        {
            mRemoteHistory = remotehistory;
            this.ID = objid;
            mRemoteHistory.PropertyChanged += new PropertyChangedEventHandler(mRemoteHistory_PropertyChanged);
        }

        /// <summary>
        /// Changes to KeeyDay or SaveRows schedule a params push, and changes to CurrDays, CurrRows
        /// or CurrPath schedule a state push; other properties such as FileNameCustom and RootPath
        /// are not pushed. The payload is built when the poll runs, so it carries the values at
        /// that moment, not those of the triggering event.
        /// </summary>
        void mRemoteHistory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "KeeyDay" || e.PropertyName == "SaveRows")
            {
                PollModule.Current.Poll_JustOnce(new PollModule.PollHandler(() =>
                {
                    byte[] bytes;
                    GetValue(null, 0, REMOTEHISTORY_OBJ_INTERFACE.GET_PARAMS, out bytes);
                    this.CurrObjSys.PushObjInfoEx(this, REMOTEHISTORY_OBJ_INTERFACE.PUSH_PARAMS, bytes); 
                }), this, MARKNO_PUSH_PARAMS);
            }
            else if (e.PropertyName == "CurrDays" || e.PropertyName == "CurrRows" || e.PropertyName == "CurrPath")
            {
                PollModule.Current.Poll_JustOnce(new PollModule.PollHandler(() =>
                {
                    byte[] bytes;
                    GetValue(null, 0, REMOTEHISTORY_OBJ_INTERFACE.GET_STATE, out bytes);
                    this.CurrObjSys.PushObjInfoEx(this, REMOTEHISTORY_OBJ_INTERFACE.PUSH_STATE, bytes);
                }), this, MARKNO_PUSH_STATE); 
            }
        }
        
        #region 回调函数
        /// <summary>
        /// CALL_FLUSH sends no reply. The connection, source id and magic go into a ConnContext
        /// passed as state, so the reply reaches the caller even if the store answers later;
        /// History answers before GetPaths returns. A request that fails to parse is dropped with
        /// no reply.
        /// </summary>
        public override void CallFunction(FObjBase.IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case REMOTEHISTORY_OBJ_INTERFACE.CALL_FLUSH:
                    {
                        mRemoteHistory.Flush();
                        break;
                    }
                case REMOTEHISTORY_OBJ_INTERFACE.CALL_GETPATHS:
                    {
                        REMOTEHISTORY_OBJ_INTERFACE.Pack_GetPathsRequest pack = new REMOTEHISTORY_OBJ_INTERFACE.Pack_GetPathsRequest();
                        if (!pack.TryParse(infodata)) return;
                        mRemoteHistory.GetPaths(pack.dt_begin, pack.dt_end, pack.profilename, (paths, state) =>
                        {
                            var context = (FObjBase.ConnContext)state;
                            CurrObjSys.PushCallFunctionEx(context.from, context.srcid, ID, context.magic, REMOTEHISTORY_OBJ_INTERFACE.CALL_GETPATHS, new REMOTEHISTORY_OBJ_INTERFACE.Pack_GetPathsResponse { paths = paths }.ToBytes());
                        }, new FObjBase.ConnContext(from, srcid, magic));
                        break;
                    }
                case REMOTEHISTORY_OBJ_INTERFACE.CALL_GETROOTPATH:
                    {
                        mRemoteHistory.GetRootPath((path, state) => 
                        {
                            var context = (FObjBase.ConnContext)state;
                            CurrObjSys.PushCallFunctionEx(context.from, context.srcid, ID, context.magic, REMOTEHISTORY_OBJ_INTERFACE.CALL_GETROOTPATH, new REMOTEHISTORY_OBJ_INTERFACE.Pack_GetRootPathResponse { rootpath = path }.ToBytes()); 
                        }, new FObjBase.ConnContext(from, srcid, magic));
                        break;
                    }
            }
        }

        /// <summary>
        /// The connection and source are ignored, which lets the push code call this with null.
        /// Unknown ids yield null.
        /// </summary>
        public override void GetValue(FObjBase.IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case REMOTEHISTORY_OBJ_INTERFACE.GET_PARAMS:
                    {
                        REMOTEHISTORY_OBJ_INTERFACE.Pack_Params pack = new REMOTEHISTORY_OBJ_INTERFACE.Pack_Params { keeyday = mRemoteHistory.KeeyDay, saverows = mRemoteHistory.SaveRows };
                        infodata = pack.ToBytes();
                        break;
                    }
                case REMOTEHISTORY_OBJ_INTERFACE.GET_STATE:
                    {
                        REMOTEHISTORY_OBJ_INTERFACE.Pack_State pack = new REMOTEHISTORY_OBJ_INTERFACE.Pack_State { currdays = mRemoteHistory.CurrDays, currrows = mRemoteHistory.CurrRows, currpath = mRemoteHistory.CurrPath };
                        infodata = pack.ToBytes();
                        break;
                    }
                default: infodata = null; break;
            }
        }

        /// <summary>
        /// A parse failure is ignored. The store's setters apply their own rules, so History turns
        /// a KeeyDay of 0 into 1. Any actual change raises PropertyChanged, which pushes the params
        /// back to subscribers, the sender included.
        /// </summary>
        public override void SetValue(FObjBase.IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case REMOTEHISTORY_OBJ_INTERFACE.SET_PARAMS:
                    {
                        REMOTEHISTORY_OBJ_INTERFACE.Pack_Params pack = new REMOTEHISTORY_OBJ_INTERFACE.Pack_Params();
                        if (pack.TryParse(infodata))
                        {
                            mRemoteHistory.KeeyDay = pack.keeyday;
                            mRemoteHistory.SaveRows = pack.saverows;
                        }
                        break;
                    }
            }
        } 
        #endregion
      
    }
}
