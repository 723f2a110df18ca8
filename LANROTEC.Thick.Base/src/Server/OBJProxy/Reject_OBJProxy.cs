/*
 * Exposes a data-rejection service to remote clients through five members: PARAMS holds the
 * rejection settings, POSINFO holds grid position, position length and target, and three members
 * carry the filter, reject and sigma data arrays. Each property change is mapped to the member
 * that contains it and schedules a push of that member's packet through PollModule, using that
 * member's own mark number. Clients can read every member through GetValue but can write only
 * PARAMS, which SetValue copies into the service before calling Apply.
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
    /// 数据剔除服务
    /// </summary>
    public class Reject_OBJProxy : FObj
    {
        /// <summary>
        /// One mark number per member, so a push of one member is registered separately from pushes
        /// of the others.
        /// </summary>
        const int MARKNO_PUSH_PARAMS = 1;
        const int MARKNO_PUSH_POSINFO = 2;
        const int MARKNO_PUSH_FILTERDATAS = 3;
        const int MARKNO_PUSH_REJECTDATAS = 4;
        const int MARKNO_PUSH_SIGMADATAS = 5;

        /// <summary>
        /// Service read and written by this proxy. It is assigned in the constructor before the
        /// handler is attached.
        /// </summary>
        IRejectService mRejectService;
        public Reject_OBJProxy(int objsys_idx, IRejectService rejectService)
            : base(objsys_idx)
        {
            mRejectService = rejectService;
            ID = REJECT_OBJ_INTERFACE.ID;
            mRejectService.PropertyChanged += new PropertyChangedEventHandler(mRejectService_PropertyChanged);
        }

        /// <summary>
        /// Same as the first constructor but with a caller-given object ID, so more than one
        /// rejection object can be registered under distinct IDs.
        /// </summary>
        public Reject_OBJProxy(int objsys_idx, IRejectService rejectService, uint id)
            : base(objsys_idx)
        {
            mRejectService = rejectService;
            ID = id;
            mRejectService.PropertyChanged += new PropertyChangedEventHandler(mRejectService_PropertyChanged);
        }


        /// <summary>
        /// Each branch schedules a push of exactly one member, and a property name not listed here
        /// pushes nothing. The packet is built inside the callback, so it carries the values
        /// current when the callback runs.
        /// </summary>
        void mRejectService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Enable" || e.PropertyName == "ThresholdRatio" || e.PropertyName == "IsPercent"
                || e.PropertyName == "PSigma" || e.PropertyName == "Sigma" || e.PropertyName == "Range1" || e.PropertyName == "Range2")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] d;
                    GetValue(null, 0, (ushort)REJECT_OBJ_INTERFACE.MEMBERID_ENUM.PARAMS, out d);
                    CurrObjSys.PushObjInfoEx(this, (ushort)REJECT_OBJ_INTERFACE.MEMBERID_ENUM.PARAMS, d);
                }, this, MARKNO_PUSH_PARAMS);
            }
            else if (e.PropertyName == "PosOfGrid" || e.PropertyName == "PosLen" || e.PropertyName == "Target")
            {
                // Position values have their own member, so a change of grid position, length or
                // target does not resend PARAMS.
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] d;
                    GetValue(null, 0, (ushort)REJECT_OBJ_INTERFACE.MEMBERID_ENUM.POSINFO, out d);
                    CurrObjSys.PushObjInfoEx(this, (ushort)REJECT_OBJ_INTERFACE.MEMBERID_ENUM.POSINFO, d);
                }, this, MARKNO_PUSH_POSINFO);
            }
            else if (e.PropertyName == "FilterDatas")
            {
                // Each data array has its own member, so a change to one array resends only that
                // array.
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] d;
                    GetValue(null, 0, (ushort)REJECT_OBJ_INTERFACE.MEMBERID_ENUM.FILTERDATAS, out d);
                    CurrObjSys.PushObjInfoEx(this, (ushort)REJECT_OBJ_INTERFACE.MEMBERID_ENUM.FILTERDATAS, d);
                }, this, MARKNO_PUSH_FILTERDATAS);
            }
            else if (e.PropertyName == "RejectDatas")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] d;
                    GetValue(null, 0, (ushort)REJECT_OBJ_INTERFACE.MEMBERID_ENUM.REJECTDATAS, out d);
                    CurrObjSys.PushObjInfoEx(this, (ushort)REJECT_OBJ_INTERFACE.MEMBERID_ENUM.REJECTDATAS, d);
                }, this, MARKNO_PUSH_REJECTDATAS);
            }
            else if (e.PropertyName == "SigmaDatas")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] d;
                    GetValue(null, 0, (ushort)REJECT_OBJ_INTERFACE.MEMBERID_ENUM.SIGMADATAS, out d);
                    CurrObjSys.PushObjInfoEx(this, (ushort)REJECT_OBJ_INTERFACE.MEMBERID_ENUM.SIGMADATAS, d);
                }, this, MARKNO_PUSH_SIGMADATAS);
            }
        }

        /// <summary>
        /// from and srcid are not used, which is why the push callbacks pass null and 0.
        /// </summary>
        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case (ushort)REJECT_OBJ_INTERFACE.MEMBERID_ENUM.PARAMS:
                    var pkt_params = new REJECT_OBJ_INTERFACE.Pack_Params
                    {
                        enable = mRejectService.Enable,
                        threshold_ratio = mRejectService.ThresholdRatio,
                        ispercent = mRejectService.IsPercent,
                        sigma = mRejectService.Sigma,
                        psigma = mRejectService.PSigma,
                        range1 = mRejectService.Range1,
                        range2 = mRejectService.Range2,
                    };
                    infodata = pkt_params.ToBytes();
                    break;

                case (ushort)REJECT_OBJ_INTERFACE.MEMBERID_ENUM.POSINFO:
                    var pkt_posinfo = new REJECT_OBJ_INTERFACE.Pack_PosInfo
                    {
                        posofgrid = mRejectService.PosOfGrid,
                        poslen = mRejectService.PosLen,
                        target = mRejectService.Target,
                    };
                    infodata = pkt_posinfo.ToBytes();
                    break;

                case (ushort)REJECT_OBJ_INTERFACE.MEMBERID_ENUM.FILTERDATAS:
                    // The three data members share the Pack_Data type and differ only in which
                    // service array they carry.
                    var pkt_filterdatas = new REJECT_OBJ_INTERFACE.Pack_Data
                    {
                        data = mRejectService.FilterDatas
                    };
                    infodata = pkt_filterdatas.ToBytes();
                    break;

                case (ushort)REJECT_OBJ_INTERFACE.MEMBERID_ENUM.REJECTDATAS:
                    var pkt_rejectdatas = new REJECT_OBJ_INTERFACE.Pack_Data
                    {
                        data = mRejectService.RejectDatas
                    };
                    infodata = pkt_rejectdatas.ToBytes();
                    break;

                case (ushort)REJECT_OBJ_INTERFACE.MEMBERID_ENUM.SIGMADATAS:
                    var pkt_sigmadatas = new REJECT_OBJ_INTERFACE.Pack_Data
                    {
                        data = mRejectService.SigmaDatas
                    };
                    infodata = pkt_sigmadatas.ToBytes();
                    break;

                // An unknown member id gives null data.
                default:
                    infodata = null;
                    break;
            }
        }

        /// <summary>
        /// Only PARAMS is writable; POSINFO and the three data members can only be read.
        /// </summary>
        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case (ushort)REJECT_OBJ_INTERFACE.MEMBERID_ENUM.PARAMS:
                    var pkt = new REJECT_OBJ_INTERFACE.Pack_Params();
                    // If parsing fails, nothing is written and Apply is not called.
                    if (pkt.TryParse(infodata))
                    {
                        mRejectService.Enable = pkt.enable;
                        mRejectService.ThresholdRatio = pkt.threshold_ratio;
                        mRejectService.PSigma = pkt.psigma;
                        mRejectService.Sigma = pkt.sigma;
                        mRejectService.IsPercent = pkt.ispercent;
                        mRejectService.Range1 = pkt.range1;
                        mRejectService.Range2 = pkt.range2;
                        // Apply runs after all seven settings are set. Each setter may also raise
                        // PropertyChanged and schedule a PARAMS push.
                        mRejectService.Apply();
                    }
                    break;
            }
        }
    }
}
