/*
 * Exposes an IBlowingDetect as an FObj under BDETECT_ID. GetValue packs the detector's settings,
 * live state or sign bounds into the matching Pack class. SetValue unpacks settings, assigns them
 * all and then calls Apply. CallFunction forwards a sign-list request asynchronously and sends the
 * reply back to the caller. Property changes on the detector are sorted into three groups, and
 * each group schedules, through PollModule with its own mark number, a push built by calling
 * GetValue with that group's push id.
 */
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.BlowingScan.OBJ_INTERFACE;
using FObjBase;
using System.ComponentModel;
using System.Linq;

namespace LANROTEC.Thick.BlowingScan.Server.OBJProxy
{
    public class BlowingDetect_OBJProxy : FObjBase.FObj
    {
        /// <summary>
        /// Mark numbers passed to Poll_JustOnce together with this object, one per push group.
        /// </summary>
        private const int MARKNO_PUSH_PARAMS = 1;
        private const int MARKNO_PUSH_STATUS = 2;
        private const int MARKNO_PUSH_SIGNBM = 9;

        LANROTEC.Thick.BlowingScan.IService.IBlowingDetect mRenZiJia;

        public BlowingDetect_OBJProxy(int objsys_idx, LANROTEC.Thick.BlowingScan.IService.IBlowingDetect renzijia)
            : base(objsys_idx)
        {
            this.ID = OBJ_INTERFACE_ID.BDETECT_ID;

            mRenZiJia = renzijia;
            // The subscription is made in the constructor, so pushes start as soon as the detector
            // raises its first property change.
            mRenZiJia.PropertyChanged += mRenZiJiaFix_PropertyChanged;
        }

