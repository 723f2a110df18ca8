/*
 * Keeps a client-side copy of a remote blowing fixed-profile parameter object in sync over an FObj
 * connection. When ConnectNotify gets a live connection, it reads the current value and asks for
 * change notifications. Pushed values are parsed into the shared Param. Apply writes Param back to
 * the server. GetList, Del and Read call remote functions by id, and list and read results reach
 * the caller's callback through PushCallFunction. Until ConnectNotify runs, calls use a null
 * connection.
 */
using System.Linq;
using FObjBase;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using LANROTEC.Thick.Blowing.Common;
using LANROTEC.Thick.Base.IService;

namespace LANROTEC.Thick.Blowing.Client
{
    public class BlowingFixProfileService : FObj, LANROTEC.Thick.Blowing.IService.IBlowingFixProfileService, IListParamService
    {
        /// <summary>
        /// Member id 0 and list-all function id 0 share a value without clashing, because one goes
        /// through value get/set and the other through function calls.
        /// </summary>
        const ushort MEMID_BFPROFILE_OP = 0;
        const ushort FUNCID_BFPROFILE_LISTALL = 0;
        const ushort FUNCID_BFPROFILE_DEL = 1;
        const ushort FUNCID_BFPROFILE_READ = 2;

        IFConn mConn = null;
        uint mServerID;
        /// <summary>
        /// Updated in place by PushGetValue rather than replaced, so anyone holding the Param
        /// reference sees new values.
        /// </summary>
        BlowingFixProfileParam param = new BlowingFixProfileParam();

        public BlowingFixProfileService()
        {
            mServerID = 806551553u;
        }

        public BlowingFixProfileService(uint id)
        {
            mServerID = id;
        }
        
        #region 属性

        public LANROTEC.Thick.Blowing.Common.BlowingFixProfileParam Param
        {
            get { return param; }
        }

        #endregion

        #region IService接口实现

        public void Apply()
        {
            CurrObjSys.SetValueEx(mConn, mServerID, ID, (ushort)MEMID_BFPROFILE_OP, param.ToBytes());
        }

        public void GetList(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)FUNCID_BFPROFILE_LISTALL, null, AsyncDelegate, AsyncState);
        }

        public void Del(string productname)
        {
            Pack_String para = new Pack_String();
            para.data = productname;
            // No callback is passed here, so a reply with function id 1 falls to the default case
            // and is ignored.
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)FUNCID_BFPROFILE_DEL, para.ToBytes());
        }

        public void Read(string productname, AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            Pack_String para = new Pack_String();
            para.data = productname;
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)FUNCID_BFPROFILE_READ, para.ToBytes(), AsyncDelegate, AsyncState);

        }

        #endregion

        #region IFObj接口实现

        public override void Dispose()
        {
            CurrObjSys.ObjRemove(this, mConn);
        }

        public override void ConnectNotify(IFConn from)
        {
            mConn = from;
            if (from.IsConnected)
            {
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)MEMID_BFPROFILE_OP);
                // Asks the server to push changes, which arrive through PushInfo.
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, (SENSE_CONFIG)0);
            }
        }

        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case MEMID_BFPROFILE_OP:
                    BlowingFixProfileParam pr = new BlowingFixProfileParam();
                    // Parsing into a scratch object first means a malformed payload leaves Param
                    // unchanged; only a valid one is then parsed into Param.
                    if (false == pr.TryParse(infodata))
                        return;
                    Param.TryParse(infodata);
                    break;
            }
        }

        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            // Info ids are treated as member ids, so a push for member 0 updates Param just like a
            // read does.
            PushGetValue(from, srcid, infoid, infodata);
        }
        public override void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object AsyncDelegate, object AsyncState)
        {
            switch (funcid)
            {
                case FUNCID_BFPROFILE_LISTALL:
                    {
                        Pack_StringList pr = new Pack_StringList();
                        // If parsing fails, the callback is never invoked, so the caller gets no
                        // reply at all.
                        if (false == pr.TryParse(retdata))
                            return;
                        ((AsyncCBHandler)AsyncDelegate)(AsyncState, pr.list);
                        break;
                    }
                case FUNCID_BFPROFILE_READ:
                    {
                        // The read result goes only to the callback; Param is not changed.
                        BlowingFixProfileParam pr = new BlowingFixProfileParam();
                        if (false == pr.TryParse(retdata))
                            return;
                        ((AsyncCBHandler)AsyncDelegate)(AsyncState, pr);
                        break;
                    }
                default:
                    break;
            }
        }

        #endregion

    }
}
