/*
 * Exposes an IFeedbackHeat service to remote clients through the FObj message system. Property
 * changes on the service are mapped by name to a push id. GetValue then encodes the current values
 * for that id with the packs from FEEDBACK_OBJ_INTERFACE, and FObjSys.Current.PushObjInfoEx sends
 * the bytes. Client writes arrive in SetValue and client calls arrive in CallFunction; both parse
 * the payload and forward it to the service. The same GetValue serves both client reads and the
 * pushes built here.
 */
using System.Collections.Generic;
using System.Linq;

using FObjBase;
using LANROTEC.FeedbackRenZiJia.IService;

namespace LANROTEC.FeedbackRenZiJia.Server.OBJProxy
{
    using OBJ_INTERFACE;

    /// <summary>
    /// Server-side proxy registered under the FEEDBACK_ID object id; it subscribes to the service's
    /// PropertyChanged in its constructor.
    /// </summary>
    public class FeedbackHeat_OBJProxy : FObj
    {
        /// <summary>
        /// These mark numbers have the same values as the FEEDBACK_OBJ_INTERFACE PUSH and GET ids
        /// of the same items (1, 2, 8, 9, 10), which is why GetValue can use both sets of constants
        /// in one switch.
        /// </summary>
        public const ushort MARKNO_PUSH_PARAMS = 1;
        public const ushort MARKNO_PUSH_STATE = 2;
        public const ushort MARKNO_PUSH_THICKS = 4;
        public const ushort MARKNO_PUSH_HEATS = 5;
        public const ushort MARKNO_PUSH_OFFSETS = 6;
        public const ushort MARKNO_PUSH_PREHEATS = 7;
        public const ushort MARKNO_PUSH_ERROR = 8;
        public const ushort MARKNO_PUSH_CHECKENABLE = 9;
        public const ushort MARKNO_PUSH_ENABLE = 10;

        IFeedbackHeat data;
        public FeedbackHeat_OBJProxy(int objsys_idx, IFeedbackHeat data)
            : base(objsys_idx)
        {
            this.ID = LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE.OBJ_INTERFACE_ID.FEEDBACK_ID;
            this.data = data;
            this.data.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(data_PropertyChanged);
        }

