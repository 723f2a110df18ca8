/*
 * Mirrors a remote record buffer of T over an FObjBase connection. Property values and change
 * events come in through PushGetValue and PushInfo, and local property changes go back out as JSON
 * through CurrObjSys.SetValueEx. ConnectNotify must run before any call is sent, because it stores
 * the connection that every call uses; when connected, it also asks for the current properties and
 * subscribes to pushes. The GetRecord overloads send record reads, and PushCallFunction decodes
 * their replies. The isIgnore flag links the inbound and outbound property paths so that server
 * values are not sent back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FObjBase;
using Misc;
using System.ComponentModel;
using Newtonsoft.Json;
using LANROTEC.OBJComponents.Common;
using static LANROTEC.OBJComponents.OBJ_INTERFACE.BUFFER_OBJ_INTERFACE;
using LANROTEC.OBJComponents.IService;

namespace LANROTEC.OBJComponents.Client
{
    public class BufferServiceClient<T> : FObj, IBuffer<T>
    {
        /// <summary>
        /// Set by ConnectNotify and null until then; passed to every call made to the server
        /// object.
        /// </summary>
        private IFConn mConn;
        private uint mServerID;

        int _NewestID = 0;
        public int NewestID
        {
            get { return _NewestID; }
            // Nothing in this class assigns it directly; server values reach it through
            // PropertiesManager_JSON.SetValue in PushGetValue.
            private set
            {
                if (_NewestID == value)
                    return;

                _NewestID = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("NewestID"));
            }
        }
        int _Count = 0;
        public int Count
        {
            get { return _Count; }
            private set
            {
                if (_Count == value)
                    return;

                _Count = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            }
        }
        /// <summary>
        /// Defaults to 1000 until the server's value is applied; a local set raises
        /// PropertyChanged, which the constructor's handler turns into a write to the server.
        /// </summary>
        int _Capacity = 1000;
        public int Capacity
        {
            get { return _Capacity; }
            set
            {
                if (_Capacity == value)
                    return;

                _Capacity = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Capacity"));
            }
        }

        public event NotifyBufferChangedEventHandler<T> BufferChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Subscribing to its own event sends every property change to
        /// BufferServiceClient_PropertyChanged; isIgnore filters out the changes caused by server
        /// pushes.
        /// </summary>
        public BufferServiceClient(uint serverid)
        {
            this.mServerID = serverid;

            PropertyChanged += BufferServiceClient_PropertyChanged;
        }

        bool isIgnore = false;
        /// <summary>
        /// Sends one changed property as a single-entry JSON dictionary, for example Capacity set
        /// to 500 gives a dictionary holding Capacity mapped to 500, packed as bytes for the
        /// Property member.
        /// </summary>
        private void BufferServiceClient_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (isIgnore) return;

            Dictionary<string, object> dict = new System.Collections.Generic.Dictionary<string, object>();
            dict.Add(e.PropertyName, PropertiesManager.GetValue(sender, e.PropertyName));

            string str = JsonConvert.SerializeObject(dict);
            base.CurrObjSys.SetValueEx(mConn, mServerID, this.ID, (ushort)MEMBER_ID.Property, Misc.Converter.StringToBytes(str));
        }

        public override void Dispose()
        {
            base.CurrObjSys.ObjRemove(this, this.mConn);
        }

        public override void ConnectNotify(IFConn from)
        {
            this.mConn = from;
            // When the connection is down, only the connection is stored: nothing is requested and
            // no IsConnected notice is raised.
            if (from.IsConnected)
            {
                base.CurrObjSys.GetValueEx(mConn, mServerID, this.ID, (ushort)MEMBER_ID.Property);

                // uint.MaxValue passes a mask with all 32 bits set.
                base.CurrObjSys.SenseConfigEx(mConn, mServerID, this.ID, uint.MaxValue, SENSE_CONFIG.None);

                // Raised after both requests are issued; the args carry only the IsConnected
                // action and no records.
                if (BufferChanged != null)
                    BufferChanged(this, new NotifyBufferChangedEventArgs<T> { Action = NotifyBufferChangedAction.IsConnected });
            }
        }

        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch ((MEMBER_ID)memid)
            {
                case MEMBER_ID.Property:
                    string str = Misc.Converter.BytesToString(infodata);
                    var dict = JsonConvert.DeserializeObject<Dictionary<string, Object>>(str);
                    // The flag brackets the loop so each value applied by
                    // PropertiesManager_JSON.SetValue still raises PropertyChanged but is not
                    // written back to the server.
                    isIgnore = true;
                    foreach (var kv in dict)
                    {
                        PropertiesManager_JSON.SetValue(this, kv.Key, kv.Value);
                    }
                    isIgnore = false;
                    break;
            }
        }
        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            switch ((PUSH_INFOID)infoid)
            {
                case PUSH_INFOID.Property:
                    // infoid is passed on as the member ID, so PushGetValue applies the payload
                    // only if that number equals MEMBER_ID.Property.
                    PushGetValue(from, srcid, infoid, infodata);
                    break;
                case PUSH_INFOID.Changed:
                    string str = Misc.Converter.BytesToString(infodata);
                    // The payload is a whole NotifyBufferChangedEventArgs<T> in JSON, raised to
                    // listeners as decoded.
                    var args = JsonConvert.DeserializeObject<NotifyBufferChangedEventArgs<T>>(str);
                    if (BufferChanged != null)
                        BufferChanged(this, args);
                    break;
            }
        }

        public override void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object AsyncDelegate, object AsyncState)
        {
            switch ((FUNC_ID)funcid)
            {
                // Both record replies decode to GetRecordReponse<T>. AsyncDelegate is cast to
                // AsyncCBHandler and called with AsyncState and that response, so a delegate of
                // another type makes the cast throw.
                case FUNC_ID.GetRecord:
                    {
                        string str = Misc.Converter.BytesToString(retdata);
                        var ret = JsonConvert.DeserializeObject<GetRecordReponse<T>>(str);
                        ((AsyncCBHandler)AsyncDelegate)(AsyncState, ret);
                    }
                    break;
                case FUNC_ID.GetRecordNewest:
                    {
                        string str = Misc.Converter.BytesToString(retdata);
                        var ret = JsonConvert.DeserializeObject<GetRecordReponse<T>>(str);
                        ((AsyncCBHandler)AsyncDelegate)(AsyncState, ret);
                    }
                    break;
            }
        }

        public void Reset()
        {
            // Sent with no payload and no callback; PushCallFunction has no case for Reset.
            base.CurrObjSys.CallFunctionEx(mConn, this.mServerID, this.ID, (ushort)FUNC_ID.Reset, null);
        }
        /// <summary>
        /// Packs last_id and count into a Pack_GetRecordRequest as JSON; PushCallFunction decodes
        /// the reply in its FUNC_ID.GetRecord case.
        /// </summary>
        public void GetRecord(int last_id, int count, AsyncCBHandler asyncCB, object asyncContext)
        {
            Pack_GetRecordRequest request = new Pack_GetRecordRequest()
            {
                last_id = last_id,
                count = count,
            };

            string str = JsonConvert.SerializeObject(request);

            base.CurrObjSys.CallFunctionEx(mConn, this.mServerID, this.ID, (ushort)FUNC_ID.GetRecord,
                Misc.Converter.StringToBytes(str), asyncCB, asyncContext);
        }

        /// <summary>
        /// Sends only count, with no starting ID, under FUNC_ID.GetRecordNewest; the reply is
        /// decoded the same way as GetRecord.
        /// </summary>
        public void GetRecord(int count, AsyncCBHandler asyncCB, object asyncContext)
        {
            Pack_GetRecordNewestRequest request = new Pack_GetRecordNewestRequest()
            {
                count = count,
            };

            string str = JsonConvert.SerializeObject(request);

            base.CurrObjSys.CallFunctionEx(mConn, this.mServerID, this.ID, (ushort)FUNC_ID.GetRecordNewest,
                Misc.Converter.StringToBytes(str), asyncCB, asyncContext);
        }

        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            // Copying the handler first means an unsubscribe between the null check and the call
            // cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
    }
}