        private void mRenZiJiaFix_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The strings must match the names the detector raises exactly; a renamed property
            // would silently stop its push. SwapCoolTime is in no list, so a change to it alone
            // pushes nothing and reaches clients only with the next state push or a GET_STATE
            // read.
            if (e.PropertyName == "RAngle" || e.PropertyName == "DefaultRPeriod" || e.PropertyName == "RollPerimeter"
                || e.PropertyName == "FilmLength" || e.PropertyName == "SolveCnt" || e.PropertyName == "AccDecTime" || e.PropertyName == "LimitSignTime"
                || e.PropertyName == "IsSign0Double" || e.PropertyName == "IsSign1Double" || e.PropertyName == "SignType" || e.PropertyName == "IsSignFilter")
            {
                FObjBase.PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] buf;
                    // Passing PUSH_PARAMS as the memid works only because it equals GET_PARAMS
                    // (1); from and srcid are not read by GetValue.
                    GetValue(null, 0, BLOWING_DETECT_OBJ_INTERFACE.PUSH_PARAMS, out buf);
                    CurrObjSys.PushObjInfoEx(this, BLOWING_DETECT_OBJ_INTERFACE.PUSH_PARAMS, buf);
                }, this, MARKNO_PUSH_PARAMS);
            }
            else if (e.PropertyName == "Angle" || e.PropertyName == "Direction" || e.PropertyName == "RotationCnt"
                || e.PropertyName == "LastLimitNo" || e.PropertyName == "PastTime" || e.PropertyName == "FilmVelocity" || e.PropertyName == "RenZiJiaPeriod")
            {
                FObjBase.PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] buf;
                    // PUSH_STATE and GET_STATE are both 5, so GetValue returns the Pack_CurrState
                    // bytes.
                    GetValue(null, 0, BLOWING_DETECT_OBJ_INTERFACE.PUSH_STATE, out buf);
                    CurrObjSys.PushObjInfoEx(this, BLOWING_DETECT_OBJ_INTERFACE.PUSH_STATE, buf);
                }, this, MARKNO_PUSH_STATUS);
            }
            else if (e.PropertyName == "FirstSignBM" || e.PropertyName == "LastSignBM")
            {
                FObjBase.PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] buf;
                    // PUSH_SIGNBM and GET_SIGNBM are both 9, so GetValue returns the Pack_BM
                    // bytes.
                    GetValue(null, 0, BLOWING_DETECT_OBJ_INTERFACE.PUSH_SIGNBM, out buf);
                    CurrObjSys.PushObjInfoEx(this, BLOWING_DETECT_OBJ_INTERFACE.PUSH_SIGNBM, buf);
                }, this, MARKNO_PUSH_SIGNBM);
            }
        }

        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            // Any funcid other than CALL_GETSIGNLIST falls through with no reply.
            switch (funcid)
            {
                case BLOWING_DETECT_OBJ_INTERFACE.CALL_GETSIGNLIST:
                    // The ConnContext passed as the async state comes back in the callback and
                    // carries the caller's connection, srcid and magic, which are needed to
                    // address the reply once the result arrives.
                    mRenZiJia.GetSignList((asyncState, retdata) =>
                    {
                        FObjBase.ConnContext ctx = (FObjBase.ConnContext)asyncState;
                        LANROTEC.Thick.BlowingScan.IService.GetSignListReponse res = (LANROTEC.Thick.BlowingScan.IService.GetSignListReponse)retdata;

                        // The reply echoes this.ID, the caller's magic and the same func id so the
                        // client can match it to its request.
                        CurrObjSys.PushCallFunctionEx(ctx.from, ctx.srcid, this.ID, ctx.magic, BLOWING_DETECT_OBJ_INTERFACE.CALL_GETSIGNLIST, res.ToBytes());
                    }, new ConnContext(from, srcid, magic));
                    break;

            }
        }

        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case BLOWING_DETECT_OBJ_INTERFACE.GET_PARAMS:
                    var pp = new BLOWING_DETECT_OBJ_INTERFACE.Pack_Params()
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
                        };
                    infodata = pp.ToBytes();
                    break;
                case BLOWING_DETECT_OBJ_INTERFACE.GET_STATE:
                    // period here is RenZiJiaPeriod, the computed value, whereas GET_PARAMS sends
                    // DefaultRPeriod, the set value.
                    var pc = new BLOWING_DETECT_OBJ_INTERFACE.Pack_CurrState()
                    {
                        limitno = mRenZiJia.LastLimitNo,
                        pasttime = mRenZiJia.PastTime,
                        rotationCnt = mRenZiJia.RotationCnt,
                        filmvelocity = mRenZiJia.FilmVelocity,
                        direction = mRenZiJia.Direction,
                        angle = mRenZiJia.Angle,
                        period = mRenZiJia.RenZiJiaPeriod,
                        swapCoolTime = mRenZiJia.SwapCoolTime,
                    };
                    infodata = pc.ToBytes();
                    break;
                case BLOWING_DETECT_OBJ_INTERFACE.GET_SIGNBM:
                    var bm = new BLOWING_DETECT_OBJ_INTERFACE.Pack_BM()
                    {
                        firstbm = mRenZiJia.FirstSignBM,
                        lastbm = mRenZiJia.LastSignBM  
                    };
                    infodata = bm.ToBytes();
                    break;
                // An unknown memid yields null infodata.
                default:
                    infodata = null;
                    break;
            }
        }
        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case BLOWING_DETECT_OBJ_INTERFACE.SET_PARAMS:
                    var pp = new BLOWING_DETECT_OBJ_INTERFACE.Pack_Params();
                    // If TryParse fails (fewer than 55 bytes), no setter runs and Apply is not
                    // called.
                    if (pp.TryParse(infodata))
                    {
                        // Each setter may raise PropertyChanged and so schedule a params push
                        // while the remaining fields are still being written.
                        mRenZiJia.RAngle = pp.rangle;
                        mRenZiJia.DefaultRPeriod = pp.period;
                        mRenZiJia.RollPerimeter = pp.rollPerimeter;
                        mRenZiJia.FilmLength = pp.filmLength;
                        mRenZiJia.AccDecTime = pp.accDecTime;
                        mRenZiJia.LimitSignTime = pp.limitSignTime;
                        mRenZiJia.IsSign0Double = pp.isSign0Double;
                        mRenZiJia.IsSign1Double = pp.isSign1Double;
                        mRenZiJia.SignType = pp.signType;
                        mRenZiJia.IsSignFilter = pp.isSignFilter;

                        // Apply runs once, after all ten values have been assigned, so the
                        // detector receives the complete set together.
                        mRenZiJia.Apply();
                    }
                    break;

            }
        }
    }
}
