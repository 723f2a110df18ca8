/*
 * Server-side counterpart to WeightSystemClient. It registers under WEIGHTS_OBJ_ID and builds one
 * proxy for each service the client talks to: a property sync proxy over the same path keys, a PLC
 * proxy, a flow buffer proxy, and two buffer proxies per weigher for mix and roll-mix data.
 * Everything is created in the constructor from the items present at that time, so the per-item
 * proxies are fixed for the object's lifetime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FObjBase;
using LANROTEC.Weight.Common;
using LANROTEC.OBJComponents.IService;
using LANROTEC.OBJComponents.Server.OBJProxy;

namespace LANROTEC.Weight.Server.OBJProxy
{
    /// <summary>
    /// 权力下放(客户端控制), 提供数据协议服务, 编码解码服务. 本体放在Client侧, 
    /// 此OBJProxy侧只在服务端实现与客户端通信的应答开放代码实现.
    /// </summary>
    public class WeightSystem_OBJProxy : FObj
    {
        #region 变量        
        private WeightSystem data;
        private SyncProp_OBJProxy syncProp_OBJProxy;
        private PLCProxySystem_OBJProxy plcOS_OBJProxy;
        private Buffer_OBJProxy<LanrotecData_Flow> mFlowListOBJProxy;
        private Dictionary<WeighterC, Buffer_OBJProxy<LanrotecData_Mix>> mMixBufferOBJProxy = new Dictionary<WeighterC, Buffer_OBJProxy<LanrotecData_Mix>>();
        private Dictionary<WeighterC, Buffer_OBJProxy<LanrotecData_Mix>> mRollMixBufferOBJProxy = new Dictionary<WeighterC, Buffer_OBJProxy<LanrotecData_Mix>>();
        #endregion 变量

        public WeightSystem_OBJProxy(int objsys_idx, WeightSystem data)
            : base(objsys_idx)
        {
            //obj的ID配置
            this.ID = OBJ_INTERFACE.OBJ_INTERFACE.WEIGHTS_OBJ_ID;
            //数据定义初始化
            this.data = data;
            //子obj的OBJ_Proxy创建
            var objNames = new Dictionary<string, INotifyPropertyChanged>();
            // These keys must match the client's, so each path resolves to the same object on both
            // ends.
            objNames.Add(".", data);
            objNames.Add("Accessory", data.Accessory);
            for (var i = 0; i < data.Items.Count(); i++)
                objNames.Add(string.Format("Items[{0}]", i), data.Items[i]);
            // WEIGHTS_OBJ_SYNCPROP_ID is WEIGHTS_OBJ_ID + 1.
            syncProp_OBJProxy = new SyncProp_OBJProxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE.WEIGHTS_OBJ_SYNCPROP_ID, objNames);
            plcOS_OBJProxy = new PLCProxySystem_OBJProxy(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE.WEIGHTS_OBJ_PLCOS_ID, data.PLCos);
            mFlowListOBJProxy = new Buffer_OBJProxy<LanrotecData_Flow>(objsys_idx, OBJ_INTERFACE.OBJ_INTERFACE.WEIGHTS_OBJ_FLOW_ID, data.FlowList);
            for (var i = 0; i < data.Items.Count(); i++)
            {
                WeighterC item = data.Items[i];
                // Each item index maps to IDs by offset, so index 1 gets mix ID 0x206 and roll-mix
                // ID 0x215. The proxies are keyed by the item object, not by its index.
                mMixBufferOBJProxy.Add(item, new Buffer_OBJProxy<LanrotecData_Mix>(objsys_idx,
                    OBJ_INTERFACE.OBJ_INTERFACE.WEIGHTS_OBJ_MIX_ID(i), 
                    data.MixBuffer[item]));
                mRollMixBufferOBJProxy.Add(item, new Buffer_OBJProxy<LanrotecData_Mix>(objsys_idx,
                    OBJ_INTERFACE.OBJ_INTERFACE.WEIGHTS_OBJ_ROLLMIX_ID(i),
                    data.RollMixBuffer[item]));
            }
        }
    }
}
