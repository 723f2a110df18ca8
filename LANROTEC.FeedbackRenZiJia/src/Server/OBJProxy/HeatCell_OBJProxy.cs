/*
 * Exposes a heat-correction service to remote clients. Members 1 and 2 carry parameters and
 * status. Members 4 to 7 carry the thickness-percent, heat, offset and pre-heat frames. A
 * PropertyChanged handler maps each changed property to its group and queues a poll. The poll
 * rebuilds the packet through GetValue and pushes it, using the mark number as the member ID. Only
 * the parameters are writable. Function calls trigger service operations, and none of them sends a
 * reply.
 */
namespace LANROTEC.FeedbackRenZiJia.Server.OBJProxy
{
    using static FeedbackRenZiJia.OBJ_INTERFACE.HEATCELL_OBJ_INTERFACE;
    using LANROTEC.FeedbackRenZiJia.IService;
    using FObjBase;
    using System;
    using System.ComponentModel;
    using System.Linq;

    ///<summary>
    /// 热修正服务
    ///</summary>
    public class HeatCell_OBJProxy : FObj
    {
        /// <summary>
        /// The wrapped service. It is set once in the constructor and receives every read, write
        /// and call.
        /// </summary>
        IHeatCell data;
        public const ushort MARKNO_PUSH_PARAMS = 1;
        public const ushort MARKNO_PUSH_STATE = 2;
        /// <summary>
        /// There is no mark 3. The numbering 1, 2, 4, 5, 6, 7 lines up with the memid constants
        /// below.
        /// </summary>
        public const ushort MARKNO_PUSH_THICKS = 4;
        public const ushort MARKNO_PUSH_HEATS = 5;
        public const ushort MARKNO_PUSH_OFFSETS = 6;
        public const ushort MARKNO_PUSH_PREHEATS = 7;

        /// <summary>
        /// data is used at once to subscribe, so a null service throws here.
        /// </summary>
        public HeatCell_OBJProxy(Int32 objsys_idx, IHeatCell data)
            : base(objsys_idx)
        {
            // Fixed object ID that clients address; it must match the client side.
            ID = LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE.OBJ_INTERFACE_ID.HEATCELL_ID;//接口对象
            this.data = data;
            this.data.PropertyChanged += new PropertyChangedEventHandler(data_PropertyChanged);
        }

