/*
 * Serves a set of named property-change objects over the FObj system, with every payload as JSON
 * mapping object name to property name to value. Each property change is pushed at once as
 * PUSH_DATA. CALL_GET_ALL_DATA and CALL_GET_DATA reply with the selected properties of all objects
 * or of one named object. CALL_SET_DATA writes received values back. Objects must be in the
 * dictionary when the constructor runs, since Init subscribes to them only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FObjBase;
using Misc;
using LANROTEC.OBJComponents.IService;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.OBJ_INTERFACE;
using System.ComponentModel;
using Newtonsoft.Json;
namespace LANROTEC.OBJComponents.Server.OBJProxy
{
    public class SyncProp_OBJProxy : FObj
    {
        /// <summary>
        /// Kept by reference; maps the names used on the wire to the objects.
        /// </summary>
        Dictionary<string, INotifyPropertyChanged> ObjNames;
        public SyncProp_OBJProxy(int objsys_idx, uint serverID, Dictionary<string, INotifyPropertyChanged> objnames)
            :base(objsys_idx)
        {
            this.ID = serverID;
            this.ObjNames = objnames;
            this.Init();
        }

        void Init()
        {
            foreach (var n in this.ObjNames.Values)
            {
                n.PropertyChanged += this.Data_PropertyChanged;
            }
        }

        /// <summary>
        /// 自动更新属性, 推送过去
        /// </summary>
        void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The name is found by reference; if one object is registered under several names, the
            // first match is used.
            var targetObjName = this.ObjNames.Where(kv => kv.Value == sender).Select(kv => kv.Key).First();

            var pack = new Dictionary<string, Dictionary<string, object>>()
            {
                {targetObjName, new Dictionary<string, object>(){{e.PropertyName, PropertiesManager.GetValue(sender, e.PropertyName)}}},
            };
            var packstr = JsonConvert.SerializeObject(pack);
            FObjSys.Current.PushObjInfoEx(this, SYNCPROP_OBJ_INTERFACE.PUSH_DATA, Converter.StringToBytes(packstr));
        }

        /// <summary>
        /// Selects the property names to send. An IPropertyOpt object gives the names from
        /// GetSyncPropNames, or, when that is null, all properties minus GetNoSyncPropNames. Any
        /// other object gives all of its properties.
        /// </summary>
        Dictionary<string, object> GetDso(object obj)
        {
            var propertyNames = new List<string>();

            if (obj is IPropertyOpt)
            {
                var obj_sync = obj as IPropertyOpt;
                var autoSync = obj_sync.GetSyncPropNames();
                if (autoSync == null)
                {
                    //all
                    propertyNames.AddRange(PropertiesManager.GetAllPropertyNames(obj));
                    var nosync = obj_sync.GetNoSyncPropNames();
                    if (nosync != null)
                    {
                        propertyNames.RemoveAll(n => nosync.Contains(n));
                    }
                }
                else
                    propertyNames.AddRange(autoSync);
            }
            else
            {
                propertyNames.AddRange(PropertiesManager.GetAllPropertyNames(obj));
            }

            var gettedValue = new Dictionary<string, object>();
            foreach (var p in propertyNames)
            {
                var v = PropertiesManager.GetValue(obj, p);
                gettedValue.Add(p, v);
            }

            return gettedValue;
        }

        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case SYNCPROP_OBJ_INTERFACE.CALL_GET_ALL_DATA:
                    {
                        var pulledData = new Dictionary<string, Dictionary<string, object>>();
                        foreach (var kv in this.ObjNames)
                        {
                            pulledData.Add(kv.Key, GetDso(kv.Value));
                        }
                        var packstr = JsonConvert.SerializeObject(pulledData);
                        // The reply echoes the request's srcid and magic.
                        FObjSys.Current.PushCallFunctionEx(from, srcid, this.ID, magic, funcid, Converter.StringToBytes(packstr));
                        break;
                    }
                case SYNCPROP_OBJ_INTERFACE.CALL_GET_DATA:
                    {
                        //get requet string
                        var packstr = Converter.BytesToString(infodata);
                        // The request body is a JSON string holding the object name; a name not in
                        // the dictionary throws KeyNotFoundException.
                        var objname = JsonConvert.DeserializeObject<string>(packstr);

                        //get data
                        var pulledData = new Dictionary<string, Dictionary<string, object>>();
                        var targetObj = this.ObjNames[objname];
                        pulledData.Add(objname, GetDso(targetObj));

                        //send 
                        packstr = JsonConvert.SerializeObject(pulledData);
                        FObjSys.Current.PushCallFunctionEx(from, srcid, this.ID, magic, funcid, Converter.StringToBytes(packstr));
                        break;
                    }
                case SYNCPROP_OBJ_INTERFACE.CALL_SET_DATA:
                    {
                        var packstr = Converter.BytesToString(infodata);
                        var pulledData = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(packstr);
                        foreach (var kv in pulledData)
                        {
                            // An unknown object name throws here. Each value then passes through
                            // PropertiesManager_JSON, which converts JSON-typed values such as
                            // Int64 into the property's type and skips unknown property names.
                            var targetObj = this.ObjNames[kv.Key];
                            foreach (var pkv in kv.Value)
                            {
                                Common.PropertiesManager_JSON.SetValue(targetObj, pkv.Key, pkv.Value);
                            }
                        }
                        break;
                    }

            }
        }
    }
}
