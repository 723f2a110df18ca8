/*
 * Client proxy for a remote profile service: it mirrors the server's PARAM member in one
 * BlowingFixProfileParam and forwards list, read and delete requests. Values travel as JSON text
 * converted to bytes through Converter. On connect it fetches PARAM and configures sensing, and
 * both fetched values and pushed info go through PushGetValue. Replies to GetList and Read come
 * back through PushCallFunction, which decodes the JSON and calls the caller's callback with
 * AsyncState.
 */
using System;
using System.Collections.Generic;
using Misc;
using LANROTEC.Thick.Blowing.Common;
using Newtonsoft.Json;
using LANROTEC.Thick.Blowing.IService;
using FObjBase;

namespace LANROTEC.Thick.Blowing.Client
{
    public class BlowingFixProfileServiceClient : FObjBase.FObj, IService.IBlowingFixProfileService
    {
        /// <summary>
        /// Set only by ConnectNotify and null until then.
        /// </summary>
        private IFConn mConn;
        /// <summary>
        /// The parameterless constructor uses BFPROFILE_ID, and the other constructor takes the
        /// server object id from the caller.
        /// </summary>
        private uint mServerID;

        /// <summary>
        /// Never reassigned, so the instance returned by Param stays the same across server
        /// updates.
        /// </summary>
        private BlowingFixProfileParam param = new BlowingFixProfileParam();

        public BlowingFixProfileServiceClient()
        {
            mServerID = OBJ_INTERFACE.OBJ_INTERFACE_ID.BFPROFILE_ID;
        }
		
		public BlowingFixProfileServiceClient(uint id)
        {
            this.mServerID = id;
        }

        public BlowingFixProfileParam Param { get => param;}

        /// <summary>
        /// Sends the whole local Param as JSON, so edit Param first and then call Apply.
        /// </summary>
        public void Apply()
        {
            string str = JsonConvert.SerializeObject(Param);
            CurrObjSys.SetValueEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWINGFIX_PROFILE_OBJ_INTERFACE.OBJ_ID.PARAM, Converter.StringToBytes(str));
        }

        public void GetList(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWINGFIX_PROFILE_OBJ_INTERFACE.FUNC_LIST.GETLIST, null, AsyncDelegate, AsyncState);
        }
        /// <summary>
        /// JSON-serializing a string wraps it in quotes, so abc travels as "abc". No callback is
        /// passed, and DEL replies are not handled.
        /// </summary>
        public void Del(string productname)
        {
            string str = JsonConvert.SerializeObject(productname);
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWINGFIX_PROFILE_OBJ_INTERFACE.FUNC_LIST.DEL, Converter.StringToBytes(str));
        }
        public void Read(string productname, AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            string str = JsonConvert.SerializeObject(productname);
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWINGFIX_PROFILE_OBJ_INTERFACE.FUNC_LIST.READ, Converter.StringToBytes(str), AsyncDelegate, AsyncState);
        }

        public override void Dispose()
        {
            CurrObjSys.ObjRemove(this, mConn);
        }
        public override void ConnectNotify(IFConn from)
        {
            mConn = from;

            if (from.IsConnected)
            {
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWINGFIX_PROFILE_OBJ_INTERFACE.OBJ_ID.PARAM);
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.SC_AUTO);
            }
        }
        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch ((OBJ_INTERFACE.BLOWINGFIX_PROFILE_OBJ_INTERFACE.OBJ_ID)memid)
            {
                case OBJ_INTERFACE.BLOWINGFIX_PROFILE_OBJ_INTERFACE.OBJ_ID.PARAM:
                    string str1 = Converter.BytesToString(infodata);
                    var p1 = JsonConvert.DeserializeObject<BlowingFixProfileParam>(str1);
                    // Copies into the existing Param instead of replacing it.
                    PropertiesManager.CopyTo(p1, Param);
                    break;
            }
        }

        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            // Info ids are treated as member ids, so a pushed PARAM updates Param the same way a
            // fetched one does.
            PushGetValue(from, srcid, infoid, infodata);
        }
        /// <summary>
        /// Only GETLIST and READ are dispatched. For those two, AsyncDelegate must be a non-null
        /// AsyncCBHandler, because it is cast and invoked directly.
        /// </summary>
        public override void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object AsyncDelegate, object AsyncState)
        {
            switch ((OBJ_INTERFACE.BLOWINGFIX_PROFILE_OBJ_INTERFACE.FUNC_LIST)funcid)
            {
                case OBJ_INTERFACE.BLOWINGFIX_PROFILE_OBJ_INTERFACE.FUNC_LIST.GETLIST:
                    string str = Converter.BytesToString(retdata);
                    // The reply is a JSON array of strings, passed to the callback as a List of
                    // string.
                    var list = JsonConvert.DeserializeObject<List<string>>(str);
                    (AsyncDelegate as AsyncCBHandler)(AsyncState, list);
                    break;
                case OBJ_INTERFACE.BLOWINGFIX_PROFILE_OBJ_INTERFACE.FUNC_LIST.READ:
                    string str1 = Converter.BytesToString(retdata);
                    var param = JsonConvert.DeserializeObject<BlowingFixProfileParam>(str1);
                    (AsyncDelegate as AsyncCBHandler)(AsyncState, param);
                    break;
            }
        }
    }
}
