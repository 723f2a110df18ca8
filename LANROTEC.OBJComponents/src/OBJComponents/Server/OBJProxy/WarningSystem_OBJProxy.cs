/*
 * Exposes a WarningSystem over the FObj system. Its parameters travel as a JSON object of property
 * name to value: pushed on every change, returned for GET_PARAMS and applied for SET_PARAMS.
 * CALL_RESET calls Reset. The two history lists are served by separate Buffer_OBJProxy objects at
 * id + 1 and id + 2, so the three IDs from id upward are all taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FObjBase;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.OBJ_INTERFACE;
using Misc;
using Newtonsoft.Json;
using System.ComponentModel;
namespace LANROTEC.OBJComponents.Server.OBJProxy
{
    public class WarningSystem_OBJProxy : FObj
    {
        #region
        const int MARKNO_PUSH_PARAMS = 1;
        const int MARKNO_PUSH_REASONLIST = 2;
        const int MARKNO_PUSH_NEWESTLIST = 3;
        #endregion
        WarningSystem mWarningSystem;
        Buffer_OBJProxy<LanrotecData_WarningHistory> mReasonListOBJProxy;
        Buffer_OBJProxy<LanrotecData_WarningHistory> mNewestListOBJProxy;

        public WarningSystem_OBJProxy(int objsys_idx, uint id, WarningSystem warningSystem)
            :base(objsys_idx)
        {
            this.ID = id;
            this.mWarningSystem = warningSystem;
            this.mWarningSystem.PropertyChanged += new PropertyChangedEventHandler(this.mWarningSystem_PropertyChanged);

            // The child proxies take the two IDs that follow this one.
            this.mReasonListOBJProxy = new Buffer_OBJProxy<LanrotecData_WarningHistory>(objsys_idx, id + 1, this.mWarningSystem.ReasonList);
            this.mNewestListOBJProxy = new Buffer_OBJProxy<LanrotecData_WarningHistory>(objsys_idx, id + 2, this.mWarningSystem.NewestList);
        }

        /// <summary>
        /// 自动推送属性
        /// </summary>
        void mWarningSystem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var pack = new Dictionary<string, object>();
            // Only the changed property is sent, with its value read back from the WarningSystem
            // rather than taken from the event.
            pack.Add(e.PropertyName, PropertiesManager.GetValue(this.mWarningSystem, e.PropertyName));

            var packstr = JsonConvert.SerializeObject(pack);
            this.CurrObjSys.PushObjInfoEx(this, WARNING_OBJ_INTERFACE.PUSH_PARAMS, Converter.StringToBytes(packstr));
        }

        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case WARNING_OBJ_INTERFACE.GET_PARAMS:
                    {
                        var pack = new Dictionary<string, object>();
                        // The property list comes from GetPropertys, not from reflection.
                        var plist = this.mWarningSystem.GetPropertys();
                        foreach (var p in plist)
                        {
                            pack.Add( p, PropertiesManager.GetValue(this.mWarningSystem, p) );
                        }
                        var packstr = JsonConvert.SerializeObject(pack);
                        infodata = Converter.StringToBytes(packstr);

                        return;
                    }
            }

            // Any other member ID returns null data.
            infodata = null;
        }

        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case WARNING_OBJ_INTERFACE.SET_PARAMS:
                    {
                        var packstr = Converter.BytesToString(infodata);
                        var pack = JsonConvert.DeserializeObject<Dictionary<string, object>>(packstr);
                        foreach (var kv in pack)
                        {
                            // Values arrive from JSON as generic objects, such as Int64 for
                            // integers, so PropertiesManager_JSON converts each one to the
                            // property's type and ignores unknown names.
                            Common.PropertiesManager_JSON.SetValue(this.mWarningSystem, kv.Key, kv.Value);
                        }
                        return;
                    }
            }
        }

        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case WARNING_OBJ_INTERFACE.CALL_RESET:
                    {
                        // No reply data is pushed by this method.
                        mWarningSystem.Reset();
                        return;
                    }
            }
        }
    }
}
