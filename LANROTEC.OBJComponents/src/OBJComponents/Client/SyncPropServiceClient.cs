/*
 * Keeps named local objects' properties in step with a server object. Local changes are sent with
 * FUNC_ID_SETVALUE as JSON keyed by object name, then by property name. The same shape, arriving
 * as a push or as a GETVALUE or OBJADD reply, is applied to the matching object. While values are
 * applied, the object's handler is detached so they are not sent back. ConnectNotify must run
 * before any send, because it stores the connection and asks for the current values.
 */
using LANROTEC.OBJComponents.Common;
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
    public class SyncPropServiceClient : FObj
    {
        const ushort FUNC_ID_GETVALUE = 1;
        const ushort FUNC_ID_OBJADD = 2;
        const ushort FUNC_ID_SETVALUE = 3;
        const ushort PUSH_INFOID_PROPERTIESCHANGED = 5;

        /// <summary>
        /// Holds the caller's dictionary itself, not a copy, so Add and Remove change it for the
        /// caller too.
        /// </summary>
        Dictionary<string, INotifyPropertyChanged> ObjNames;

        IFConn mConn;
        uint mServerID;

        public event PropertyChangedEventHandler PropertyChanged;

        public SyncPropServiceClient(uint serverID, Dictionary<string, INotifyPropertyChanged> objnames)
        {
            this.mServerID = serverID;

            Init(objnames);
        }

        /// <summary>
        /// Subscribes only the objects already in the dictionary; objects added later through Add
        /// are not subscribed here.
        /// </summary>
        void Init(Dictionary<string, INotifyPropertyChanged> objnames)
        {
            this.ObjNames = objnames;

            foreach (INotifyPropertyChanged obj in ObjNames.Values)
            {
                obj.PropertyChanged += Data_PropertyChanged;
            }
        }

        /// <summary>
        /// Detaches before removing; an unknown name throws KeyNotFoundException at the indexer.
        /// </summary>
        public void Remove(string objname)
        {
            ObjNames[objname].PropertyChanged -= Data_PropertyChanged;
            ObjNames.Remove(objname);
        }

        /// <summary>
        /// Does not subscribe the object's PropertyChanged; the -= and += pair in PushCallFunction
        /// subscribes it when a reply naming it arrives. A duplicate name throws in Dictionary.Add
        /// before anything is sent, and the payload is the name alone as a JSON string.
        /// </summary>
        public void Add(string objname, INotifyPropertyChanged obj)
        {
            ObjNames.Add(objname, obj);

            string str = JsonConvert.SerializeObject(objname);
            FObjBase.FObjSys.Current.CallFunctionEx(mConn, this.mServerID, this.ID
                , FUNC_ID_OBJADD, Misc.Converter.StringToBytes(str));
        }

        private void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reverse lookup by reference; First throws if sender is not in ObjNames. For example,
            // the object under "." changing IsConnectedWithPLC to true sends
            // {".":{"IsConnectedWithPLC":true}}.
            string objname = ObjNames.Where(kv => kv.Value == sender).Select(kv => kv.Key).First();

            var dict = new Dictionary<string, Dictionary<string, Object>>()
            {
                {objname,new Dictionary<string, object>()
                    {
                        {e.PropertyName,PropertiesManager.GetValue(sender,e.PropertyName)}
                    }
                }
            };

            string str = JsonConvert.SerializeObject(dict);

            FObjBase.FObjSys.Current.CallFunctionEx(mConn, this.mServerID, this.ID
                , FUNC_ID_SETVALUE, Misc.Converter.StringToBytes(str));
        }

        public override void ConnectNotify(IFConn from)
        {
            this.mConn = from;
            if (from.IsConnected)
            {
                // Sent with no payload; the reply is applied in PushCallFunction.
                base.CurrObjSys.CallFunctionEx(mConn, this.mServerID, this.ID, FUNC_ID_GETVALUE, null);
                base.CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.None);
            }
        }

        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            switch (infoid)
            {
                case PUSH_INFOID_PROPERTIESCHANGED:
                    string str = Misc.Converter.BytesToString(infodata);
                    var dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Object>>>(str);
                    foreach (KeyValuePair<string, Dictionary<string, object>> kv in dict)
                    {
                        // A name not in ObjNames throws KeyNotFoundException and leaves the
                        // remaining objects unapplied.
                        var obj = ObjNames[kv.Key];

                        // Detached while values are set, so each value still raises
                        // PropertyChanged for other listeners without Data_PropertyChanged sending
                        // it back.
                        obj.PropertyChanged -= Data_PropertyChanged;
                        foreach(var kvvalue in kv.Value)
                        {
                            PropertiesManager_JSON.SetValue(obj, kvvalue.Key, kvvalue.Value);
                        }
                        obj.PropertyChanged += Data_PropertyChanged;
                    }
                    break;
            }
        }

        public override void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object AsyncDelegate, object AsyncState)
        {
            switch (funcid)
            {
                case FUNC_ID_GETVALUE:
                // GETVALUE and OBJADD replies have the same shape as the push and are applied the
                // same way.
                case FUNC_ID_OBJADD:
                    string str = Misc.Converter.BytesToString(retdata);
                    var dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Object>>>(str);
                    foreach (KeyValuePair<string, Dictionary<string, object>> kv in dict)
                    {
                        var obj = ObjNames[kv.Key];

                        obj.PropertyChanged -= Data_PropertyChanged;
                        foreach (var kvvalue in kv.Value)
                        {
                            PropertiesManager_JSON.SetValue(obj, kvvalue.Key, kvvalue.Value);
                        }
                        obj.PropertyChanged += Data_PropertyChanged;
                    }
                    break;
            }
        }
    }
}
