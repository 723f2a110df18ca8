/*
 * Exposes a sampling service to remote clients as an object with two members: PARAMS, which holds
 * the settings of the service, its sample cells and its features, and STATE, which holds their
 * measured results. Property-change events from the service and from the sample cells and features
 * are sorted into those two groups. Each group schedules a push of the whole packet for its member
 * through PollModule, so clients receive full snapshots rather than single fields. Clients can
 * read both members through GetValue but can write only PARAMS through SetValue, which copies the
 * packet into the service and then calls Apply.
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
    /// 取样服务
    /// </summary>
    public class GetSample_OBJProxy : FObj
    {
        /// <summary>
        /// Mark numbers passed to Poll_JustOnce together with this object, so the PARAMS push and
        /// the STATE push are registered separately.
        /// </summary>
        const int MARKNO_PUSH_PARAMS = 1;
        const int MARKNO_PUSH_STATE = 2;

        IGetSampleService mGetSampleService;
        public GetSample_OBJProxy(int objsys_idx, IGetSampleService getSampleService)
            : base(objsys_idx)
        {
            ID = GETSAMPLE_OBJ_INTERFACE.ID;

            mGetSampleService = getSampleService ;
            // Only the sample cells and features in the Samples and Features arrays at this point
            // get handlers; this is the only place they are attached.
            mGetSampleService.PropertyChanged += new PropertyChangedEventHandler(mGetSampleService_PropertyChanged);

            for (int i = 0; i < mGetSampleService.Samples.Length; i++)
            {
                mGetSampleService.Samples[i].PropertyChanged += new PropertyChangedEventHandler(mSampleCell_PropertyChanged);
            }

            for (int i = 0; i < mGetSampleService.Features.Length; i++)
            {
                mGetSampleService.Features[i].PropertyChanged += new PropertyChangedEventHandler(mSampleFeature_PropertyChanged);
            }

        }

        /// <summary>
        /// Schedules a push instead of sending at once. The packet is built by GetValue inside the
        /// callback, so it holds the values at the time the callback runs, not at the time of the
        /// change.
        /// </summary>
        void push_params()
        {
            PollModule.Current.Poll_JustOnce(() =>
            {
                byte[] d;
                GetValue(null, 0, (ushort)GETSAMPLE_OBJ_INTERFACE.MEMBERID_ENUM.PARAMS, out d);
                CurrObjSys.PushObjInfoEx(this, (ushort)GETSAMPLE_OBJ_INTERFACE.MEMBERID_ENUM.PARAMS, d);
            }, this, MARKNO_PUSH_PARAMS);
        }

        /// <summary>
        /// Same as push_params but for the STATE member, with its own mark number.
        /// </summary>
        void push_state()
        {
            PollModule.Current.Poll_JustOnce(() =>
            {
                byte[] d;
                GetValue(null, 0, (ushort)GETSAMPLE_OBJ_INTERFACE.MEMBERID_ENUM.STATE, out d);
                CurrObjSys.PushObjInfoEx(this, (ushort)GETSAMPLE_OBJ_INTERFACE.MEMBERID_ENUM.STATE, d);
            }, this, MARKNO_PUSH_STATE);
        }

        /// <summary>
        /// A feature's enable flag and its start and end positions count as parameters, while its
        /// correlation results and scan data count as state. Any other property name pushes
        /// nothing.
        /// </summary>
        void mSampleFeature_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Enable" || e.PropertyName == "StartPos" || e.PropertyName == "EndPos")
                push_params();
            else if (e.PropertyName == "MaxRelevancy" || e.PropertyName == "MaxOffset" || e.PropertyName == "ScanData")
                push_state();
        }

        /// <summary>
        /// A cell's settings (enable, check-only flag, original AD, position) go to PARAMS, and its
        /// live AD reading and sample value go to STATE. Any other name pushes nothing.
        /// </summary>
        void mSampleCell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Enable" || e.PropertyName == "JustForCheck" || 
                e.PropertyName == "OrgAD" || e.PropertyName == "Position")
                push_params();
            else if (e.PropertyName == "AD" || e.PropertyName == "SampleValue")
                push_state();
        }

        /// <summary>
        /// PosOfGrid is the only service-level property that triggers a STATE push. The listed
        /// setting names trigger a PARAMS push.
        /// </summary>
        void mGetSampleService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Enable" || e.PropertyName == "Interval" || e.PropertyName == "Velocity" ||
                e.PropertyName == "Range" || e.PropertyName == "Window" || e.PropertyName == "OnePointIsOffset" ||
                e.PropertyName == "Search")
                push_params();
            else if (e.PropertyName == "PosOfGrid")
                push_state();
        }

        /// <summary>
        /// Builds a snapshot packet for the requested member. from and srcid are not used, which is
        /// why the push callbacks can pass null and 0. Samples and features are written as arrays
        /// in the service's order, so an entry's index is how it is matched to its cell or feature.
        /// </summary>
        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            infodata = null;
            switch (memid)
            {
                case (ushort)GETSAMPLE_OBJ_INTERFACE.MEMBERID_ENUM.PARAMS:
                    var pkt_params = new GETSAMPLE_OBJ_INTERFACE.Pack_Params
                    {
                        enable = mGetSampleService.Enable,
                        interval = mGetSampleService.Interval,

                        range = mGetSampleService.Range,
                        velocity = mGetSampleService.Velocity,
                        window = mGetSampleService.Window,
                        search = mGetSampleService.Search,

                    };
                    pkt_params.samples = mGetSampleService.Samples.Select(sample =>
                        new GETSAMPLE_OBJ_INTERFACE.Pack_Params_SampleCell
                        {
                            enable = sample.Enable,
                            justForCheck = sample.JustForCheck,
                            orgad = sample.OrgAD,
                            position = sample.Position,
                        }
                        ).ToArray();
                    pkt_params.features = mGetSampleService.Features.Select(feature =>
                        new GETSAMPLE_OBJ_INTERFACE.Pack_Params_SampleFeature
                        {
                            enable = feature.Enable,
                            startpos = feature.StartPos,
                            endpos = feature.EndPos,
                        }
                        ).ToArray();

                    infodata = pkt_params.ToBytes();
                    break;

                case (ushort)GETSAMPLE_OBJ_INTERFACE.MEMBERID_ENUM.STATE:
                    var pkt_state = new GETSAMPLE_OBJ_INTERFACE.Pack_State
                    {
                        posOfGrid = mGetSampleService.PosOfGrid,
                    };
                    pkt_state.samples = mGetSampleService.Samples.Select(sample =>
                        new GETSAMPLE_OBJ_INTERFACE.Pack_State_SampleCell
                        {
                            ad = sample.AD,
                            value = sample.SampleValue,
                        }
                        ).ToArray();
                    pkt_state.features = mGetSampleService.Features.Select(feature =>
                        new GETSAMPLE_OBJ_INTERFACE.Pack_State_SampleFeature
                        {
                            maxRelevancy = feature.MaxRelevancy,
                            maxOffset = feature.MaxOffset,
                            scanData = feature.ScanData,
                        }
                        ).ToArray();
                    infodata = pkt_state.ToBytes();
                    break;

                // An unknown member id gives null data.
                default:
                    infodata = null;
                    break;
            }
        }

        /// <summary>
        /// Only PARAMS is writable; a STATE write or any other member id falls through the switch
        /// and changes nothing.
        /// </summary>
        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case (ushort)GETSAMPLE_OBJ_INTERFACE.MEMBERID_ENUM.PARAMS:
                    var pkt_params = new GETSAMPLE_OBJ_INTERFACE.Pack_Params();
                    // A packet that fails to parse leaves the service unchanged, and Apply is not
                    // called.
                    if (pkt_params.TryParse(infodata))
                    {
                        mGetSampleService.Enable = pkt_params.enable;
                        mGetSampleService.Interval = pkt_params.interval;

                        mGetSampleService.Range = pkt_params.range;
                        mGetSampleService.Velocity = pkt_params.velocity;
                        mGetSampleService.Window = pkt_params.window;
                        mGetSampleService.Search = pkt_params.search;
                       
                        // Copies only as many entries as both sides have. For example, with 4
                        // service samples and a packet of 3, cells 0 to 2 are updated, cell 3
                        // keeps its settings, and any extra packet entries are dropped.
                        for (int i=0;i<mGetSampleService.Samples.Count() && i< pkt_params.samples.Count();i++)
                        {
                            mGetSampleService.Samples[i].Enable = pkt_params.samples[i].enable;
                            mGetSampleService.Samples[i].JustForCheck = pkt_params.samples[i].justForCheck;
                            mGetSampleService.Samples[i].OrgAD = pkt_params.samples[i].orgad;
                            mGetSampleService.Samples[i].Position = pkt_params.samples[i].position;
                        }

                        for (int i=0;i<mGetSampleService.Features.Count() && i < pkt_params.features.Count();i++)
                        {
                            mGetSampleService.Features[i].Enable = pkt_params.features[i].enable;
                            mGetSampleService.Features[i].StartPos = pkt_params.features[i].startpos;
                            mGetSampleService.Features[i].EndPos = pkt_params.features[i].endpos;
                        }

                        // Apply runs once, after every field and entry has been set. Each setter
                        // above may also raise PropertyChanged and so schedule a PARAMS push.
                        mGetSampleService.Apply();

                    }
                    break;

            }
        }
    }
}
