/*
 * Exposes a heat-buffer service to remote clients as an object with a fixed ID. Client reads of
 * members 1, 2, 12 and 13 turn groups of the service's properties into packets. Writes to member 1
 * set the parameters and apply them. Calls 12 to 14 pass requests to the service and push each
 * asynchronous result back to the caller. The constructor subscribes to PropertyChanged, and each
 * change rebuilds its group's packet through GetValue and pushes it. GetValue therefore serves
 * both client reads and change pushes.
 */
namespace LANROTEC.FeedbackRenZiJia.Server.OBJProxy
{
    using static FeedbackRenZiJia.OBJ_INTERFACE.HEATBUF_OBJ_INTERFACE;
    using LANROTEC.FeedbackRenZiJia.Common;
    using LANROTEC.FeedbackRenZiJia.IService;
    using FObjBase;
    using System;
    using System.ComponentModel;

    ///<summary>
    /// 热轮廓缓冲服务
    ///</summary>
    public class HeatBuf_OBJProxy : FObj
    {
        /// <summary>
        /// The wrapped service. It is set once in the constructor, and every read, write and call
        /// is forwarded to it.
        /// </summary>
        IHeatBuf data;
        /// <summary>
        /// Mark numbers only key the poll requests. They differ from member IDs: the bookmark
        /// packet is queued under mark 3 but pushed as member 12.
        /// </summary>
        public const ushort MARKNO_PUSH_PARAMS = 1;
        public const ushort MARKNO_PUSH_STATE = 2;
        public const ushort MARKNO_PUSH_BM = 3;
        public const ushort MARKNO_PUSH_ISSTABLES = 4;

        /// <summary>
        /// The constructor dereferences data at once, so a null service throws here.
        /// </summary>
        public HeatBuf_OBJProxy(Int32 objsys_idx, IHeatBuf data)
            : base(objsys_idx)
        {
            // Fixed object ID that clients address; it must stay unique and match the client side.
            ID = LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE.OBJ_INTERFACE_ID.HEATBUF_ID;//接口对象
            this.data = data;
            // From this point, every property change on the service is routed to
            // data_PropertyChanged.
            this.data.PropertyChanged += new PropertyChangedEventHandler(data_PropertyChanged);
        }