        /// <summary>
        /// Routes a change by property name, and the strings must match exactly what the service
        /// raises, or that change is never pushed. The parameter, state and error groups go to
        /// PollModule.Current.Poll_JustOnce, keyed by this object and the mark number, rather than
        /// being pushed on the spot. The single-property cases below push at once, on the thread
        /// that raised the event.
        /// </summary>
        void data_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Delay"
                || e.PropertyName == "HasCheck"
                || e.PropertyName == "Step")
            {
                PollModule.Current.Poll_JustOnce(() =>
                        {
                            byte[] infodata;
                            // Passes a null connection because the encoding depends only on memid,
                            // not on who asks.
                            GetValue(null, 0, MARKNO_PUSH_PARAMS, out infodata);
                            FObjSys.Current.PushObjInfoEx(this, MARKNO_PUSH_PARAMS, infodata);
                        }, this, MARKNO_PUSH_PARAMS);
            }
            else if (e.PropertyName == "ChannelCnt"
                || e.PropertyName == "NBolts"
                || e.PropertyName == "LastChangedTime"
                || e.PropertyName == "IsConnectedWithPLC")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] infodata;
                    GetValue(null, 0, MARKNO_PUSH_STATE, out infodata);
                    FObjSys.Current.PushObjInfoEx(this, MARKNO_PUSH_STATE, infodata);
                }, this, MARKNO_PUSH_STATE);
            }
            else if (e.PropertyName == "Bads"
                || e.PropertyName == "HasFan"
                || e.PropertyName == "HasElectricity"
                || e.PropertyName == "CheckNo"
                || e.PropertyName == "ErrNo")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] infodata;
                    GetValue(null, 0, MARKNO_PUSH_ERROR, out infodata);
                    FObjSys.Current.PushObjInfoEx(this, MARKNO_PUSH_ERROR, infodata);
                }, this, MARKNO_PUSH_ERROR);
            }
            else if (e.PropertyName == "CheckEnable")
            {
                byte[] infodata;
                GetValue(null, 0, MARKNO_PUSH_CHECKENABLE, out infodata);
                FObjSys.Current.PushObjInfoEx(this, MARKNO_PUSH_CHECKENABLE, infodata);
            }
            else if (e.PropertyName == "IsAuto")
            {
                byte[] infodata;
                GetValue(null, 0, MARKNO_PUSH_ENABLE, out infodata);
                FObjSys.Current.PushObjInfoEx(this, MARKNO_PUSH_ENABLE, infodata);
            }
            else if (e.PropertyName == "HeatsProductName")
            {
                byte[] infodata;
                GetValue(null, 0, FEEDBACK_OBJ_INTERFACE.PUSH_PRODUCTNAME, out infodata);
                FObjSys.Current.PushObjInfoEx(this, FEEDBACK_OBJ_INTERFACE.PUSH_PRODUCTNAME, infodata);
            }
            else if (e.PropertyName == "UndoIdx")
            {
                byte[] infodata;
                GetValue(null, 0, FEEDBACK_OBJ_INTERFACE.PUSH_UNDOIDX, out infodata);
                FObjSys.Current.PushObjInfoEx(this, FEEDBACK_OBJ_INTERFACE.PUSH_UNDOIDX, infodata);
            }
        }

        /// <summary>
        /// Builds the payload for one member id from the service's current values; any id not
        /// listed leaves infodata null.
        /// </summary>
        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            infodata = null;

            switch (memid)
            {
                case MARKNO_PUSH_PARAMS:
                    {
                        FEEDBACK_OBJ_INTERFACE.Pack_Params pk = new FEEDBACK_OBJ_INTERFACE.Pack_Params();
                        pk.delay = data.Delay;
                        pk.hasCheck = data.HasCheck;
                        pk.step = data.Step;
                        pk.HasCheckFilmVelocity = data.HasCheckFilmVelocity;
                        infodata = pk.ToBytes();
                        break;
                    }
                case MARKNO_PUSH_STATE:
                    {
                        FEEDBACK_OBJ_INTERFACE.Pack_Status pk = new FEEDBACK_OBJ_INTERFACE.Pack_Status();
                        pk.channelcnt = data.ChannelCnt;
                        pk.nbolts = data.NBolts;
                        pk.isConnected = data.IsConnectedWithPLC;
                        pk.lastChangedTime = data.LastChangedTime;
                        infodata = pk.ToBytes();
                        break;
                    }
                case MARKNO_PUSH_ERROR:
                    {
                        FEEDBACK_OBJ_INTERFACE.Pack_Error pk = new FEEDBACK_OBJ_INTERFACE.Pack_Error();
                        pk.hasFan = data.HasFan;
                        pk.hasEletric = data.HasElectricity;
                        pk.checkno = data.CheckNo;
                        // Pack_Error sends a null Bads array as count 0.
                        pk.bads = data.Bads;
                        infodata = pk.ToBytes();
                        break;
                    }
                case MARKNO_PUSH_CHECKENABLE:
                    {
                        FEEDBACK_OBJ_INTERFACE.Pack_Enable pk = new FEEDBACK_OBJ_INTERFACE.Pack_Enable();
                        pk.enable = data.CheckEnable;
                        infodata = pk.ToBytes();
                        break;
                    }
                case MARKNO_PUSH_ENABLE:
                    {
                        FEEDBACK_OBJ_INTERFACE.Pack_Enable pk = new FEEDBACK_OBJ_INTERFACE.Pack_Enable();
                        pk.enable = data.IsAuto;
                        infodata = pk.ToBytes();
                        break;
                    }
                case FEEDBACK_OBJ_INTERFACE.PUSH_PRODUCTNAME:
                    {
                        FEEDBACK_OBJ_INTERFACE.Pack_String pk = new FEEDBACK_OBJ_INTERFACE.Pack_String();
                        pk.data = data.HeatsProductName;
                        infodata = pk.ToBytes();
                        break;
                    }
                case FEEDBACK_OBJ_INTERFACE.PUSH_UNDOIDX:
                    {
                        FEEDBACK_OBJ_INTERFACE.Pack_Undo pk = new FEEDBACK_OBJ_INTERFACE.Pack_Undo();
                        pk.undo_idx = data.UndoIdx;
                        infodata = pk.ToBytes();
                        break;
                    }
            }
        }

        /// <summary>
        /// Applies a client write. A payload that fails TryParse is dropped, with no reply and no
        /// change, and any ids other than the three listed are ignored.
        /// </summary>
        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case MARKNO_PUSH_PARAMS:
                    {
                        FEEDBACK_OBJ_INTERFACE.Pack_Params pk = new FEEDBACK_OBJ_INTERFACE.Pack_Params();
                        if (!pk.TryParse(infodata))
                            return;
                        // All four fields are assigned before Apply, so the service has the
                        // complete parameter set when it applies it.
                        data.Step = pk.step;
                        data.Delay = pk.delay;
                        data.HasCheck = pk.hasCheck;
                        data.HasCheckFilmVelocity = pk.HasCheckFilmVelocity;
                        data.Apply();
                        break;
                    }
                case MARKNO_PUSH_CHECKENABLE:
                    {
                        FEEDBACK_OBJ_INTERFACE.Pack_Enable pk = new FEEDBACK_OBJ_INTERFACE.Pack_Enable();
                        if(!pk.TryParse(infodata))
                            return;
                        data.CheckEnable = pk.enable;
                        break;
                    }
                // SET_ENABLE has the value 10, the same as MARKNO_PUSH_ENABLE, and it drives the
                // IsAuto switch.
                case FEEDBACK_OBJ_INTERFACE.SET_ENABLE:
                    {
                        FEEDBACK_OBJ_INTERFACE.Pack_Enable pk = new FEEDBACK_OBJ_INTERFACE.Pack_Enable();
                        if (!pk.TryParse(infodata))
                            return;
                        data.IsAuto = pk.enable;
                        break;
                    }
            }
        }
        /// <summary>
        /// Runs a client call. Save, load and delete each take one Pack_String file name, where a
        /// null or empty name arrives as null; ids not listed are ignored.
        /// </summary>
        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case FEEDBACK_OBJ_INTERFACE.CALL_SAVEHEATS:
                    {
                        FEEDBACK_OBJ_INTERFACE.Pack_String pk = new FEEDBACK_OBJ_INTERFACE.Pack_String();
                        if (!pk.TryParse(infodata))
                            return;
                        data.SaveHeats(pk.data);
                        break;
                    }
                case FEEDBACK_OBJ_INTERFACE.CALL_LOADHEATS:
                    {
                        FEEDBACK_OBJ_INTERFACE.Pack_String pk = new FEEDBACK_OBJ_INTERFACE.Pack_String();
                        if (!pk.TryParse(infodata))
                            return;
                        data.LoadHeatsFile(pk.data);
                        break;
                    }
                case FEEDBACK_OBJ_INTERFACE.CALL_DEL:
                    {
                        FEEDBACK_OBJ_INTERFACE.Pack_String pk = new FEEDBACK_OBJ_INTERFACE.Pack_String();
                        if (!pk.TryParse(infodata))
                            return;
                        data.DelHeatsFile(pk.data);
                        break;
                    }
                case FEEDBACK_OBJ_INTERFACE.CALL_GETLIST:
                    {
                        // The list comes back through a callback. The caller's connection, source
                        // id and magic are therefore stored in a ConnContext and passed as the
                        // async state, and the reply goes out with PushCallFunctionEx addressed to
                        // that caller and tagged CALL_GETLIST.
                        data.GetHeatsFileList(new AsyncCBHandler((asyncState, retdata) =>
                        {
                            ConnContext context = (ConnContext)asyncState;
                            FEEDBACK_OBJ_INTERFACE.Pack_StringList pk = new FEEDBACK_OBJ_INTERFACE.Pack_StringList();
                            pk.list = (List<string>)retdata;
                            base.CurrObjSys.PushCallFunctionEx(context.from, context.srcid, ID, context.magic, FEEDBACK_OBJ_INTERFACE.CALL_GETLIST, pk.ToBytes());
                        }), new ConnContext(from, srcid, magic));
                        break;
                    }
                case FEEDBACK_OBJ_INTERFACE.CALL_UNDO:
                    {
                        // Undo takes no payload, and infodata is not read.
                        data.Undo();
                        break;
                    }
            }
        }
    }
    
}
