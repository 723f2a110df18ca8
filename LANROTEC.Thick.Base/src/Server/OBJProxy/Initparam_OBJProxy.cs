/*
 * Exposes an initial-parameter service to remote clients as a single PARAMS member. A change to
 * any property of the service schedules a push of the full parameter packet through PollModule.
 * GetValue builds that packet from the current service values, and SetValue copies a received
 * packet back into the service and calls Apply.
 */
using System.ComponentModel;
using FObjBase;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using System.Linq;
using LANROTEC.Thick.Base.Common;
using Misc;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    /// <summary>
    /// 初始化参数
    /// </summary>
    public class Initparam_OBJProxy : FObj
    {
        /// <summary>
        /// Mark number used with Poll_JustOnce and this object; this proxy schedules only this one
        /// kind of push.
        /// </summary>
        const int MARKNO_PUSH_PARAMS = 1;

        IInitParamService mInitparam;
        public Initparam_OBJProxy(int objsys_idx, IInitParamService initparam)
            : base(objsys_idx)
        {
            ID = INITPARAM_OBJ_INTERFACE.ID;

            mInitparam = initparam;
            mInitparam.PropertyChanged += new PropertyChangedEventHandler(mInitparam_PropertyChanged);
        }

        /// <summary>
        /// This handler does not check PropertyName, so a change to any property schedules a PARAMS
        /// push, including properties that are not in the packet. The packet is built when the
        /// callback runs.
        /// </summary>
        void mInitparam_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PollModule.Current.Poll_JustOnce(() =>
            {
                byte[] d;
                GetValue(null, 0, (ushort)INITPARAM_OBJ_INTERFACE.MEMBERID_ENUM.PARAMS, out d);
                CurrObjSys.PushObjInfoEx(this, (ushort)INITPARAM_OBJ_INTERFACE.MEMBERID_ENUM.PARAMS, d);
            }, this, MARKNO_PUSH_PARAMS);
        }

        /// <summary>
        /// from and srcid are not used. The packet is a snapshot of the service values at the time
        /// of the call.
        /// </summary>
        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case (ushort)INITPARAM_OBJ_INTERFACE.MEMBERID_ENUM.PARAMS:
                    var pkt = new INITPARAM_OBJ_INTERFACE.Pack_Params
                    {
                        poslength = mInitparam.PosLength,
                        auto_org_interval = mInitparam.AutoOrgInterval,
                        encoder1_mmpp = mInitparam.Encoder1_mmpp,
                        speed1scale = mInitparam.Speed1Scale,
                        adlag = mInitparam.ADLag,
                        posOfGrid = mInitparam.PosOfGrid,
                        filmVSrc = mInitparam.FilmVSrc,
                        filmVThreshold = mInitparam.FilmVThreshold,

                        encoder2_mmpp = mInitparam.Encoder2_mmpp,
                        encoder2_comp = mInitparam.Encoder2_comp,
                        mmOfR = mInitparam.MmOfR,

                        autof1f3 = mInitparam.AutoF1F3,
                        restartDelay = mInitparam.ReStartDelay,

                        data_valid_src = mInitparam.DataValidSrc,

                        vscan = mInitparam.VScan,
                        vjog = mInitparam.VJOG,
                        vaccuracy = mInitparam.VAccuracy,
                        svelocity = mInitparam.SVelocity,
                        atime = mInitparam.ATime,
                        dtime = mInitparam.DTime,
                        hvelocity1 = mInitparam.HVelocity1,
                        hvelocity2 = mInitparam.HVelocity2,

                        hasProfileSample = mInitparam.HasProfileSample,
                        hasHold = mInitparam.HasHold,
                    };
                    infodata = pkt.ToBytes();
                    break;

                // An unknown member id gives null data.
                default:
                    infodata = null;
                    break;
            }
        }

        /// <summary>
        /// Only PARAMS is writable; any other member id is ignored.
        /// </summary>
        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case (ushort)INITPARAM_OBJ_INTERFACE.MEMBERID_ENUM.PARAMS:
                    var pkt = new INITPARAM_OBJ_INTERFACE.Pack_Params();
                    // If parsing fails, nothing is written and Apply is not called.
                    if (pkt.TryParse(infodata))
                    {
                        // Every packet field except speed1scale and posOfGrid is written back.
                        // Those two are sent by GetValue but are not changed here.
                        mInitparam.PosLength = pkt.poslength;
                        mInitparam.ADLag = pkt.adlag;
                        mInitparam.AutoOrgInterval = pkt.auto_org_interval;
                        mInitparam.Encoder2_mmpp = pkt.encoder2_mmpp;
                        mInitparam.Encoder2_comp = pkt.encoder2_comp;
                        mInitparam.Encoder1_mmpp = pkt.encoder1_mmpp;

                        mInitparam.VScan=pkt.vscan;
                        mInitparam.VJOG=pkt.vjog;
                        mInitparam.VAccuracy=pkt.vaccuracy;
                        mInitparam.SVelocity=pkt.svelocity;
                        mInitparam.ATime=pkt.atime;
                        mInitparam.DTime=pkt.dtime;
                        mInitparam.HVelocity1=pkt.hvelocity1;
                        mInitparam.HVelocity2=pkt.hvelocity2;
                        mInitparam.DataValidSrc = pkt.data_valid_src;
                        mInitparam.MmOfR = pkt.mmOfR;
                        mInitparam.AutoF1F3 = pkt.autof1f3;
                        mInitparam.ReStartDelay = pkt.restartDelay;

                        mInitparam.FilmVSrc = pkt.filmVSrc;
                        mInitparam.FilmVThreshold = pkt.filmVThreshold;

                        mInitparam.HasProfileSample = pkt.hasProfileSample;
                        mInitparam.HasHold = pkt.hasHold;
                        // Apply is called after all fields are set. Each setter may also raise
                        // PropertyChanged and schedule a push.
                        mInitparam.Apply();

                    }
                    break;
            }
        }
    }
}
