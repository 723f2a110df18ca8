/*
 * Client for a warning service. Its Enable property is mirrored both ways through the Properties
 * member as a one-key JSON object. It owns two BufferServiceClient instances, the reason list at
 * serverid + 1 and the newest list at serverid + 2. Server values come in through PushGetValue, or
 * through PushInfo, which forwards Properties pushes there. ConnectNotify stores the connection
 * every call uses and, when connected, requests the current properties and subscribes to pushes.
 */
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;
using static LANROTEC.OBJComponents.OBJ_INTERFACE.WARNING_OBJ_INTERFACE;
using FObjBase;
using Misc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LANROTEC.OBJComponents.Client
{
    public class WarningServiceClient : FObj, IWarningService
    {
        IFConn mConn;
        uint mServerID;

        bool _Enable;
        public bool Enable
        {
            get { return _Enable; }
            set
            {
                if (_Enable == value)
                    return;

                _Enable = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Enable"));
            }
        }

        BufferServiceClient<LanrotecData_WarningHistory> reasonlist;
        BufferServiceClient<LanrotecData_WarningHistory> newestlist;
        public IBuffer<LanrotecData_WarningHistory> ReasonList
        { get { return this.reasonlist; } }
        public IBuffer<LanrotecData_WarningHistory> NewestList
        { get { return this.newestlist; } }

        public event PropertyChangedEventHandler PropertyChanged;

        public WarningServiceClient(uint serverid)
        {
            this.mServerID = serverid;

            // Subscribing to its own event writes every local property change to the server;
            // PushGetValue detaches this handler while it applies server values.
            PropertyChanged += WarningService_PropertyChanged;

            // Both buffers use fixed offsets from serverid: the reason list is +1 and the newest
            // list is +2.
            reasonlist = new BufferServiceClient<LanrotecData_WarningHistory>(this.mServerID + 1);
            newestlist = new BufferServiceClient<LanrotecData_WarningHistory>(this.mServerID + 2);
        }

        public uint[] GetIDs()
        {
            // Order is this object, then the reason list, then the newest list.
            return new uint[] { ID, reasonlist.ID, newestlist.ID };
        }

        private void WarningService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add(e.PropertyName, PropertiesManager.GetValue(this, e.PropertyName));

            string str = JsonConvert.SerializeObject(dict);

            // A local change is set on the server as Properties, e.g. {"Enable":true}.
            base.CurrObjSys.SetValueEx(mConn, mServerID, this.ID, (ushort)MEMBER_ID.Properties, Misc.Converter.StringToBytes(str));
        }

        public void Reset()
        {
            base.CurrObjSys.CallFunctionEx(mConn, this.mServerID, this.ID, (ushort)FUNC_ID.Reset, null);
        }

        public override void Dispose()
        {
            base.CurrObjSys.ObjRemove(this, this.mConn);
        }

        public override void ConnectNotify(IFConn from)
        {
            this.mConn = from;
            // When not connected, only the connection is stored.
            if (from.IsConnected)
            {
                base.CurrObjSys.GetValueEx(mConn, mServerID, this.ID, (ushort)MEMBER_ID.Properties);
                base.CurrObjSys.SenseConfigEx(mConn, mServerID, this.ID, uint.MaxValue, SENSE_CONFIG.None);
            }
        }

        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            // Other member IDs are ignored.
            switch(memid)
            {
                case (ushort)MEMBER_ID.Properties:
                    {
                        string str = Misc.Converter.BytesToString(infodata);
                        var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(str);
                        // Detaching the handler around the loop keeps server values from being
                        // written back, while PropertyChanged still reaches other listeners.
                        this.PropertyChanged -= WarningService_PropertyChanged;
                        foreach (var kv in dict)
                        {
                            PropertiesManager_JSON.SetValue(this, kv.Key, kv.Value);
                        }
                        this.PropertyChanged += WarningService_PropertyChanged;
                    }
                    break;
            }
        }

        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            switch((PUSH_INFOID)infoid)
            {
                case PUSH_INFOID.Properties:
                    // infoid is reused as the member ID, so the payload is applied only if it
                    // equals MEMBER_ID.Properties as a number.
                    PushGetValue(from, srcid, infoid, infodata);
                    break;
            }
        }

        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
    }
}
