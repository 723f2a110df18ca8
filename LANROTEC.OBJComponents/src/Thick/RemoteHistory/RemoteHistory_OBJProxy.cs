/*
 * Server-side object that exposes a local IRemoteHistory, such as History<T>, through the FObjBase
 * object system. Remote get and set requests are answered from and applied to the wrapped store.
 * Calls are forwarded to the store with the caller's connection, source id and magic kept in a
 * ConnContext, so each result is pushed back to the right requester. Property changes on the store
 * become PUSH_PARAMS or PUSH_STATE infos scheduled through PollModule.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using FObjBase;

using Misc;

namespace LANROTEC.Thick.RemoteHistory
{
    public class RemoteHistory_OBJProxy : FObj
    {
        private IRemoteHistory mRemoteHistory;

        public RemoteHistory_OBJProxy(int objsys_idx, uint objid, IRemoteHistory remotehistory)
            : base(objsys_idx)
        {
            this.mRemoteHistory = remotehistory;
            this.ID = objid;

            // Every change on the store, including those made through SetValue below, leads to a
            // push to subscribed clients.
            this.mRemoteHistory.PropertyChanged += new PropertyChangedEventHandler(mRemoteHistory_PropertyChanged);

        }



        #region 数据库查询服务

        //参数推送唯一标志

        private const int MARKNO_PUSH_PARAMS = 1;

        /// <summary>
        /// Separate marks let a parameter push and a state push be scheduled independently through
        /// Poll_JustOnce.
        /// </summary>
        private const int MARKNO_PUSH_STATE = 2;

        private void mRemoteHistory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "KeeyDay" || e.PropertyName == "SaveRows")
            {

                // The packet is built inside the callback by GetValue, so it carries the store's
                // values at the moment the callback runs, not at the moment of the event.
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] v; this.GetValue(null, 0, REMOTEHISTORY_OBJ_INTERFACE.PUSH_PARAMS, out v);
                    this.CurrObjSys.PushObjInfoEx(this, REMOTEHISTORY_OBJ_INTERFACE.PUSH_PARAMS, v);
                }, this, MARKNO_PUSH_PARAMS);
            }
            else if (e.PropertyName == "CurrDays" || e.PropertyName == "CurrRows" || e.PropertyName == "CurrPath")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] v; this.GetValue(null, 0, REMOTEHISTORY_OBJ_INTERFACE.PUSH_STATE, out v);
                    this.CurrObjSys.PushObjInfoEx(this, REMOTEHISTORY_OBJ_INTERFACE.PUSH_STATE, v);
                }, this, MARKNO_PUSH_STATE);
            }

        }


        #endregion

        #region 对象系统接口函数

        /// <summary>
        /// 远端类方法调用。比如：复位，清标志，回归标定等等。
        /// </summary>
        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case REMOTEHISTORY_OBJ_INTERFACE.CALL_FLUSH:
                    {
                        // No reply is sent; clients see the effect through the state push that
                        // follows when CurrRows and CurrPath are reset.
                        this.mRemoteHistory.Flush();
                        break;
                    }
                case REMOTEHISTORY_OBJ_INTERFACE.CALL_GETPATHS:
                    {
                        REMOTEHISTORY_OBJ_INTERFACE.Pack_GetPathsRequest pk = new REMOTEHISTORY_OBJ_INTERFACE.Pack_GetPathsRequest();
                        // A malformed request is dropped without any reply.
                        if (!pk.TryParse(infodata)) return;
                        this.mRemoteHistory.GetPaths(pk.dt_begin, pk.dt_end, pk.profilename, delegate(List<string> paths, object state)
                        {
                            // The ConnContext passed below comes back here as state, so the reply
                            // goes to this request's connection, source id and magic even if the
                            // store answers later.
                            ConnContext context = (ConnContext)state;
                            this.CurrObjSys.PushCallFunctionEx(context.from, context.srcid, this.ID, context.magic,
                                REMOTEHISTORY_OBJ_INTERFACE.CALL_GETPATHS,
                                new REMOTEHISTORY_OBJ_INTERFACE.Pack_GetPathsResponse() { paths = paths }.ToBytes());
                        }, new ConnContext(from, srcid, magic));
                        break;
                    }
                case REMOTEHISTORY_OBJ_INTERFACE.CALL_GETROOTPATH:
                    {
                        // Same pattern as CALL_GETPATHS; History<T> answers with the process
                        // working directory.
                        this.mRemoteHistory.GetRootPath(delegate(string path, object state)
                        {
                            ConnContext context = (ConnContext)state;
                            this.CurrObjSys.PushCallFunctionEx(context.from, context.srcid, this.ID, context.magic,
                                REMOTEHISTORY_OBJ_INTERFACE.CALL_GETROOTPATH,
                                new REMOTEHISTORY_OBJ_INTERFACE.Pack_GetRootPathResponse() { rootpath = path }.ToBytes());
                        }, new ConnContext(from, srcid, magic));
                        break;
                    }
            }

        }

        /// <summary>
        /// 远端读取接口
        /// </summary>
        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                // Also answers GET_PARAMS, which shares value 0 with PUSH_PARAMS; the push
                // callbacks above call this with a null connection.
                case REMOTEHISTORY_OBJ_INTERFACE.PUSH_PARAMS:
                    {
                        REMOTEHISTORY_OBJ_INTERFACE.Pack_Params pk = new REMOTEHISTORY_OBJ_INTERFACE.Pack_Params()
                        {
                            keeyday = this.mRemoteHistory.KeeyDay,
                            saverows = this.mRemoteHistory.SaveRows
                        };
                        infodata = pk.ToBytes();
                        break;
                    }
                case REMOTEHISTORY_OBJ_INTERFACE.PUSH_STATE:
                    {
                        REMOTEHISTORY_OBJ_INTERFACE.Pack_State pk = new REMOTEHISTORY_OBJ_INTERFACE.Pack_State()
                        {
                            currdays = this.mRemoteHistory.CurrDays,
                            currrows = this.mRemoteHistory.CurrRows,
                            currpath = this.mRemoteHistory.CurrPath,
                        };
                        infodata = pk.ToBytes();
                        break;
                    }
                default:
                    // Unknown ids yield null data.
                    infodata = null;
                    break;
            }
        }
        /// <summary>
        /// 远端写入接口
        /// </summary>
        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case REMOTEHISTORY_OBJ_INTERFACE.SET_PARAMS:
                    {
                        REMOTEHISTORY_OBJ_INTERFACE.Pack_Params pk = new REMOTEHISTORY_OBJ_INTERFACE.Pack_Params();
                        // Values go through the store's setters, which may adjust them (History<T>
                        // turns a KeeyDay of 0 or less into 1), and the resulting change events
                        // push the final values to clients.
                        if (pk.TryParse(infodata))
                        {
                            this.mRemoteHistory.KeeyDay = pk.keeyday;
                            this.mRemoteHistory.SaveRows = pk.saverows;
                        }
                    }
                    break;
            }
        }

        #endregion
    }
}
