/*
 * Serves the blowing product profile to remote clients, with every payload carried as a JSON
 * string turned into bytes. Any change to the service's Param object schedules a deferred push of
 * the full parameter set, built by the same GetValue path that answers client reads. Writes
 * deserialize a parameter object, copy its values into the live Param and then call Apply. Listing
 * and reading profiles are asynchronous, with the reply sent later through a callback, while
 * deletion runs without a reply.
 */
using LANROTEC.Thick.Blowing.Common;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Blowing.OBJ_INTERFACE;
using FObjBase;
using Misc;
using Newtonsoft.Json;

namespace LANROTEC.Thick.Blowing.Server.OBJProxy
{

    /// <summary>
    /// Exposes the product profile to clients as JSON: member 0 is the current parameters,
    /// functions 0/1/2 list, delete and read profiles.
    /// </summary>
    public class BlowingFixProfile_OBJProxy : FObj
    {
        const int MARKNO_PUSH_PARAMS = 1;
        IBlowingFixProfileService mProfile;

        public BlowingFixProfile_OBJProxy(int objsys_idx, IBlowingFixProfileService profile)
            : base(objsys_idx)
        {
            this.ID = OBJ_INTERFACE_ID.BFPROFILE_ID;
            this.mProfile = profile;
            // Every PropertyChanged raised by Param leads to a push, whatever the property name
            // is.
            this.mProfile.Param.PropertyChanged += mProfile_PropertyChanged;
        }

        private void mProfile_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any parameter change pushes the full set; the mark merges repeated changes into one
            // push.
            FObjBase.PollModule.Current.Poll_JustOnce(() =>
            {
                byte[] infodata;
                // Here srcid is the proxy's own ID rather than a client's, and GetValue does not
                // use it.
                GetValue(null, ID, BLOWINGFIX_PROFILE_OBJ_INTERFACE.PUSH_PARAMS, out infodata);
                this.CurrObjSys.PushObjInfoEx(this, BLOWINGFIX_PROFILE_OBJ_INTERFACE.PUSH_PARAMS, infodata);
            }, this, MARKNO_PUSH_PARAMS);
        }

        #region  实现基类方法
        public override void GetValue(FObjBase.IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            // Any member other than the parameter set yields null. The null assigned first
            // satisfies the out parameter on every path.
            infodata = null;
            switch (memid)
            {
                case BLOWINGFIX_PROFILE_OBJ_INTERFACE.GET_PARAMS:
                    {
                        // The whole Param object is serialized, so the JSON field names follow
                        // Param's property names, which is the shape SetValue reads back.
                        string s = JsonConvert.SerializeObject(this.mProfile.Param);
                        infodata = Misc.Converter.StringToBytes(s);
                    }
                    return;
            }
            infodata = null;
        }
        public override void SetValue(FObjBase.IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case BLOWINGFIX_PROFILE_OBJ_INTERFACE.SET_PARAMS:
                    {
                        // A client write is the counterpart of GetValue, and the text is read as
                        // JSON for a BlowingFixProfileParam.
                        string s = Misc.Converter.BytesToString(infodata);
                        var data = JsonConvert.DeserializeObject<BlowingFixProfileParam>(s);
                        // Values are copied into the existing object rather than replaced, so
                        // bindings and subscribers on Param stay attached.
                        PropertiesManager.CopyTo(data, this.mProfile.Param);
                        // Apply runs only after every value has been copied in, so it sees the
                        // complete new set.
                        this.mProfile.Apply();
                    }
                    break;
            }
            return;
        }
        #endregion

        /// <summary>
        /// Any function id other than list, delete and read is ignored with no reply.
        /// </summary>
        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case BLOWINGFIX_PROFILE_OBJ_INTERFACE.CALL_GETLIST:
                    mProfile.GetList((AsyncState, retdata) =>
                    {
                        var connctx = (ConnContext)AsyncState;
                        // retdata is serialized as it comes, whatever type the service hands back.
                        string json = JsonConvert.SerializeObject(retdata);
                        this.CurrObjSys.PushCallFunctionEx(connctx.from, connctx.srcid, ID, connctx.magic, BLOWINGFIX_PROFILE_OBJ_INTERFACE.CALL_GETLIST, Converter.StringToBytes(json));
                    }, new ConnContext(from, srcid, magic));
                    break;
                case BLOWINGFIX_PROFILE_OBJ_INTERFACE.CALL_DEL:
                    {
                        string json = Converter.BytesToString(infodata);
                        // Arguments arrive as JSON strings, so a name is deserialized rather than
                        // read as raw text.
                        var name = JsonConvert.DeserializeObject<string>(json);
                        // Unlike list and read, deletion sends no reply to the caller.
                        this.mProfile.Del(name);
                    }
                    break;
                case BLOWINGFIX_PROFILE_OBJ_INTERFACE.CALL_READ:
                    {
                        string jsonargin = Converter.BytesToString(infodata);
                        var name = JsonConvert.DeserializeObject<string>(jsonargin);
                        // The connection context carries the caller, source id and magic, so the
                        // later reply reaches the client that asked.
                        mProfile.Read(name, (AsyncState, retdata) =>
                        {
                            var connctx = (ConnContext)AsyncState;
                            string json = JsonConvert.SerializeObject(retdata);
                            this.CurrObjSys.PushCallFunctionEx(connctx.from, connctx.srcid, ID, connctx.magic, BLOWINGFIX_PROFILE_OBJ_INTERFACE.CALL_READ, Converter.StringToBytes(json));
                        }, new ConnContext(from, srcid, magic));
                    }
                    break;
            }
        }
    }
}
