/*
 * Mirrors a server-side IBC object on the client through three sub-clients built in the
 * constructor: a property-sync client, a PLC proxy client and a buffer client for control records.
 * The sync client and the PLC proxy are both handed the same Item instance, so values from either
 * path land on one object that UI code can bind to. GetIDs collects the object ids of this object
 * and all sub-clients. ConnectNotify stores the connection, updates IsConnected, and asks the
 * server object for sense notifications once connected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FObjBase;
using LANROTEC.IBC.IService;
using LANROTEC.IBC.Common;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;
using LANROTEC.OBJComponents.Client;

namespace LANROTEC.IBC.Client
{
    public partial class IBCSystemClient : FObjBase.FObj, LANROTEC.IBC.IService.IIBCSystemService, INotifyPropertyChanged
    {
        /// <summary>
        /// One IBCData instance for the object's lifetime; both sync dictionaries in the
        /// constructor reference it, so replacing it is impossible and updates from either client
        /// arrive here.
        /// </summary>
        public IBCData Item { get; } = new IBCData();

        public event PropertyChangedEventHandler PropertyChanged;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private LANROTEC.OBJComponents.IService.IPLCProxySystemService _PLCos;
        /// <summary>
        /// Assigned only in the constructor, always as a PLCProxySystemServiceClient, which is what
        /// lets GetIDs cast it without a type check.
        /// </summary>
        public LANROTEC.OBJComponents.IService.IPLCProxySystemService PLCos
        {
            get { return this._PLCos; }
            private set
            {
                // object.Equals compares references here, so only a different proxy instance
                // raises PropertyChanged.
                if (object.Equals(this._PLCos, value)) return;
                this._PLCos = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.PLCos);
            }
        }

        /// <summary>
        /// Its ID is the last entry returned by GetIDs.
        /// </summary>
        public BufferServiceClient<LanrotecData_IBCCtrl> CtrlList;
        public IBCCtrlListData CtrlListData { get; } = new IBCCtrlListData();
        /// <summary>
        /// The string keys name which local object receives each set of synced values.
        /// </summary>
        private SyncPropServiceClient syncPropServiceClient;
        
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Boolean _IsConnected = false;
        public Boolean IsConnected
        {
            get { return this._IsConnected; }
            set
            {
                if (this._IsConnected == value) return;
                this._IsConnected = value;
                // Raised only on a real change, so repeated connect notifications with the same
                // state stay silent.
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.IsConnected);
            }
        }


        uint mServerID;
        /// <summary>
        /// Holds the last connection passed to ConnectNotify, including a disconnected one.
        /// </summary>
        IFConn mConn;
        public IBCSystemClient()
        {
            // The server object id is IBC_OBJ_ID (0x1F0200). The sync client uses this value + 1.
            mServerID = OBJ_INTERFACE.OBJ_INTERFACE.IBC_OBJ_ID; //Server 端的 OS_id 填在這邊!
            this.syncPropServiceClient =
                new SyncPropServiceClient
                (
                    mServerID + 1,
                    new Dictionary<string, INotifyPropertyChanged>() { { "Item", this.Item }, { "CtrlListData", this.CtrlListData } }
                );

            this.PLCos = new PLCProxySystemServiceClient
            (OBJ_INTERFACE.OBJ_INTERFACE.IBC_OBJ_PLCOS_ID /* 機台 id */,
                new Dictionary<string, INotifyPropertyChanged>() { { "Item", Item } }); //機構裡面要被Syc到的物件
            this.CtrlList =
               new BufferServiceClient<LanrotecData_IBCCtrl>
               (
                   OBJ_INTERFACE.OBJ_INTERFACE.IBC_OBJ_CTRLLIST_ID /* 機台 id */
               );

        }

        /// <summary>
        /// Order is this object, the sync client, every id the PLC proxy reports, then CtrlList;
        /// the PLC proxy may add more than one id.
        /// </summary>
        public uint[] GetIDs()
        {
            var ids = new List<uint>();
            ids.Add(this.ID);
            ids.Add(syncPropServiceClient.ID);
            ids.AddRange(((PLCProxySystemServiceClient)this.PLCos).GetIDs());
            ids.Add(CtrlList.ID);

            return ids.ToArray();
        }
        /// <summary>
        /// The connection is stored before the sense request so mConn is current when it is used;
        /// when the connection is down, only the flag changes.
        /// </summary>
        public override void ConnectNotify(IFConn from)
        {
            this.mConn = from;
            this.IsConnected = from.IsConnected;

            if (from.IsConnected)
            {
                //Do sense
                this.CurrObjSys.SenseConfigEx(mConn, mServerID, this.ID, UInt32.MaxValue, SENSE_CONFIG.SEND_TO_ROOM);
            }
        }
        /// <summary>
        /// The handler is copied to a local so an unsubscribe between the null check and the call
        /// cannot cause a null dereference.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        { var e = PropertyChanged; if (e != null) e(this, eventArgs); }
    }

}
