/*
 * Bridges a Client and the FObj object system. Each message the client raises is sent as a
 * CALL_MSG call over the stored connection. Both incoming CALL_MSG calls and PUSH_MSG infos are
 * handed to the client's RequestService. The connection state is mirrored into HasInit, so a
 * disconnect clears the client's pending events.
 */
using System.Linq;
using FObjBase;

namespace OBJ_FileBus
{
    /// <summary>
    /// 本地对象，实现Linker和Client之间的通信转换
    /// </summary>
    public class Client_OBJProxy : FObj
    {
        /// <summary> 
        /// 保存与远端推动服务对象的通信端口
        /// </summary>
        IFConn conn;

        /// <summary>
        /// 保存好真正的推动服务对象
        /// </summary>
        Client mClient;

        public Client_OBJProxy(Client client)
        {
            this.mClient = client;
            mClient.SendMessageEvent += new Client.SendMessageEventHandler(mClient_SendMessageEvent);
        }

        void mClient_SendMessageEvent(byte[] msg)
        {
            // Uses the connection last given by ConnectNotify; until then conn is null.
            CurrObjSys.CallFunctionEx(conn, FILEBUS_OBJ_INTERFACE.ID, ID, FILEBUS_OBJ_INTERFACE.CALL_MSG, msg);
        }


        public override void ConnectNotify(IFConn from)
        {
            conn = from;
            // Assigning false on disconnect makes the client notify and drop every pending
            // request.
            mClient.HasInit = conn.IsConnected;
        }

        public override void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object AsyncDelegate, object AsyncState)
        {
            // Function ids other than CALL_MSG are ignored.
            switch (funcid)
            {
                case FILEBUS_OBJ_INTERFACE.CALL_MSG:
                    mClient.RequestService(retdata);
                    break;
            }
        }

        /// <summary>
        /// 自定义的实体通知函数
        /// </summary>
        /// <param name="from"></param>
        /// <param name="infoid"></param>
        /// <param name="infodata"></param>
        public override void PushInfo(IFConn from, uint srcid,ushort infoid, byte[] infodata)
        {
            // Pushed infos reach the same entry point as calls, so the client treats both the same
            // way; other info ids are ignored.
            switch (infoid)
            {
                case FILEBUS_OBJ_INTERFACE.PUSH_MSG:
                    mClient.RequestService(infodata);
                    break;
            }
        }
    }


}
