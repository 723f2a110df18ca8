/*
 * Client proxy for a remote snapshot buffer addressed by bookmark numbers. Get and GetList send a
 * function call that carries a callback and its state. PushCallFunction later decodes the reply by
 * function id and calls that callback with either a LanrotecData_SnapShot or an integer list. Set
 * and Del send their packets with no callback and expect no result. ConnectNotify only stores the
 * connection.
 */
using System.Linq;
using LANROTEC.FeedbackRenZiJia.Common;
using LANROTEC.FeedbackRenZiJia.IService;
using static LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE.SNAPSHOT_OBJ_INTERFACE;
using FObjBase;

namespace LANROTEC.FeedbackRenZiJia.Client
{
    public class SnapShotBufServiceClient : FObj, ISnapShotBuf
    {
        private IFConn mConn;
        private uint mServerID;
        public SnapShotBufServiceClient()
        {
            mServerID = LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE.OBJ_INTERFACE_ID.SNAPSHOT_ID;
        }


        public override void ConnectNotify(IFConn from)
        {
            mConn = from;
            // Unlike the heat-cell client, nothing is requested or subscribed on connect; data is
            // fetched only when Get or GetList is called.
            if (from.IsConnected)
            { 
            }
        }

        public override void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object AsyncDelegate, object AsyncState)
        {
            switch (funcid)
            {
                case (ushort)head.GetMemIdx:
                    {
                        // A null reply still reaches the callback, with null as the result, so
                        // callers must handle a missing result.
                        if (retdata == null)
                        {
                            (AsyncDelegate as AsyncCBHandler)(AsyncState, null);
                            break;
                        }
                        LanrotecData_SnapShot param = new LanrotecData_SnapShot();
                        // A reply that fails to parse returns without calling the callback, so a
                        // caller waiting on it is not notified at all.
                        if (!param.TryParse(retdata)) return;
                        (AsyncDelegate as AsyncCBHandler)(AsyncState, param);
                        break;
                    }
                case (ushort)head.GetListMemIdx:
                    {
                        if (retdata == null)
                        {
                            (AsyncDelegate as AsyncCBHandler)(AsyncState, null);
                            break;
                        }
                        // The callback receives param.list, the decoded integer list, not the
                        // Pack_IntList wrapper.
                        Pack_IntList param = new Pack_IntList();
                        if (!param.TryParse(retdata)) return;
                        (AsyncDelegate as AsyncCBHandler)(AsyncState, param.list);
                        break;
                    }
                // Replies for SetMemIdx, DelMemIdx or any other id are ignored.
                default:
                    break;
            }

        }

        public void Get(int bookmark, AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            // The bookmark is packed as Pack_Int, and the result comes back through
            // PushCallFunction under GetMemIdx.
            FObjSys.Current.CallFunctionEx(mConn, mServerID, ID, (ushort)head.GetMemIdx, 
                                          new Pack_Int() { num = bookmark }.ToBytes(),
                                          AsyncDelegate, AsyncState);
        }
        public void Set(LanrotecData_SnapShot f)
        {
            FObjSys.Current.CallFunctionEx(mConn, mServerID, ID, (ushort)head.SetMemIdx,
                                          f.ToBytes());
        }
        public void Del(int bookmark)
        {
            FObjSys.Current.CallFunctionEx(mConn, mServerID, ID, (ushort)head.DelMemIdx, 
                                          new Pack_Int() { num = bookmark }.ToBytes());
        }
        public void GetList(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            FObjSys.Current.CallFunctionEx(mConn, mServerID, ID, (ushort)head.GetListMemIdx, 
                                          null,
                                          AsyncDelegate, AsyncState);
        }

    }
}