        /// <summary>
        /// Names are compared as exact strings. A renamed service property, or one not listed,
        /// falls through every branch and is never pushed.
        /// </summary>
        void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are grouped by the packet that carries them; a new property must be
            // added both here and to the matching pack, or clients never receive its changes.
            if (e.PropertyName == "HeatEffectCurve" || e.PropertyName == "StableRange" || e.PropertyName=="StableRange0" || e.PropertyName == "ThresholdR" || e.PropertyName == "ThresholdMaxMin"
                || e.PropertyName == "ThresholdSigmaMax" || e.PropertyName == "IsUsedLocalKp" || e.PropertyName == "LocalKp")
            {
                // Each push runs through Poll_JustOnce keyed by this object and a mark number, so
                // each group has its own mark and the packet is built when the poll runs, reading
                // current values.
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] buf;
                    // GetValue does not use its from and srcid arguments, so null and 0 are enough
                    // to build the packet.
                    this.GetValue(null, 0, memid_params, out buf);
                    // The push carries the member ID, not the mark, so clients receive it as
                    // member 1, the same as a read of memid_params.
                    FObjSys.Current.PushObjInfoEx(this, memid_params, buf);
                }, this, MARKNO_PUSH_PARAMS);
            }
            else if (e.PropertyName == "Delay" || e.PropertyName == "IsIntoAutoONo" || e.PropertyName == "AutoONoResult"
                || e.PropertyName == "BestOrgBoltNo" || e.PropertyName == "BestKp" || e.PropertyName == "MaxR"
                || e.PropertyName == "MaxMin" || e.PropertyName == "Stability" || e.PropertyName == "CurrR" || e.PropertyName == "Curr2Sigma"
                || e.PropertyName == "CurrBreakUp" || e.PropertyName == "CurrTime" || e.PropertyName == "CurrDirection")
            {
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] buf;
                    this.GetValue(null, 0, memid_status, out buf);
                    FObjSys.Current.PushObjInfoEx(this, memid_status, buf);
                }, this, MARKNO_PUSH_STATE);
            }
            else if (e.PropertyName == "FirstBM" || e.PropertyName == "LastBM")
            {
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] buf;
                    // FirstBM and LastBM share one packet, so a change to either sends both
                    // values.
                    this.GetValue(null, 0, memid_bookmark, out buf);
                    FObjSys.Current.PushObjInfoEx(this, memid_bookmark, buf);
                }, this, MARKNO_PUSH_BM);
            }
            else if (e.PropertyName == "BoltIsStable")
            {
                PollModule.Current.Poll_JustOnce(delegate()
                {
                    byte[] buf;
                    // The whole BoltIsStable value goes out with each change, not only the entries
                    // that changed.
                    this.GetValue(null, 0, memid_isstables, out buf);
                    FObjSys.Current.PushObjInfoEx(this, memid_isstables, buf);
                }, this, MARKNO_PUSH_ISSTABLES);
            }
        }

        /// <summary>
        /// Member IDs 1 and 2 carry the parameter and status groups. Only memid_params is writable.
        /// </summary>
        const ushort memid_params = 1;
        const ushort memid_status = 2;
        /// <summary>
        /// Member IDs are part of the wire protocol and must match the client.
        /// </summary>
        const ushort memid_bookmark = 12;
        /// <summary>
        /// The stability flags member has no SetValue case, so clients can only read it or receive
        /// pushes.
        /// </summary>
        const ushort memid_isstables = 13;

        /// <summary>
        /// The same method answers client reads and builds the packets pushed on property changes.
        /// </summary>
        public override void GetValue(IFConn from, UInt32 srcid, UInt16 memid, out byte[] infodata)
        {
            infodata = null;
            switch (memid)
            {
                case memid_params:
                    {
                        // Packet built from current values; an unknown memid leaves infodata null.
                        infodata = new Pack_Params
                        {
                            HeatEffectCurve = this.data.HeatEffectCurve,
                            StableRange = this.data.StableRange,
                            StableRange0 = this.data.StableRange0,
                            ThresholdR = this.data.ThresholdR,
                            ThresholdMaxMin = this.data.ThresholdMaxMin,
                            ThresholdSigmaMax = this.data.ThresholdSigmaMax,
							IsUsedLocalKp = this.data.IsUsedLocalKp,
							LocalKp = this.data.LocalKp
                        }.ToBytes();
                        break;
                    }
                case memid_status:
                    {
                        // Thirteen status values go into one packet, so a change to any listed
                        // status property resends all of them.
                        infodata = new Pack_Status
                        {
                            Delay = this.data.Delay,
                            IsIntoAutoONo = this.data.IsIntoAutoONo,
                            AutoONoResult = this.data.AutoONoResult,
                            BestOrgBoltNo = this.data.BestOrgBoltNo,
                            BestKp = this.data.BestKp,
                            MaxR = this.data.MaxR,
                            MaxMin = this.data.MaxMin,
                            Stability = this.data.Stability,
                            CurrR = this.data.CurrR,
                            Curr2Sigma = this.data.Curr2Sigma,
                            CurrBreakUp = this.data.CurrBreakUp,
                            CurrTime = this.data.CurrTime,
                            CurrDirection = this.data.CurrDirection
                        }.ToBytes();
                        break;
                    }
                case memid_bookmark:
                    {
                        // The bookmark pair is written into the packet's firstbm and lastbm
                        // fields.
                        infodata = new Pack_BM
                        {
                            firstbm = this.data.FirstBM,
                            lastbm = this.data.LastBM
                        }.ToBytes();
                    }
                    break;
                case memid_isstables:
                    {
                        infodata = new Pack_IsStables
                        {
                            isStables = this.data.BoltIsStable
                        }.ToBytes();
                    }
                    break;
                default:
                    {
                        break;
                    }
            }
        }
        /// <summary>
        /// Only memid_params is accepted. Writes to status, bookmark or stability members fall to
        /// default and change nothing.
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
                        // Fields are copied from the packet one by one into the service, in the
                        // same grouping that GetValue reads.
                        this.data.HeatEffectCurve = pk.HeatEffectCurve;
                        this.data.StableRange = pk.StableRange;
                        this.data.StableRange0 = pk.StableRange0;
                        this.data.ThresholdR = pk.ThresholdR;
                        this.data.ThresholdMaxMin = pk.ThresholdMaxMin;
                        this.data.ThresholdSigmaMax = pk.ThresholdSigmaMax;
						this.data.IsUsedLocalKp = pk.IsUsedLocalKp;
						this.data.LocalKp = pk.LocalKp;
                        // Apply is called only after all fields are assigned, so it sees the whole
                        // new parameter set.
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
        /// Function IDs are a separate space from member IDs: 12 is both memid_bookmark and
        /// funcid_GetHeatsData without clashing.
        /// </summary>
        const ushort funcid_GetHeatsData = 12;
        const ushort funcid_ClearBoltHeat = 13;
        const ushort funcid_GetBoltHeatRecord = 14;

        /// <summary>
        /// The magic value is not used here. It is only carried through ConnContext into the reply.
        /// </summary>
        public override void CallFunction(IFConn from, UInt32 srcid, UInt32 magic, UInt16 funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case funcid_GetHeatsData:
                    {
                        // The request packet carries the bookmark whose heat data is wanted.
                        Pack_GetHeatsDataRequest pk = new Pack_GetHeatsDataRequest();
                        if (!pk.TryParse(infodata))
                        {
                            return;
                        }
                        // The reply is asynchronous; the caller's connection, source and magic
                        // travel in ConnContext so the answer reaches the right request. A null
                        // result is sent as a null body.
                        this.data.GetHeatsData(pk.bookmark, delegate(object AsyncState, object retdata)
                        {
                            // The cast relies on the ConnContext passed as AsyncState when the
                            // request was made.
                            ConnContext ctx = (ConnContext)AsyncState;
                            LanrotecData_FeedbackHeat ret = (LanrotecData_FeedbackHeat)retdata;
                            // The reply goes out through CurrObjSys under funcid_GetHeatsData with
                            // the caller's magic, so the client can match it to its request.
                            this.CurrObjSys.PushCallFunctionEx(ctx.from, ctx.srcid, this.ID, ctx.magic, funcid_GetHeatsData, null == ret ? null : ret.ToBytes());
                        }, new ConnContext(from, srcid, magic));
                        break;
                    }
                case funcid_ClearBoltHeat:
                    {
                        // No reply is pushed for this call.
                        this.data.ClearBoltHeat();
                        break;
                    }
                case funcid_GetBoltHeatRecord:
                    {
                        // The request packet carries the bolt number, pk.no, whose heat record is
                        // wanted.
                        Pack_GetBoltHeatRecordRequest pk = new Pack_GetBoltHeatRecordRequest();
                        if (!pk.TryParse(infodata))
                        {
                            return;
                        }
                        this.data.GetBoltHeatRecord(pk.no, delegate(object AsyncState, object retdata)
                        {
                            ConnContext ctx = (ConnContext)AsyncState;
                            LanrotecData_BoltHeatRecord ret = (LanrotecData_BoltHeatRecord)retdata;
                            // A null record is sent as a null body, the same way as for
                            // GetHeatsData.
                            this.CurrObjSys.PushCallFunctionEx(ctx.from, ctx.srcid, this.ID, ctx.magic, funcid_GetBoltHeatRecord, null == ret ? null : ret.ToBytes());
                        }, new ConnContext(from, srcid, magic));
                        break;
                    }
                default:
                    {
                        // An unknown function ID is ignored and no reply is pushed.
                        break;
                    }
            }
        }
    }
}
