using FObjBase;

namespace OBJ_FileBus
{
    /// <summary>
    /// The server object of the file bus: the messages of Client_OBJProxy (function 32) go to the
    /// Server, and its answers and pushes go back as replies of function 32 to the client object
    /// they are for (the client subscribes to nothing).
    /// </summary>
    public class Server_OBJProxy : FObj
    {
        Server mServer;

        public Server_OBJProxy(int objsys_idx, Server server) : base(objsys_idx)
        {
            ID = FILEBUS_OBJ_INTERFACE.ID;
            mServer = server;
            mServer.SendMessageEvent += (to, msg) => CurrObjSys.PushCallFunctionEx(to.from, to.srcid, ID, to.magic, FILEBUS_OBJ_INTERFACE.CALL_MSG, msg);
        }

        public override void ConnectNotify(IFConn from)
        {
            if (!from.IsConnected)
                mServer.ClosePush(to => to.from == from);
        }

        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            if (funcid == FILEBUS_OBJ_INTERFACE.CALL_MSG)
                mServer.RequestService(new ConnContext(from, srcid, magic), infodata);
        }
    }
}
