/*
 * Extends the base blowing client with film-length calibration and EPC sampling settings for the
 * same server object. Apply first sends the base channel and map settings, then the FLRANGE and
 * EPC packs built from the local properties. On connect, the base fetch and sensing setup run
 * first, and then four more members are requested. Fetched and pushed values arrive through the
 * overridden PushGetValue, which the base PushInfo reaches for any info other than DATAEVT.
 * CalFilmLength, EPCStart and EPCStop are one-way calls whose effects appear only in later
 * RELEVENCY and EPCSTATE values.
 */
using System;

namespace LANROTEC.Thick.Blowing.Client
{
    public class BlowingFixServiceClient : BlowingServiceClient, LANROTEC.Thick.Blowing.IService.IBlowingFixService, LANROTEC.Thick.Blowing.IService.IBlowing
    {
        public double FLRange { get; set; }
        public string CalState { get; set; }
        public double MaxR { get; set; }
        public double MaxRFilmLength { get; set; }
        public bool IsBtnSelfHold { get; set; }
        public LANROTEC.Thick.Blowing.IService.RenZiJiaFixEPCType EPCType { get; set; }
        /// <summary>
        /// These are local defaults used until the server's EPC value arrives: a 2 s consume time,
        /// a 45 min interval and a 5 s back-edge wait.
        /// </summary>
        public TimeSpan SampleConsume { get; set; } = TimeSpan.FromSeconds(2d);
        public TimeSpan SampleInterval { get; set; } = TimeSpan.FromMinutes(45d);
        /// <summary>
        /// SampleTimer and SampleAD are set only from EPCSTATE, and SampleAD stays -1 until an
        /// EPCSTATE value has been parsed.
        /// </summary>
        public TimeSpan SampleTimer { get; protected set; } = TimeSpan.Zero;
        public TimeSpan BackEdgeWait { get; set; } = TimeSpan.FromSeconds(5d);
        public int SampleAD { get; protected set; } = -1;
        public bool EPCIsRunning { get; set; }

        public BlowingFixServiceClient() : base()
        {
        }

        /// <summary>
        /// FLRange is sent in its own member, separate from the EPC pack. EPCIsRunning is not sent
        /// and only comes back from EPCSTATE.
        /// </summary>
        public override void Apply()
        {
            base.Apply();

            var FLRangeparam = new OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.Pack_ParamsExt();
            FLRangeparam.filmLenRange = FLRange;
            CurrObjSys.SetValueEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.OBJ_ID.FLRANGE, FLRangeparam.ToBytes());

            var param = new OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.Pack_EPC();
            param.epctype = EPCType;
            param.sampleconsume = SampleConsume;
            param.sampleinterval = SampleInterval;
            param.backedgewait = BackEdgeWait;
            param.isBtnSelfHold = IsBtnSelfHold;
            CurrObjSys.SetValueEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.OBJ_ID.EPC, param.ToBytes());
        }
        /// <summary>
        /// Sends the current FLRange with the calibration call and passes no callback. MaxR,
        /// MaxRFilmLength and CalState change only when a RELEVENCY value is received.
        /// </summary>
        public void CalFilmLength()
        {
            OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.Pack_CalR cal = new OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.Pack_CalR();
            cal.filmLenRange = FLRange;
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.FUNC_ID.CAL, cal.ToBytes());
        }
        /// <summary>
        /// Neither start nor stop carries data or a callback, and EPCIsRunning reflects the result
        /// only after an EPCSTATE value arrives.
        /// </summary>
        public void EPCStart()
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.FUNC_ID.EPC_START, null);
        }
        public void EPCStop()
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.FUNC_ID.EPC_STOP, null);
        }

        /// <summary>
        /// base.ConnectNotify must run first, because it stores mConn, which these requests use.
        /// </summary>
        public override void ConnectNotify(FObjBase.IFConn from)
        {
            base.ConnectNotify(from);
            if (from.IsConnected)
            {
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.OBJ_ID.FLRANGE);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.OBJ_ID.RELEVENCY);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.OBJ_ID.EPC);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.OBJ_ID.EPCSTATE);
            }
        }
        public override void PushGetValue(FObjBase.IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            // The base switch handles BLOWINGPARAM and BOLTMAP, and this switch then reads the
            // same memid against the fix-specific ids.
            base.PushGetValue(from, srcid, memid, infodata);
            switch ((OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.OBJ_ID)memid)
            {
                case OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.OBJ_ID.FLRANGE:
                    OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.Pack_ParamsExt pm = new OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.Pack_ParamsExt();
                    // A pack that fails to parse leaves every property unchanged. Here, return and
                    // break have the same effect, since nothing follows the switch.
                    if (!pm.TryParse(infodata)) { return; }
                    FLRange = pm.filmLenRange;
                    break;
                case OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.OBJ_ID.RELEVENCY:
                    OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.Pack_Relevency pm1 = new OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.Pack_Relevency();
                    if (!pm1.TryParse(infodata)) { return; }
                    MaxR = pm1.max_relevency;
                    MaxRFilmLength = pm1.max_filmLength;
                    CalState = pm1.calstate;
                    break;
                case OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.OBJ_ID.EPC:
                    OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.Pack_EPC pm2 = new OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.Pack_EPC();
                    if (!pm2.TryParse(infodata)) { return; }
                    EPCType = pm2.epctype;
                    SampleConsume = pm2.sampleconsume;
                    SampleInterval = pm2.sampleinterval;
                    BackEdgeWait = pm2.backedgewait;
                    IsBtnSelfHold = pm2.isBtnSelfHold;
                    break;
                case OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.OBJ_ID.EPCSTATE:
                    OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.Pack_EPCState pm3 = new OBJ_INTERFACE.BLOWINGFIX_OBJ_INTERFACE.Pack_EPCState();
                    if (!pm3.TryParse(infodata)) { return; }
                    SampleTimer = pm3.sampletimer;
                    EPCIsRunning = pm3.isrunning;
                    SampleAD = pm3.samplead;
                    break;
            }
        }
    }
}
