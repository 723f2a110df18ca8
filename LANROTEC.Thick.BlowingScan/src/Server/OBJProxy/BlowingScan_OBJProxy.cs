/*
 * Subscribes in its constructor to the scan service's PropertyChanged and DataEvent, and turns
 * both into pushes to clients. A change to any of the six settings schedules a full Pack_Params
 * push, and a change to FirstBM or LastBM schedules a Pack_BM push. Each of these goes through
 * Poll_JustOnce under this object and its own mark number. Rotation frames go out as they arrive,
 * serialized by RenZiJiaDataEventArgs.ToBytes. Client reads are served by GetValue, and writes by
 * SetValue, which parses six ints, assigns them and then calls Apply. CALL_GETBUF forwards to the
 * service's asynchronous GetBufList and answers later from its callback.
 */
using System.ComponentModel;
using System.Linq;
using FObjBase;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.BlowingScan.OBJ_INTERFACE;

namespace LANROTEC.Thick.BlowingScan.Server.OBJProxy
{
    /// <summary>
    /// Publishes the scanner's settings, buffer positions and per-rotation frames to clients, and
    /// applies settings that clients send.
    /// </summary>
    public class BlowingScan_OBJProxy : FObjBase.FObj
    {
        /// <summary>
        /// Mark numbers given to Poll_JustOnce along with this object, so parameter pushes and
        /// buffer-info pushes are scheduled under separate keys.
        /// </summary>
        private const int MARKNO_PUSH_PARAMS = 1;
        private const int MARKNO_PUSH_STATUS = 2;
        private const int MARKNO_PUSH_BUFINFO = 3;

        /// <summary>
        /// The service this proxy mirrors; every read, write, call and push goes through it.
        /// </summary>
        LANROTEC.Thick.BlowingScan.IService.IBlowingScanService mBlowing;

        public BlowingScan_OBJProxy(int objsys_idx, LANROTEC.Thick.BlowingScan.IService.IBlowingScanService blowing)
            : base(objsys_idx)
        {
            // Clients address this proxy by this object id.
            this.ID = OBJ_INTERFACE_ID.RENZIJIA_ID;

            mBlowing = blowing;
            // From here on, any property change or frame raised by the service leads to a push to
            // clients.
            mBlowing.PropertyChanged += mBlowing_PropertyChanged;
            mBlowing.DataEvent += mBlowing_DataEvent;
        }

        /// <summary>
        /// Every frame is pushed straight away, with no merging, because each event carries a
        /// separate rotation.
        /// </summary>
        void mBlowing_DataEvent(object sender, LANROTEC.Thick.BlowingScan.IService.RenZiJiaDataEventArgs e)
        {
            CurrObjSys.PushObjInfoEx(this, BLOWING_SCAN_OBJ_INTERFACE.PUSH_DATA, e.ToBytes());
        }

        void mBlowing_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These six names match the six fields of Pack_Params, so a change to any one of them
            // resends all six together.
            if (e.PropertyName == "ChannelCnt" || e.PropertyName == "BPC" || e.PropertyName == "OrgBoltNo"
                || e.PropertyName == "SolveCnt" || e.PropertyName == "SensorWidth" || e.PropertyName == "Smooth")
            {
                FObjBase.PollModule.Current.Poll_JustOnce(() =>
                    {
                        byte[] buf;
                        // Passing the PUSH id to GetValue works only while PUSH_PARAMS equals
                        // GET_PARAMS and PUSH_BUFINFO equals GET_BUFINFO.
                        GetValue(null, 0, BLOWING_SCAN_OBJ_INTERFACE.PUSH_PARAMS, out buf);
                        CurrObjSys.PushObjInfoEx(this, BLOWING_SCAN_OBJ_INTERFACE.PUSH_PARAMS, buf);
                    }, this, MARKNO_PUSH_PARAMS);
            }
            else if (e.PropertyName == "FirstBM" || e.PropertyName == "LastBM")
            {
                // FirstBM and LastBM always go out together in one Pack_BM packet, whichever of
                // them changed.
                FObjBase.PollModule.Current.Poll_JustOnce(() =>
                    {
                        byte[] buf;
                        GetValue(null, 0, BLOWING_SCAN_OBJ_INTERFACE.PUSH_BUFINFO, out buf);
                        CurrObjSys.PushObjInfoEx(this, BLOWING_SCAN_OBJ_INTERFACE.PUSH_BUFINFO, buf);
                    }, this, MARKNO_PUSH_BUFINFO);
            }
        }

