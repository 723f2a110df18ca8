/*
 * Sends start commands to a remote object identified by TDGAGE_OBJ_INTERFACE.ID and keeps no state
 * from it. ConnectNotify only records the connection; it makes no initial reads. The start calls
 * use that stored connection, so they need ConnectNotify to have run first.
 */
using System.Linq;
using FObjBase;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.Client
{
    public class TDGageService : FObj,ITDGageService
    {
        uint mServerID;
        IFConn mConn = null;
        public TDGageService()
        {
            mServerID = TDGAGE_OBJ_INTERFACE.ID;

        }

        public void StartP1()
        {
            // Sends no payload; only the function id identifies the request.
            CurrObjSys.CallFunctionEx( mConn, mServerID, ID, (ushort)TDGAGE_OBJ_INTERFACE.FUNCTION.STARTP1, null);
        }
        public void StartP2(STARTP2_MODE mode)
        {
            // This overload leaves targetpos at the packet's default value; the next overload
            // fills it in.
            CurrObjSys.CallFunctionEx( mConn, mServerID, ID, (ushort)TDGAGE_OBJ_INTERFACE.FUNCTION.STARTP2, new TDGAGE_OBJ_INTERFACE.Pack_CallStart2() { order = mode }.ToBytes());
        }
        public void StartP2(STARTP2_MODE mode, int targetpos)
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)TDGAGE_OBJ_INTERFACE.FUNCTION.STARTP2, new TDGAGE_OBJ_INTERFACE.Pack_CallStart2() { order = mode,targetpos= targetpos }.ToBytes());
        }

        #region 实体对象虚接口原型
        public override void ConnectNotify(IFConn from)
        {
            mConn = from;
        }
        #endregion
    }
}
