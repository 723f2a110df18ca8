/*
 * Extends the blowing proxy with the fix service's extra members: film-length range, correlation
 * result, EPC settings and EPC run state. Property changes on the service map to one of four push
 * ids. Each push is queued through PollModule.Poll_JustOnce under this object and a mark number.
 * When the job runs, it builds the packet through GetValue and sends it with PushObjInfoEx. The
 * base constructor also subscribes to the same service, so one property change reaches both
 * handlers, and GetValue and SetValue let the base class handle a member first.
 */
using System.Linq;
using FObjBase;
using System.ComponentModel;
using Misc;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Blowing.OBJ_INTERFACE;

namespace LANROTEC.Thick.Blowing.Server.OBJProxy
{
    public class BlowingFix_OBJProxy : Blowing_OBJProxy
    {
        /// <summary>
        /// Kept apart from the base map mark so a film-range push and a map push queued together
        /// stay separate jobs.
        /// </summary>
        const int MARKNO_PUSH_PARAMSEXT = 6;
        const int MARKNO_PUSH_STATUS = 2;
        const int MARKNO_PUSH_R = 3;
        const int MARKNO_PUSH_EPC = 4;
        const int MARKNO_PUSH_EPCSTATE = 5;
        const int MARKNO_PUSH_SIGNBM = 9;

        IBlowingFixService mRenZiJia;
        /// <summary>
        /// The same service instance is given to the base as IBlowing. So base members (parameters,
        /// map, data events) and fix members are all read from one object.
        /// </summary>
        public BlowingFix_OBJProxy(int objsys_idx,IBlowingFixService renzijia) : base(objsys_idx,renzijia)
        {
            mRenZiJia = renzijia;
            mRenZiJia.PropertyChanged += mRenZiJiaFix_PropertyChanged;
        }

