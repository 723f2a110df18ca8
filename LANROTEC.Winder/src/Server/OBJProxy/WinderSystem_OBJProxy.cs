/*
 * Publishes a WinderSystem through the object system under WINDER_OBJ_ID. The constructor builds
 * two child proxies: a property-sync proxy at the next ID covering Accessory and both Items, and a
 * PLC proxy at WINDER_OBJ_PLCOS_ID, 0x10 above.
 */
using System.Collections.Generic;

namespace LANROTEC.Winder.Server.OBJProxy
{
    using System.ComponentModel;

    using LANROTEC.OBJComponents;
    using LANROTEC.OBJComponents.Common;
    using LANROTEC.OBJComponents.Server.OBJProxy;
    using Misc;

    using FObjBase;

    using System.Collections.Generic;

    public class WinderSystem_OBJProxy : FObj
    {

        private WinderSystem data;
        private PLCProxySystem_OBJProxy plcos_objproxy;
        private SyncProp_OBJProxy syncProp_OBJProxy;

        public WinderSystem_OBJProxy(int objsys_idx, WinderSystem data)
            : base(objsys_idx)
        {

            ID = LANROTEC.Winder.OBJ_INTERFACE.OBJ_INTERFACE.WINDER_OBJ_ID;
            this.data = data;
            // These keys match the names WinderSystem registers in PLCos.ObjNames. data.Items must
            // hold at least two entries or the indexer throws.
            syncProp_OBJProxy = new SyncProp_OBJProxy(objsys_idx, LANROTEC.Winder.OBJ_INTERFACE.OBJ_INTERFACE.WINDER_OBJ_ID + 1,
                new Dictionary<string, INotifyPropertyChanged>{
                    {"Accessory", data.Accessory},
                    {"Items[0]", data.Items[0]},
                    {"Items[1]", data.Items[1]}
                });
            plcos_objproxy = new PLCProxySystem_OBJProxy(objsys_idx, LANROTEC.Winder.OBJ_INTERFACE.OBJ_INTERFACE.WINDER_OBJ_PLCOS_ID, data.PLCos);
        }
    }
} // end namespace
