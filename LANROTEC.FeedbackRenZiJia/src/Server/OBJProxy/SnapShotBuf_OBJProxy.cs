/*
 * Remote front end for the snapshot buffer. CallFunction picks a branch by function id, parses the
 * payload and forwards the call to the ISnapShotBuf it was given. The two queries, Get and
 * GetList, answer through PushCallFunctionEx, using the caller's connection, source id and magic
 * that were carried along as async state. Set and Del send no reply. A payload that fails to parse
 * is dropped with no answer, and unknown ids are ignored.
 */
namespace LANROTEC.FeedbackRenZiJia.Server.OBJProxy
{
    using static FeedbackRenZiJia.OBJ_INTERFACE.SNAPSHOT_OBJ_INTERFACE;
    using LANROTEC.FeedbackRenZiJia.Common;
    using LANROTEC.FeedbackRenZiJia.IService;
    using FObjBase;
    using System;

    ///<summary>
    /// 快照缓冲区
    ///</summary>
    public class SnapShotBuf_OBJProxy : FObj
    {
        ISnapShotBuf data;

        public SnapShotBuf_OBJProxy(Int32 objsys_idx, ISnapShotBuf data)
            : base(objsys_idx)
        {
            // Replies to both queries are pushed under this ID.
            ID = LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE.OBJ_INTERFACE_ID.SNAPSHOT_ID;//接口对象
            this.data = data;
        }

        /// <summary>
        /// These numbers choose the branch in CallFunction, and for the two queries they are also
        /// sent back as the reply's function id.
        /// </summary>
        const ushort funcid_GetSnapShot = 14;
        const ushort funcid_SetSnapShot = 15;
        const ushort funcid_DelSnapShot = 16;
        const ushort funcid_GetSnapShotList = 17;

        public override void CallFunction(IFConn from, UInt32 srcid, UInt32 magic, UInt16 funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case funcid_GetSnapShot:
                    {
                        Pack_Int pk = new Pack_Int();
                        if (!pk.TryParse(infodata))
                        {
                            return;
                        }
                        // The callback gets its reply address from the ConnContext state. When no
                        // snapshot matches, retdata is null and a null payload is pushed.
                        this.data.Get(pk.num, delegate(object AsyncState, object retdata)
                        {
                            ConnContext ctx = (ConnContext)AsyncState;
                            LanrotecData_SnapShot ret= (LanrotecData_SnapShot)retdata;
                            this.CurrObjSys.PushCallFunctionEx(ctx.from, ctx.srcid, this.ID, ctx.magic, funcid_GetSnapShot, null == ret ? null : ret.ToBytes());
                        }, new ConnContext(from, srcid, magic));
                        break;
                    }
                case funcid_SetSnapShot:
                    {
                        LanrotecData_SnapShot pk = new LanrotecData_SnapShot();
                        if (!pk.TryParse(infodata))
                        {
                            return;
                        }

                        this.data.Set(pk);
                        break;
                    }
                case funcid_DelSnapShot:
                    {
                        Pack_Int pk = new Pack_Int();
                        if (!pk.TryParse(infodata))
                        {
                            return;
                        }
                        this.data.Del(pk.num);
                        break;
                    }
                case funcid_GetSnapShotList:
                    {
                        this.data.GetList(delegate(object AsyncState, object retdata)
                        {
                            ConnContext ctx=(ConnContext)AsyncState;
                            Pack_IntList pk=new Pack_IntList();
                            // SnapShotBuf passes null when it holds no snapshots, so pk.list is
                            // null in that case rather than empty.
                            pk.list = (System.Collections.Generic.List<int>)retdata;
                            this.CurrObjSys.PushCallFunctionEx(ctx.from, ctx.srcid, this.ID, ctx.magic, funcid_GetSnapShotList, pk.ToBytes());
                        },new ConnContext(from, srcid, magic));
                        
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
    }
}