        void mRenZiJiaFix_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
            // The else-if chain queues at most one push per change. Properties not listed here get
            // no push from this handler, though the base handler may still push them.
            if (e.PropertyName == nameof(IBlowingFixService.FLRange))
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] data;
                    // GetValue is called with the PUSH_ id as member id and a null connection. So
                    // the packet sent is whatever GetValue builds for that number when the queued
                    // job runs, not when the property changed.
                    GetValue(null, 0, BLOWINGFIX_OBJ_INTERFACE.PUSH_PARAMSEXT, out data);
                    CurrObjSys.PushObjInfoEx(this, BLOWINGFIX_OBJ_INTERFACE.PUSH_PARAMSEXT, data);
                }, this, MARKNO_PUSH_PARAMSEXT);
            }
            else if (e.PropertyName == nameof(IBlowingFixService.MaxR) ||
                      e.PropertyName == nameof(IBlowingFixService.MaxRFilmLength) ||
                      e.PropertyName == nameof(IBlowingFixService.CalState))
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] data;
                    GetValue(null, 0, BLOWINGFIX_OBJ_INTERFACE.PUSH_R, out data);
                    CurrObjSys.PushObjInfoEx(this, BLOWINGFIX_OBJ_INTERFACE.PUSH_R, data);
                }, this, MARKNO_PUSH_R);
            }
            else if (e.PropertyName == nameof(IBlowingFixService.EPCType) ||
                e.PropertyName == nameof(IBlowingFixService.SampleConsume) ||
                e.PropertyName == nameof(IBlowingFixService.SampleInterval) ||
                e.PropertyName == nameof(IBlowingFixService.BackEdgeWait) ||
                e.PropertyName == nameof(IBlowingFixService.IsBtnSelfHold)
                )
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] data;
                    GetValue(null, 0, BLOWINGFIX_OBJ_INTERFACE.PUSH_EPC, out data);
                    CurrObjSys.PushObjInfoEx(this, BLOWINGFIX_OBJ_INTERFACE.PUSH_EPC, data);
                }, this, MARKNO_PUSH_EPC);
            }
            else if (e.PropertyName == nameof(IBlowingFixService.SampleTimer) ||
                e.PropertyName == nameof(IBlowingFixService.EPCIsRunning) ||
                e.PropertyName == nameof(IBlowingFixService.SampleAD))
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] data;
                    GetValue(null, 0, BLOWINGFIX_OBJ_INTERFACE.PUSH_EPCSTATE, out data);
                    CurrObjSys.PushObjInfoEx(this, BLOWINGFIX_OBJ_INTERFACE.PUSH_EPCSTATE, data);
                }, this, MARKNO_PUSH_EPCSTATE);
            }
        }

        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            // Function ids not listed here fall through with no reply.
            switch (funcid)
            {
                // A parse failure ignores the call. On success the range is stored first, so
                // CalFilmLength runs only after the new range is in place.
                case BLOWINGFIX_OBJ_INTERFACE.CALL_CALR:
                    {
                        BLOWINGFIX_OBJ_INTERFACE.Pack_CalR p = new BLOWINGFIX_OBJ_INTERFACE.Pack_CalR();
                        if (p.TryParse(infodata))
                        {
                            mRenZiJia.FLRange = p.filmLenRange;
                            mRenZiJia.CalFilmLength();
                        }
                    }
                    break;
                case BLOWINGFIX_OBJ_INTERFACE.CALL_EPCSTART:
                    mRenZiJia.EPCStart();
                    break;
                case BLOWINGFIX_OBJ_INTERFACE.CALL_EPCSTOP:
                    mRenZiJia.EPCStop();
                    break;
            }
        }
        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            // The base answers the parameter and map ids. A non-null result there is returned
            // unchanged, so only members the base leaves null reach the switch below.
            base.GetValue(from, srcid, memid, out infodata);
            if (infodata != null) return;
            switch (memid)
            {
                case BLOWINGFIX_OBJ_INTERFACE.GET_PARAMSEXT:
                    BLOWINGFIX_OBJ_INTERFACE.Pack_ParamsExt p = new BLOWINGFIX_OBJ_INTERFACE.Pack_ParamsExt
                    {
                        filmLenRange = mRenZiJia.FLRange,
                    };
                    infodata = p.ToBytes();
                    break;
                case BLOWINGFIX_OBJ_INTERFACE.GET_R:
                    BLOWINGFIX_OBJ_INTERFACE.Pack_Relevency r = new BLOWINGFIX_OBJ_INTERFACE.Pack_Relevency()
                        {
                            max_relevency = mRenZiJia.MaxR,
                            max_filmLength = mRenZiJia.MaxRFilmLength,
                            calstate = mRenZiJia.CalState,
                        };
                    infodata = r.ToBytes();
                    break;
                case BLOWINGFIX_OBJ_INTERFACE.GET_EPC:
                    // The same five EPC settings read here are written back by SET_EPC in
                    // SetValue.
                    IBlowingFixService mgr = this.mRenZiJia;
                    BLOWINGFIX_OBJ_INTERFACE.Pack_EPC epc = new BLOWINGFIX_OBJ_INTERFACE.Pack_EPC()
                    {
                        epctype = mgr.EPCType,
                        sampleconsume = mgr.SampleConsume,
                        sampleinterval = mgr.SampleInterval,
                        backedgewait = mgr.BackEdgeWait,
                        isBtnSelfHold = mgr.IsBtnSelfHold,
                    };
                    infodata = epc.ToBytes();
                    break;
                case BLOWINGFIX_OBJ_INTERFACE.GET_EPCSTATE:
                    IBlowingFixService mgr1 = this.mRenZiJia;
                    BLOWINGFIX_OBJ_INTERFACE.Pack_EPCState epcstate = new BLOWINGFIX_OBJ_INTERFACE.Pack_EPCState()
                    {
                        sampletimer = mgr1.SampleTimer,
                        isrunning = mgr1.EPCIsRunning,
                        samplead = mgr1.SampleAD,
                    };
                    infodata = epcstate.ToBytes();
                    break;
                // Null tells callers, including a derived class, that this member is not served
                // here.
                default:
                    infodata = null;
                    break;
            }
        }

        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            // The base handles parameter and map members before this switch sees the member. Each
            // path that matches ends with its own Apply call.
            base.SetValue(from, srcid, memid, infodata);
            switch (memid)
            {
                case BLOWINGFIX_OBJ_INTERFACE.SET_PARAMSEXT:
                    {
                        BLOWINGFIX_OBJ_INTERFACE.Pack_ParamsExt p = new BLOWINGFIX_OBJ_INTERFACE.Pack_ParamsExt();
                        // A failed parse returns before any service property is written, so a bad
                        // packet applies no partial update.
                        if (!p.TryParse(infodata)) return;
                        mRenZiJia.FLRange = p.filmLenRange;
                        mRenZiJia.Apply();
                    }
                    break;
                case BLOWINGFIX_OBJ_INTERFACE.SET_EPC:
                    {
                        var p = new BLOWINGFIX_OBJ_INTERFACE.Pack_EPC();
                        if (!p.TryParse(infodata)) return;
                        mRenZiJia.EPCType = p.epctype;
                        mRenZiJia.SampleConsume = p.sampleconsume;
                        mRenZiJia.SampleInterval = p.sampleinterval;
                        mRenZiJia.BackEdgeWait = p.backedgewait;
                        mRenZiJia.IsBtnSelfHold = p.isBtnSelfHold;
                        // All five settings are assigned before one Apply.
                        mRenZiJia.Apply();
                    }
                    break;
            }
        }
    }
}
