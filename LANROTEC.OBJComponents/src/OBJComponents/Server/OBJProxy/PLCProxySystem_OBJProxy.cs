/*
 * Exposes an IPLCProxySystemService to remote callers as an FObj with ID serverID. Incoming calls
 * reach CallFunction as JSON text in bytes, are deserialized into request packs and are forwarded
 * to SetPlan or FeedPlan. Property sync of the service runs through a separate SyncProp_OBJProxy
 * that takes ID serverID + 1, so that ID must not be given to another object.
 */
using LANROTEC.OBJComponents.IService;
using LANROTEC.OBJComponents.OBJ_INTERFACE;
using FObjBase;
using Misc;
using Newtonsoft.Json;

namespace LANROTEC.OBJComponents.Server.OBJProxy
{
    public class PLCProxySystem_OBJProxy : FObj
    {
        IPLCProxySystemService plcos;

        SyncProp_OBJProxy syncProp_OBJProxy;


        public PLCProxySystem_OBJProxy(int objsys_idx, uint serverID, IPLCProxySystemService plcos)
            : base(objsys_idx)
        {
            this.ID = serverID;
            this.plcos = plcos;
            // The "." key maps the service object itself for property sync.
            this.syncProp_OBJProxy = new SyncProp_OBJProxy(objsys_idx, serverID + 1, new System.Collections.Generic.Dictionary<string, System.ComponentModel.INotifyPropertyChanged>()
            {
                {".",plcos}
            });
        }

        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                // Neither function sends a reply, and other funcids are ignored.
                case PLCOS_OBJ_INTERFACE.CALL_SET_PLAN:
                    // The request's objname, propertyNames and planid are passed straight through
                    // to the service.
                    string str = Converter.BytesToString(infodata);
                    PLCOS_OBJ_INTERFACE.Pack_SetPlanRequest pack_setplanrequest = JsonConvert.DeserializeObject<PLCOS_OBJ_INTERFACE.Pack_SetPlanRequest>(str);
                    plcos.SetPlan(pack_setplanrequest.objname, pack_setplanrequest.propertyNames, pack_setplanrequest.planid);
                    break;
                case PLCOS_OBJ_INTERFACE.CALL_FEED_PLAN:
                    string str2 = Converter.BytesToString(infodata);
                    PLCOS_OBJ_INTERFACE.Pack_FeedPlanRequest pack_feedplanrequest = JsonConvert.DeserializeObject<PLCOS_OBJ_INTERFACE.Pack_FeedPlanRequest>(str2);
                    plcos.FeedPlan(pack_feedplanrequest.planid);
                    break;
            }
        }
    }
}
