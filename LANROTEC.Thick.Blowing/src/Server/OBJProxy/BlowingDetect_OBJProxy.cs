/*
 * Bridges the haul-off detector service to the remote object system in both directions. Property
 * change events from the service are sorted into three groups (settings, live state and sign
 * positions). Each group schedules a deferred push that rebuilds its packet through GetValue and
 * sends it out through the object system. Clients can also read the same three packets directly
 * and write the settings packet back through SetValue, which assigns every field and then calls
 * Apply. They can also ask for the sign list, whose reply comes back later through a callback.
 */
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Blowing.OBJ_INTERFACE;
using Newtonsoft.Json;

namespace LANROTEC.Thick.Blowing.Server.OBJProxy
{
    /// <summary>
    /// Exposes the haul-off detector to remote clients: member 1 is settings, 5 is live state, 9 is
    /// sign positions, and function 4 is the sign list.
    /// </summary>
    public class BlowingDetect_OBJProxy : FObjBase.FObj
    {
        /// <summary>
        /// These are the marks passed to Poll_JustOnce. Each push group uses its own mark, so only
        /// pushes of the same group are merged with one another, and the values only need to differ
        /// from each other within this object.
        /// </summary>
        const int MARKNO_PUSH_PARAMS = 1;
        const int MARKNO_PUSH_STATUS = 2;
        const int MARKNO_PUSH_SIGNBM = 9;
        /// <summary>
        /// This is the detector service that the proxy reads from and writes to. It is set once in
        /// the constructor and never replaced, so the single PropertyChanged subscription stays
        /// valid for the proxy's lifetime.
        /// </summary>
        IBlowingDetect mRenZiJia;
        public BlowingDetect_OBJProxy(int objsys_idx, IBlowingDetect renzijia) : base(objsys_idx)
        {
            this.ID = OBJ_INTERFACE_ID.BDETECT_ID;
            this.mRenZiJia = renzijia;
            // This subscription drives every push. Property names outside the three lists in the
            // handler raise no push at all.
            this.mRenZiJia.PropertyChanged += mRenZiJiaFix_PropertyChanged;
        }
        private void mRenZiJiaFix_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Each group of properties pushes only its own packet; the mark merges bursts of
            // changes into one push per poll.
            if (e.PropertyName == "RAngle" ||
                e.PropertyName == "DefaultRPeriod" ||
                e.PropertyName == "RollPerimeter" ||
                e.PropertyName == "FilmLength" ||
                e.PropertyName == "IsLackSignMode" ||
                e.PropertyName == "AccDecTime" ||
                e.PropertyName == "LimitSignTime" ||
                e.PropertyName == "IsSign0Double" ||
                e.PropertyName == "IsSign1Double" ||
                e.PropertyName == "SignType"||e.PropertyName=="IsSignFilter")
            {
                // The deferred push reads the values when it runs, so several changes in one burst
                // go out as a single packet.
                FObjBase.PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] infodata;
                    // The packet is built by the same GetValue that serves client reads, called
                    // with a null connection and source id 0, so pushed and read packets share one
                    // layout.
                    GetValue(null, 0, BLOWING_DETECT_OBJ_INTERFACE.PUSH_PARAMS, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, BLOWING_DETECT_OBJ_INTERFACE.PUSH_PARAMS, infodata);
                }, this, MARKNO_PUSH_PARAMS);
            }
            else if (e.PropertyName == "Angle" ||
                e.PropertyName == "Direction" ||
                e.PropertyName == "RotationCnt" ||
                e.PropertyName == "LastLimitNo" ||
                e.PropertyName == "PastTime" ||
                e.PropertyName == "FilmVelocity" ||
                e.PropertyName == "RenZiJiaPeriod" || e.PropertyName == "SwapCoolTime")
            {
                // Live state uses its own mark and packet, so frequent changes of values such as
                // Angle resend only the state fields and not the settings.
                FObjBase.PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] infodata;
                    GetValue(null, 0, BLOWING_DETECT_OBJ_INTERFACE.PUSH_STATE, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, BLOWING_DETECT_OBJ_INTERFACE.PUSH_STATE, infodata);
                }, this, MARKNO_PUSH_STATUS);
            }
            else if (e.PropertyName == "FirstSignBM" ||
                e.PropertyName == "LastSignBM")
            {
                // A change to either sign position resends both, because the packet always carries
                // the first and last positions together.
                FObjBase.PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] infodata;
                    GetValue(null, 0, BLOWING_DETECT_OBJ_INTERFACE.PUSH_SIGNBM, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, BLOWING_DETECT_OBJ_INTERFACE.PUSH_SIGNBM, infodata);
                }, this, MARKNO_PUSH_SIGNBM);
            }

        }

        /// <summary>
        /// Only the sign list request is handled. For that request infodata is not read, and any
        /// other function id is ignored with no reply.
        /// </summary>
        public override void CallFunction(FObjBase.IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case BLOWING_DETECT_OBJ_INTERFACE.CALL_GETSIGNLIST:
                    // The reply is sent asynchronously; the connection context carries the
                    // caller's address and magic back to the right client.
                    mRenZiJia.GetSignList((AsyncState, retdata) =>
                    {
                        var connctx = (FObjBase.ConnContext)AsyncState;
                        var listb = (GetSignListReponse)retdata;
                        // The reply is tagged with this proxy's ID and the CALL_GETSIGNLIST id, so
                        // the client can match it to its request.
                        this.CurrObjSys.PushCallFunctionEx(connctx.from, connctx.srcid, this.ID, connctx.magic, BLOWING_DETECT_OBJ_INTERFACE.CALL_GETSIGNLIST, listb.ToBytes());
                    }, new FObjBase.ConnContext(from, srcid, magic));

                    break;
            }
        }
        public override void GetValue(FObjBase.IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                // The settings packet carries the same eleven fields that SetValue accepts, so a
                // client can read, edit and write back the whole set.
                case BLOWING_DETECT_OBJ_INTERFACE.GET_PARAMS:
                    {
                        var pars = new BLOWING_DETECT_OBJ_INTERFACE.Pack_Params()
                        {
                            rangle = mRenZiJia.RAngle,
                            period = mRenZiJia.DefaultRPeriod,
                            rollPerimeter = mRenZiJia.RollPerimeter,
                            filmLength = mRenZiJia.FilmLength,
                            accDecTime = mRenZiJia.AccDecTime,
                            limitSignTime = mRenZiJia.LimitSignTime,
                            isSign0Double = mRenZiJia.IsSign0Double,
                            isSign1Double = mRenZiJia.IsSign1Double,
                            signType = mRenZiJia.SignType,
                            isSignFilter = mRenZiJia.IsSignFilter,
                            isLackSignMode = mRenZiJia.IsLackSignMode
                        };
                        infodata = pars.ToBytes();
                    }
                    break;
                case BLOWING_DETECT_OBJ_INTERFACE.GET_STATE:
                    {
                        // Here period is the measured RenZiJiaPeriod, not the DefaultRPeriod
                        // setting that the settings packet carries under the same field name.
                        var res = new BLOWING_DETECT_OBJ_INTERFACE.Pack_CurrState()
                        {
                            limitno = mRenZiJia.LastLimitNo,
                            pasttime = mRenZiJia.PastTime,
                            rotationCnt = mRenZiJia.RotationCnt,

                            filmvelocity = mRenZiJia.FilmVelocity,
                            direction = mRenZiJia.Direction,
                            angle = mRenZiJia.Angle,
                            period = mRenZiJia.RenZiJiaPeriod,
                            swapCoolTime = mRenZiJia.SwapCoolTime
                        };
                        infodata = res.ToBytes();

                    }
                    break;
                case BLOWING_DETECT_OBJ_INTERFACE.GET_SIGNBM:
                    {
                        var res = new BLOWING_DETECT_OBJ_INTERFACE.Pack_BM()
                        {
                            firstbm = mRenZiJia.FirstSignBM,
                            lastbm = mRenZiJia.LastSignBM
                        };
                        infodata = res.ToBytes();
                    }
                    break;
                // Unknown members return null.
                default: infodata = null; break;
            }
        }

        /// <summary>
        /// Only the settings packet can be written. Any other member id is ignored, and nothing is
        /// sent back.
        /// </summary>
        public override void SetValue(FObjBase.IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case BLOWING_DETECT_OBJ_INTERFACE.SET_PARAMS:
                    {
                        var pars = new BLOWING_DETECT_OBJ_INTERFACE.Pack_Params();
                        // A packet that fails to parse is ignored and nothing is applied.
                        if (pars.TryParse(infodata))
                        {
                            mRenZiJia.RAngle = pars.rangle;
                            mRenZiJia.DefaultRPeriod = pars.period;
                            mRenZiJia.RollPerimeter = pars.rollPerimeter;
                            mRenZiJia.FilmLength = pars.filmLength;
                            mRenZiJia.AccDecTime = pars.accDecTime;
                            mRenZiJia.LimitSignTime = pars.limitSignTime;
                            mRenZiJia.IsSign0Double = pars.isSign0Double;
                            mRenZiJia.IsSign1Double = pars.isSign1Double;
                            mRenZiJia.SignType = pars.signType;
                            mRenZiJia.IsSignFilter = pars.isSignFilter;
                            // All fields are assigned before Apply, so Apply sees the whole new
                            // set together.
                            mRenZiJia.IsLackSignMode = pars.isLackSignMode;
                            mRenZiJia.Apply();
                        }
                    }
                    break;
            }
        }
    }
}
