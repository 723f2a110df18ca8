/*
 * Relays a record buffer to remote clients over the object system, with JSON as the wire format in
 * both directions. The constructor subscribes to the buffer's two events and turns each change
 * into a push to clients. SetValue and GetValue write and read buffer properties as one
 * name-to-value dictionary. CallFunction decodes record requests and passes a callback to
 * GetRecord, which serializes the response and addresses it to the caller. With Buffer as the
 * source, that callback runs synchronously, so the reply is pushed before CallFunction returns.
 */
using System.Collections.Generic;
using System.ComponentModel;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;
using LANROTEC.OBJComponents.OBJ_INTERFACE;
using FObjBase;
using Misc;
using Newtonsoft.Json;

namespace LANROTEC.OBJComponents.Server.OBJProxy
{
    /// <summary>
    /// Exposes an IBuffer to remote clients as JSON. Pushes with info 1 carry buffer changes, and
    /// pushes with info 0 carry property values.
    /// </summary>
    public class Buffer_OBJProxy<T> : FObj
    {
        private IBuffer<T> buffer;

        public Buffer_OBJProxy(int objsys_idx, uint id, IBuffer<T> buffer)
            : base(objsys_idx)
        {
            // The ID is set before the events are hooked up, because every push below names this
            // object as its sender.
            this.ID = id;
            this.buffer = buffer;
            // From here on, every buffer change is pushed, including the reset caused by
            // CALL_RESET.
            buffer.BufferChanged += Buffer_BufferChanged;
            buffer.PropertyChanged += Buffer_PropertyChanged;
        }

        private void Buffer_BufferChanged(object sender, NotifyBufferChangedEventArgs<T> e)
        {
            //通知OBJ
            string strData = JsonConvert.SerializeObject(e);
            // The whole event args are serialized. With Buffer, StartingIndex holds the newest ID
            // for Add and the target ID for Replace and Remove, and Items is absent for Reset.
            this.CurrObjSys.PushObjInfoEx(this, BUFFER_OBJ_INTERFACE.PUSH_BUFFERCHANGED, Converter.StringToBytes(strData));
        }

        void Buffer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //通知OBJ
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // One property per push, in the same name/value shape that GetValue memid 0 returns.
            dic.Add(e.PropertyName, PropertiesManager.GetValue(buffer, e.PropertyName));
            string strData = JsonConvert.SerializeObject(dic);
            this.CurrObjSys.PushObjInfoEx(this, BUFFER_OBJ_INTERFACE.PUSH_PARAMS, Converter.StringToBytes(strData));
        }

        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                // Unknown memids are ignored and produce no reply.
                default: infodata = null; break;
                case BUFFER_OBJ_INTERFACE.SET_PARAMS:
                    string strInfo = Converter.BytesToString(infodata);
                    // Values deserialized as object come back as Newtonsoft types, such as long
                    // for whole numbers, not as the property's own type. That is why they go
                    // through the JSON setter.
                    Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(strInfo);
                    foreach (var kv in dic)
                    {
                        // Each JSON value is applied to the buffer property of the same name.
                        PropertiesManager_JSON.SetValue(buffer, kv.Key, kv.Value);
                    }
                    break;
            }
        }

        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                // An unknown memid returns null data.
                default: infodata = null; break;
                case BUFFER_OBJ_INTERFACE.GET_PARAMS:
                    // A snapshot of every property of the buffer.
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    IEnumerable<string> names = PropertiesManager.GetAllPropertyNames(buffer);
                    foreach (string name in names)
                    {
                        dic.Add(name, PropertiesManager.GetValue(buffer, name));
                    }
                    string strData = JsonConvert.SerializeObject(dic);
                    infodata = Converter.StringToBytes(strData);
                    break;
            }
        }

        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            // Any other funcid is ignored, and the caller gets no reply.
            switch (funcid)
            {
                case BUFFER_OBJ_INTERFACE.CALL_GETRECORD:
                    string str = Converter.BytesToString(infodata);
                    // With Buffer, a negative count, an empty buffer or a range outside the stored
                    // IDs comes back as LastID 0 with null Items. Otherwise the range is clipped
                    // to the stored records.
                    OBJ_INTERFACE.BUFFER_OBJ_INTERFACE.Pack_GetRecordRequest Pack_GetRecordRequest = JsonConvert.DeserializeObject<OBJ_INTERFACE.BUFFER_OBJ_INTERFACE.Pack_GetRecordRequest>(str);
                    // Reads records ending at last_id. The reply is routed through
                    // ConnContext, so it reaches the requesting connection with its magic and
                    // funcid.
                    buffer.GetRecord(Pack_GetRecordRequest.last_id, Pack_GetRecordRequest.count, (asyncContext, retData) =>
                        {
                            // The context object carries the caller's connection, srcid and magic
                            // through GetRecord. funcid is captured from the enclosing call, so
                            // the reply echoes the request's funcid.
                            ConnContext cc = asyncContext as ConnContext;
                            GetRecordReponse<T> buf = retData as GetRecordReponse<T>;
                            string strresp = JsonConvert.SerializeObject(buf);
                            // The reply goes only to the requesting connection and srcid, unlike
                            // the broadcast pushes above.
                            this.CurrObjSys.PushCallFunctionEx(cc.from, cc.srcid, this.ID, cc.magic, funcid, Converter.StringToBytes(strresp));
                        }, new ConnContext(from, srcid, magic));
                    break;
                case BUFFER_OBJ_INTERFACE.CALL_GETRECORD_NEWEST:
                    string strnew = Converter.BytesToString(infodata);
                    // The request carries only count, and the range ends at the buffer's NewestID.
                    OBJ_INTERFACE.BUFFER_OBJ_INTERFACE.Pack_GetRecordNewestRequest Pack_GetRecordNewestRequest = JsonConvert.DeserializeObject<OBJ_INTERFACE.BUFFER_OBJ_INTERFACE.Pack_GetRecordNewestRequest>(strnew);
                    // Reads the newest count records, with the same reply routing.
                    buffer.GetRecord(Pack_GetRecordNewestRequest.count, (asyncContext, retData) =>
                    {
                        ConnContext cc = asyncContext as ConnContext;
                        GetRecordReponse<T> buf = retData as GetRecordReponse<T>;
                        string strresp = JsonConvert.SerializeObject(buf);
                        this.CurrObjSys.PushCallFunctionEx(cc.from, cc.srcid, this.ID, cc.magic, funcid, Converter.StringToBytes(strresp));
                    }, new ConnContext(from, srcid, magic));
                    break;
                case BUFFER_OBJ_INTERFACE.CALL_RESET:
                    // Reset sends no reply. Clients learn of the reset through the pushed
                    // BufferChanged event.
                    buffer.Reset();
                    break;
            }
        }
    }
}
