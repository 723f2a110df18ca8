/*
 * Client-side winder object that creates one accessory record and exactly two shaft records, then
 * hands those same instances to two helper clients: a property-sync client with an ID one above
 * the winder server ID, and a PLC proxy client with its own ID. Both helpers get dictionaries
 * keyed "Accessory", "Items[0]" and "Items[1]" that point at identical objects, so both helpers
 * act on the same records. GetIDs collects this object's ID and the helpers' IDs, and
 * ConnectNotify records the connection state.
 */
using LANROTEC.OBJComponents.Client;
using LANROTEC.Winder.Common;
using LANROTEC.Winder.IService;
using FObjBase;
using LANROTEC.OBJComponents.IService;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Linq;

namespace LANROTEC.Winder.Client
{
    /// <summary>
    /// 收卷
    /// </summary>
    public class WinderSystemServiceClient : FObj, IWinderSystemService, INotifyPropertyChanged
    {
        #region 客户端接口属性定义
        /// <summary>
        /// PLC配件数据
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private WinderAccessory accessory;
        /// <summary>
        /// The setter is private, and object.Equals compares references unless WinderAccessory
        /// overrides Equals, so assigning the same instance again raises nothing.
        /// </summary>
        public WinderAccessory Accessory
        {
            get { return accessory; }
            private set
            {
                if (!object.Equals(accessory, value))
                {
                    accessory = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Accessory"));
                }
            }
        }

        /// <summary>
        /// 收放卷内涨/外涨轴共用数据
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private List<WinderInsideOutside> items;
        public List<WinderInsideOutside> Items
        {
            get { return items; }
            private set
            {
                // List<T> does not override Equals, so this is a reference check: adding or
                // removing elements never raises "Items", which is why the Add calls in the
                // constructor stay silent.
                if (!object.Equals(items, value))
                {
                    items = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Items"));
                }
            }
        }

        /// <summary>
        /// PLC代理服务
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private IPLCProxySystemService plcos;
        public IPLCProxySystemService PLCos
        {
            get { return plcos; }
            private set
            {
                if (!object.Equals(plcos, value))
                {
                    plcos = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("PLCos"));
                }
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isConnected = false;
        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                if (isConnected != value)
                {
                    isConnected = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsConnected"));
                }
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        #region 局部变量
        /// <summary>
        /// 服务器ID号
        /// </summary>
        private uint mServerID;
        /// <summary>
        /// 连接对象
        /// </summary>
        private IFConn mConn;
        private SyncPropServiceClient syncPropServiceClient;
        #endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        public WinderSystemServiceClient()
        {
            mServerID = LANROTEC.Winder.OBJ_INTERFACE.OBJ_INTERFACE.WINDER_OBJ_ID;
            Items = new List<WinderInsideOutside>();
            // Exactly two entries are created. Both dictionaries below index 0 and 1, so fewer
            // entries would throw ArgumentOutOfRangeException.
            for (var index = 0; index < 2; index++)
            {
                Items.Add(new WinderInsideOutside());
            }
            Accessory = new WinderAccessory();
            // Accessory and Items must already hold their final instances here because the
            // dictionaries capture those references. Replacing them later through the private
            // setters would leave both helpers holding the old objects.
            syncPropServiceClient = new SyncPropServiceClient(mServerID + 1, new Dictionary<string, INotifyPropertyChanged>
            {
                {"Accessory", Accessory },
                { "Items[0]", Items[0]},
                { "Items[1]", Items[1]},
            });
            PLCos = new PLCProxySystemServiceClient(LANROTEC.Winder.OBJ_INTERFACE.OBJ_INTERFACE.WINDER_OBJ_PLCOS_ID,
                new Dictionary<string, INotifyPropertyChanged>()
            {
                { "Accessory", Accessory },
                { "Items[0]", Items[0]},
                { "Items[1]", Items[1]},
            });
        }

        public uint[] GetIDs()
        {
            var arlist = new List<uint>();
            arlist.Add(ID);
            arlist.Add(syncPropServiceClient.ID);
            // The cast relies on PLCos still being the proxy assigned in the constructor, and its
            // private setter keeps it that way. The result order is this ID, then the sync
            // client's ID, then the proxy's IDs.
            arlist.AddRange(((PLCProxySystemServiceClient)PLCos).GetIDs());
            return arlist.ToArray();
        }
        public override void ConnectNotify(IFConn from)
        {
            mConn = from;
            // The state is copied before the check, so a disconnect also sets IsConnected to false
            // while SenseConfigEx is skipped.
            IsConnected = from.IsConnected;
            if (from.IsConnected)
            {
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.None);//持续进行连接检测
            }
        }
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate first means a handler that unsubscribes on another thread
            // between the test and the call cannot cause a null invocation.
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, eventArgs);
        }
    }
}