        /// <summary>
        /// Property names are matched as exact strings. Names not listed produce no push.
        /// </summary>
        void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Here the mark numbers double as member IDs (1,2,4,5,6,7 equal memid_params through
            // memid_PREHEATS), so changing either set of constants breaks the pushes.
            if (e.PropertyName == "Kp" || e.PropertyName == "IsAutoONo" || e.PropertyName == "AutoONoKp"
                || e.PropertyName == "CtrlLine" || e.PropertyName == "ThresholdHeatSigma"
                || e.PropertyName == "IsForbidUpDown" || e.PropertyName == "IsBreakUpMode")
            {
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] buf;
                    // The mark constant is passed as the member ID to both GetValue and the push,
                    // so its value must equal memid_params.
                    this.GetValue(null, 0, MARKNO_PUSH_PARAMS, out buf);
                    FObjSys.Current.PushObjInfoEx(this, MARKNO_PUSH_PARAMS, buf);
                }, this, MARKNO_PUSH_PARAMS);
            }
            else if (e.PropertyName == "MaxHeatSigma" || e.PropertyName == "IsInAutoONo")
            {
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] buf;
                    this.GetValue(null, 0, MARKNO_PUSH_STATE, out buf);
                    FObjSys.Current.PushObjInfoEx(this, MARKNO_PUSH_STATE, buf);
                }, this, MARKNO_PUSH_STATE);
            }
            else if (e.PropertyName == "ThickPercents")
            {
                // ThickPercents alone makes up the member 4 packet. Each change resends the whole
                // frame.
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] buf;
                    this.GetValue(null, 0, MARKNO_PUSH_THICKS, out buf);
                    FObjSys.Current.PushObjInfoEx(this, MARKNO_PUSH_THICKS, buf);
                }, this, MARKNO_PUSH_THICKS);
            }
            else if (e.PropertyName == "Heats")
            {
                // Heats is pushed the same way as member 5, rebuilt from the current array when
                // the poll runs.
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] buf;
                    this.GetValue(null, 0, MARKNO_PUSH_HEATS, out buf);
                    FObjSys.Current.PushObjInfoEx(this, MARKNO_PUSH_HEATS, buf);
                }, this, MARKNO_PUSH_HEATS);
            }
            else if (e.PropertyName == "Offsets")
            {
                // The Offsets frame is pushed as member 6.
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] buf;
                    this.GetValue(null, 0, MARKNO_PUSH_OFFSETS, out buf);
                    FObjSys.Current.PushObjInfoEx(this, MARKNO_PUSH_OFFSETS, buf);
                }, this, MARKNO_PUSH_OFFSETS);
            }
            else if (e.PropertyName == "PreHeats")
            {
                // The PreHeats frame is pushed as member 7.
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] buf;
                    this.GetValue(null, 0, MARKNO_PUSH_PREHEATS, out buf);
                    FObjSys.Current.PushObjInfoEx(this, MARKNO_PUSH_PREHEATS, buf);
                }, this, MARKNO_PUSH_PREHEATS);
            }
        }

        /// <summary>
        /// Member IDs for the parameter and status groups. Frames follow at 4 to 7, and 3 is
        /// unused.
        /// </summary>
        const ushort memid_params = 1;
        const ushort memid_status = 2;
        const ushort memid_THICK = 4;
        const ushort memid_HEATS = 5;
        const ushort memid_OFFSETS = 6;
        const ushort memid_PREHEATS = 7;

        /// <summary>
        /// Serves both client reads and the pushes queued in data_PropertyChanged, which call it
        /// with a null connection.
        /// </summary>
        public override void GetValue(IFConn from, UInt32 srcid, UInt16 memid, out byte[] infodata)
        {
            infodata = null;
            switch (memid)
            {
                case memid_params:
                    {//参数
                        // Packet built from current values; an unknown memid leaves infodata null.
                        infodata = new Pack_Params
                        {
                            kp = this.data.Kp,
                            autoONoKp = this.data.AutoONoKp,
                            thresholdHeatSigma = this.data.ThresholdHeatSigma,
                            ctrlLine = this.data.CtrlLine,
                            isAutoONo = this.data.IsAutoONo,
                            isForbidUpDown = this.data.IsForbidUpDown,
                            isBreakUpMode = this.data.IsBreakUpMode,
                        }.ToBytes();
                        break;
                    }
                case memid_status:
                    {
                        // The status packet holds only IsInAutoONo and MaxHeatSigma.
                        infodata = new Pack_Status
                        {
                            isInAutoONo = this.data.IsInAutoONo,
                            maxHeatSigma = this.data.MaxHeatSigma,
                        }.ToBytes();
                        break;
                    }
                case memid_THICK:
                    {
                        // Each array is copied with ToArray, so the packet holds the values taken
                        // at this moment.
                        infodata = new Pack_Frame {
                            frame = this.data.ThickPercents.ToArray()
                        }.ToBytes();
                        break;
                    }
                case memid_HEATS:
                    {
                        // All four frames share the Pack_Frame layout and are told apart only by
                        // member ID.
                        infodata = new Pack_Frame
                        {
                            frame = this.data.Heats.ToArray()
                        }.ToBytes();
                        break;
                    }
                case memid_OFFSETS:
                    {
                        infodata = new Pack_Frame
                        {
                            frame = this.data.Offsets.ToArray()
                        }.ToBytes();
                        break;
                    }
                case memid_PREHEATS:
                    {
                        infodata = new Pack_Frame
                        {
                            frame = this.data.PreHeats.ToArray()
                        }.ToBytes();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        /// <summary>
        /// Only memid_params is writable. Status and frame members fall to default and change
        /// nothing.
        /// </summary>
        public override void SetValue(IFConn from, UInt32 srcid, UInt16 memid, byte[] infodata)
        {
            switch (memid)
            {
                case memid_params:
                    {
                        Pack_Params pk = new Pack_Params();
                        // A packet that fails to parse is ignored and no field changes.
                        if (!pk.TryParse(infodata))
                        {
                            return;
                        }
                        // Fields are assigned in a different order from GetValue. This has no
                        // effect on Apply, which runs after all of them.
                        this.data.Kp = pk.kp;
                        this.data.IsAutoONo = pk.isAutoONo;
                        this.data.AutoONoKp = pk.autoONoKp;
                        this.data.ThresholdHeatSigma = pk.thresholdHeatSigma;
                        this.data.IsForbidUpDown = pk.isForbidUpDown;
                        this.data.IsBreakUpMode = pk.isBreakUpMode;
                        this.data.CtrlLine = pk.ctrlLine;
                        // Apply is called once, after all the parameters are set.
                        this.data.Apply();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Function IDs 7 and 8 have no case here and fall to default.
        /// </summary>
        const ushort funcid_HeatApply = 1;
        const ushort funcid_Calc = 2;
        const ushort funcid_ModifyHeatOffset = 3;//修正热轮廓偏移
        const ushort funcid_ModifyBase = 4;//修正热轮廓基准
        const ushort funcid_ClearOffsets = 5;
        const ushort funcid_ClearPreHeats = 6;
        const ushort funcid_CallSmooth = 9;

        /// <summary>
        /// magic and srcid are not used, since no function here pushes a reply.
        /// </summary>
        public override void CallFunction(IFConn from, UInt32 srcid, UInt32 magic, UInt16 funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case funcid_HeatApply:
                    {
                        // Takes no request data, so infodata is not parsed.
                        this.data.HeatApply();
                        break;
                    }
                case funcid_Calc:
                    {
                        // The funcid_Calc request is forwarded to the service's Cal method.
                        this.data.Cal();
                        break;
                    }
                case funcid_ModifyHeatOffset:
                    {
                        Pack_ModifyHeatOffset pk = new Pack_ModifyHeatOffset();
                        if (!pk.TryParse(infodata))
                        {
                            return;
                        }
                        // The index is passed on unchecked in this method, together with the
                        // offset value.
                        this.data.ModifyOffset(pk.index,pk.heatoffset);
                        break;
                    }
                case funcid_ModifyBase:
                    {
                        Pack_ModifyBase pk = new Pack_ModifyBase();
                        if (!pk.TryParse(infodata))
                        {
                            return;
                        }
                        // The single change value from the request is forwarded to ModifyBase.
                        this.data.ModifyBase(pk.change);
                        break;
                    }
                case funcid_ClearOffsets:
                    {
                        // Clears the offsets without reading infodata. Any resulting Offsets
                        // change is pushed through the handler above.
                        this.data.ClearOffsets();
                        break;
                    }
                case funcid_ClearPreHeats:
                    {
                        // Clears the pre-heats. Any resulting PreHeats change is pushed the same
                        // way.
                        this.data.ClearPreHeats();
                        break;
                    }
                case funcid_CallSmooth:
                    {
                        Pack_CallSmoothRequest pk = new Pack_CallSmoothRequest();
                        if (!pk.TryParse(infodata))
                        {
                            return;
                        }
                        // The threshold from the request is stored before Smooth runs, so the
                        // smoothing uses it and it stays as the new setting.
                        this.data.ThresholdHeatSigma = pk.thresholdHeatSigma;
                        this.data.Smooth();
                        break;
                    }
                default:
                    {
                        // An unknown function ID is ignored silently.
                        break;
                    }
            }
        }
    }
}