        /// <summary>
        /// Only CALL_GETBUF is handled; any other function id gets no reply at all.
        /// </summary>
        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                // The reply to the buffer list goes back to the caller through the connection
                // context stored when the request arrived.
                case BLOWING_SCAN_OBJ_INTERFACE.CALL_GETBUF:
                    // The service calls back later with the state object passed here, and the
                    // lambda casts it back to the ConnContext it was built from.
                    mBlowing.GetBufList((asyncState, retdata) =>
                    {
                        FObjBase.ConnContext ctx = (FObjBase.ConnContext)asyncState;
                        LANROTEC.Thick.BlowingScan.IService.GetBufListReponse res = (LANROTEC.Thick.BlowingScan.IService.GetBufListReponse)retdata;

                        // The reply repeats the request's magic and the CALL_GETBUF id, and
                        // carries the response serialized by GetBufListReponse.ToBytes.
                        CurrObjSys.PushCallFunctionEx(ctx.from, ctx.srcid, this.ID, ctx.magic, BLOWING_SCAN_OBJ_INTERFACE.CALL_GETBUF, res.ToBytes());
                    }, new ConnContext(from, srcid, magic));
                    break;
           }
        }

        /// <summary>
        /// Serves both client reads and the pushes scheduled above; any member id other than the
        /// two packets gives null data.
        /// </summary>
        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case BLOWING_SCAN_OBJ_INTERFACE.GET_PARAMS:
                    var pp = new BLOWING_SCAN_OBJ_INTERFACE.Pack_Params()
                        {
                            channelcnt = mBlowing.ChannelCnt,
                            bpc = mBlowing.BPC,
                            orgBolt = mBlowing.OrgBoltNo,
                            solveCnt = mBlowing.SolveCnt,
                            sensorWidth = mBlowing.SensorWidth,
                            smooth = mBlowing.Smooth
                        };
                    infodata = pp.ToBytes();
                    break;
                case BLOWING_SCAN_OBJ_INTERFACE.GET_BUFINFO:
                    var bm = new BLOWING_SCAN_OBJ_INTERFACE.Pack_BM()
                    {
                        firstbm = mBlowing.FirstBM,
                        lastbm = mBlowing.LastBM
                    };
                    infodata = bm.ToBytes();
                    break;
                default:
                    infodata = null;
                    break;
            }
        }
        /// <summary>
        /// Only SET_PARAMS is handled; writes to any other member id are dropped.
        /// </summary>
        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case BLOWING_SCAN_OBJ_INTERFACE.SET_PARAMS:
                    var pp = new BLOWING_SCAN_OBJ_INTERFACE.Pack_Params();
                    // The packet must hold at least 24 bytes (six 4-byte ints); a shorter one
                    // changes nothing.
                    if (pp.TryParse(infodata))
                    {
                        // If a setter raises PropertyChanged, the handler above schedules a params
                        // push for the new values.
                        mBlowing.ChannelCnt = pp.channelcnt;
                        mBlowing.BPC = pp.bpc;
                        mBlowing.OrgBoltNo = pp.orgBolt;
                        mBlowing.SolveCnt = pp.solveCnt;
                        mBlowing.SensorWidth = pp.sensorWidth;
                        mBlowing.Smooth = pp.smooth;
                        // Apply comes after all six fields are set.
                        mBlowing.Apply();
                    }
                    break;

            }
        }
    }
}
