/*
 * Publishes an IBCSystem through the object system under IBC_OBJ_ID. It does this by creating
 * three child proxies: property sync for Item and CtrlListData, the PLC proxy system, and the
 * CtrlList history buffer. Each child proxy gets its own ID from OBJ_INTERFACE, and all of them
 * use the same object-system index.
 */
using System.Collections.Generic;
using FObjBase;
using System.ComponentModel;
using LANROTEC.IBC.Common;
using LANROTEC.OBJComponents.Server.OBJProxy;
namespace LANROTEC.IBC.Server.OBJProxy
{
    internal class IBCSystem_OBJProxy : FObj
    {

        IBCSystem data;

        SyncProp_OBJProxy syncProp_OBJProxy;
        OBJComponents.Server.OBJProxy.PLCProxySystem_OBJProxy plcOS_OBJProxy;
        OBJComponents.Server.OBJProxy.Buffer_OBJProxy<LanrotecData_IBCCtrl> mCtrlListOBJProxy;
        public IBCSystem_OBJProxy(int objsys_idx, IBCSystem data)
            : base(objsys_idx)
        {

            this.ID = OBJ_INTERFACE.OBJ_INTERFACE.IBC_OBJ_ID;
            this.data = data;

            // The string keys are the names clients use to reach each synchronised object. This
            // proxy takes the next ID after IBC_OBJ_ID, so the offsets in OBJ_INTERFACE have to
            // stay clear of it.
            syncProp_OBJProxy = new SyncProp_OBJProxy(objsys_idx, this.ID + 1, new Dictionary<string, INotifyPropertyChanged>()
                                                                                {
                                                                                    {"Item",data.Item },
                                                                                    {"CtrlListData",data.CtrlListData },
                                                                                });
            plcOS_OBJProxy = new OBJComponents.Server.OBJProxy.PLCProxySystem_OBJProxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE.IBC_OBJ_PLCOS_ID, this.data.PLCos);
            mCtrlListOBJProxy = new OBJComponents.Server.OBJProxy.Buffer_OBJProxy<LanrotecData_IBCCtrl>(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE.IBC_OBJ_CTRLLIST_ID, data.CtrlList);
        }
    }
}
