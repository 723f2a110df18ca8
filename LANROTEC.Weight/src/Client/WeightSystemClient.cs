/*
 * Client-side mirror of the remote weighing system object. It keeps one WeighterC for each entry
 * of BinCnts plus a shared WeighterAccessory, and exposes them through three service clients built
 * in the constructor: a property sync client, a PLC proxy client and a flow buffer client. Each
 * child is registered under a path key: "." for this object, "Accessory", and "Items[i]". When a
 * new BinCnts array is assigned, ResetItems reshapes Items in place and updates the sync and PLC
 * name maps to match before raising ResetItemsEvent. GetIDs and ConnectNotify tie this object and
 * its child clients to the connection.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using FObjBase;
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.IService;
using LANROTEC.Weight.IService;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using LANROTEC.Weight.Common;

namespace LANROTEC.Weight.Client
{
    /// <summary>
    /// 权力下放, 与WeightSystem_OBJProxy对象配合使用, 即: 与该类对应的对象是远程对象, 
    /// 负责数据的转换发送, 接受数据的转换. 见: 对象权力下放的说明
    /// </summary>
    public class WeightSystemClient : FObj, IWeightSystemService, INotifyPropertyChanged, IPropertyOpt
    {
        #region 构造函数
        public WeightSystemClient(int[] bincnts)
        {
            // This is the server object ID that ConnectNotify senses, the same ID the server proxy
            // assigns to itself.
            mServerID = OBJ_INTERFACE.OBJ_INTERFACE.WEIGHTS_OBJ_ID;
            // This is assigned before the PropertyChanged handler is subscribed at the end of the
            // constructor, so it does not trigger ResetItems; the loop below builds the items
            // instead.
            this.BinCnts = bincnts;
            for (int i = 0; i < this.BinCnts.Count(); i++)
            {
                // Items are named by letter from their index, so index 0 becomes "A" and index 2
                // becomes "C".
                var item = new WeighterC(((char)('A' + i)).ToString(), this.BinCnts[i]);
                Items.Add(item);
            }
            ItemsCnt = this.BinCnts.Count();

            // These keys have the same path form the server proxy uses for the same objects, so
            // both sides resolve a path to the matching target.
            var objNames = new Dictionary<string, INotifyPropertyChanged>();
            objNames.Add(".", this);
            objNames.Add("Accessory", this.Accessory);
            for (var i = 0; i < Items.Count(); i++)
                objNames.Add(string.Format("Items[{0}]", i), Items[i]);
            syncPropServiceClient = new SyncPropServiceClient(OBJ_INTERFACE.OBJ_INTERFACE.WEIGHTS_OBJ_SYNCPROP_ID, objNames);

            // The PLC client gets the same keys except ".", so this object itself is not
            // registered there.
            var objs = new Dictionary<string, INotifyPropertyChanged>();
            objs.Add("Accessory", this.Accessory);
            for (var i = 0; i < Items.Count(); i++)
                objs.Add(string.Format("Items[{0}]", i), Items[i]);
            PLCos = new PLCProxySystemServiceClient(OBJ_INTERFACE.OBJ_INTERFACE.WEIGHTS_OBJ_PLCOS_ID, objs);
            FlowList = new BufferServiceClient<LanrotecData_Flow>(
                          OBJ_INTERFACE.OBJ_INTERFACE.WEIGHTS_OBJ_FLOW_ID);
            // This is subscribed last so that only later BinCnts assignments reshape Items.
            this.PropertyChanged += new PropertyChangedEventHandler(WeightSystemClient_PropertyChanged);
        }

        void WeightSystemClient_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a new BinCnts array reaches here, because the setter compares by reference.
            if (e.PropertyName == "BinCnts") {
                ResetItems();
            }
        }
        /// <summary>
        /// Reshapes Items to match BinCnts without replacing the collection: existing items keep
        /// their objects and only rebind when their bin count differs, surplus items are cut from
        /// the end, and missing ones are appended. Example: Items holds three and BinCnts becomes
        /// {4, 6}; index 0 keeps 4, index 1 rebinds to 6, and index 2 is past the end, so one item
        /// is removed and the loop stops. With lastcnt 3, "Items[2]" is then removed from both name
        /// maps.
        /// </summary>
        private void ResetItems()
        {
            var lastcnt = Items.Count();
            for (var i = 0; i < Items.Count(); i++) {
                WeighterC weighter = Items[i];
                if (i <= BinCnts.Count()- 1) {
                    if (weighter.BinCnt != BinCnts[i]) {
                        weighter.BinsReBinding(BinCnts[i]);
                    }
                } else {
                    // This is reached at the first index past the new length. The inner loop
                    // reuses i, so the break that follows is what ends the outer loop.
                    var dif = Items.Count() - BinCnts.Count();
                    for (i = 0; i < dif; i++)
                        Items.RemoveAt(Items.Count() - 1);
                    break;
                }
            }
            // This starts at the current count, so it runs only when BinCnts grew past Items.
            for (int i = Items.Count(); i < BinCnts.Count(); i++) {
                WeighterC item = new WeighterC(((char)('A' + i)).ToString(), this.BinCnts[i]);
                Items.Add(item);
            }
            // The name maps are adjusted by comparing the counts before and after, so only keys
            // for added or removed indices are touched; equal counts need no change.
            if (lastcnt == Items.Count()) { }
            else if (lastcnt < Items.Count()) {
                for (int i = lastcnt; i < Items.Count(); i++ )
                {
                    this.syncPropServiceClient.Add(string.Format("Items[{0}]", i), Items[i]);
                    this.PLCos.ObjNames.Add(string.Format("Items[{0}]", i), Items[i]);
                }
            }

            else
            {
                for (int i = Items.Count(); i < lastcnt; i++)
                {
                    this.syncPropServiceClient.Remove(string.Format("Items[{0}]", i));
                    this.PLCos.ObjNames.Remove(string.Format("Items[{0}]", i));
                }
            }
            // This is raised after both name maps are updated, so handlers see registrations that
            // agree with Items.
            if (ResetItemsEvent != null) ResetItemsEvent();
        }
        #endregion 构造函数

        #region 变量
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IPLCProxySystemService os;
        private SyncPropServiceClient syncPropServiceClient;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isConnected;
        /// <summary>
        /// This holds the connection from the latest ConnectNotify and is used to configure
        /// sensing.
        /// </summary>
        private IFConn mConn;
        private uint mServerID;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int flowInterval = 10;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int flowListSize = 10000;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int itemsCnt = 3;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int[] binCnts = new int[] { 4, 4, 4 };

        /// <summary>
        /// The property is get-only so bindings keep one collection; ResetItems changes its
        /// contents in place.
        /// </summary>
        public ObservableCollection<WeighterC> Items { get; } = new ObservableCollection<WeighterC>(); 

        public WeighterAccessory Accessory { get; } = new WeighterAccessory();
        public event Action ResetItemsEvent;
        #endregion 变量

        #region 接口实现
        public event PropertyChangedEventHandler PropertyChanged;

        public IPLCProxySystemService PLCos
        {
            get { return os; }
            set
            {
                // This is a reference comparison, so assigning the same client instance raises
                // nothing.
                if (object.Equals(os, value))
                    return;
                os = value;
                OnPropertyChanged(new PropertyChangedEventArgs("PLCos"));
            }
        }
        public BufferServiceClient<LanrotecData_Flow> FlowList;

        public int FlowInterval
        {
            get { return flowInterval; }
            set
            {
                if (flowInterval == value)
                    return;
                flowInterval = value;
                OnPropertyChanged(new PropertyChangedEventArgs("FlowInterval"));
            }
        }
        public int FlowListSize
        {
            get { return flowListSize; }
            set
            {
                if (flowListSize == value)
                    return;
                flowListSize = value;
                OnPropertyChanged(new PropertyChangedEventArgs("FlowListSize"));
            }
        }
        public int ItemsCnt
        {
            get { return itemsCnt; }
            set
            {
                if (itemsCnt == value)
                    return;
                itemsCnt = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ItemsCnt"));
            }
        }
        public int[] BinCnts
        {
            get { return binCnts; }
            set
            {
                // object.Equals on arrays compares references. Changing elements of the current
                // array raises no event and skips ResetItems; only a different array instance
                // counts as a change.
                if (object.Equals(binCnts, value))
                    return;
                binCnts = value;
                OnPropertyChanged(new PropertyChangedEventArgs("BinCnts"));
            }
        }
        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                if (isConnected == value)
                    return;
                isConnected = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsConnected"));
            }
        }


        /// <summary>
        /// 连接从OBJ的IService服务端ID列表,在构造中add,不包括obj.service自身.
        /// </summary>
        /// <returns></returns>
        public uint[] GetIDs()
        {
            // The IDs are collected in this order: this object, the sync client, the PLC client's
            // own IDs, then the flow list.
            List<uint> lst = new List<uint>();
            //加入base.ID - 中间层ProxyID 
            lst.Add(this.ID);
            //for...加入子控件的utility.ID - 中间层ProxyID                       
            lst.Add(syncPropServiceClient.ID);
            // The cast requires PLCos to still be a PLCProxySystemServiceClient; any other
            // implementation throws InvalidCastException here.
            lst.AddRange(((PLCProxySystemServiceClient)PLCos).GetIDs());
            lst.Add(FlowList.ID);
            return lst.ToArray();
        }


        public override void ConnectNotify(IFConn from)
        {
            // The connection is stored on every notification, connected or not.
            this.mConn = from;
            this.IsConnected = from.IsConnected;

            if (from.IsConnected == true)
            {
                // Sensing is configured only on a live connection, against the server object at
                // mServerID.
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.AUTOMATIC_SENSING);
            }
        }
        public string[] GetSyncPropNames()
        {
            // These strings must match the property names exactly, since change events carry those
            // names as strings.
            return new string[] { "FlowInterval","FlowListSize","ItemsCnt","BinCnts" };
        }
        public string[] GetNoSyncPropNames()
        {
            // This returns null rather than an empty array.
            return null;
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Raising is skipped when no handler is attached.
            if (PropertyChanged != null) PropertyChanged(this, eventArgs);
        }
        #endregion 接口实现
    }
}
