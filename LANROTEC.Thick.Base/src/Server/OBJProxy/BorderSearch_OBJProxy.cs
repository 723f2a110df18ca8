/*
 * Connects a border search service to remote clients: pushes its changes out, and lets clients
 * read its state and write its settings. The constructor subscribes to the service's
 * PropertyChanged event. The handler sorts each property name into one of three groups (settings,
 * result or raw data) and schedules a push through PollModule, keyed by this object and that
 * group's mark. When the push runs, it calls GetValue with the group's id to pack the service's
 * current values, then sends the bytes through CurrObjSys. SetValue is the write path, and it
 * accepts only the settings group: it parses the bytes, copies the fields onto the service and
 * calls Apply.
 */
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using FObjBase;
using Misc;
using System.Linq;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    /// <summary>
    /// Publishes border search settings, results and raw data; each group pushes under its own
    /// mark.
    /// </summary>
    public class BorderSearch_OBJProxy : FObj
    {
        /// <summary>
        /// Marks start at 0 here; they only need to differ from one another inside this object.
        /// </summary>
        const int MARKNO_PUSH_PARAMS = 0;
        const int MARKNO_PUSH_RESULT = 1;
        const int MARKNO_PUSH_DATAS = 2;

        /// <summary>
        /// Assigned only in the constructor. GetValue reads the service to build every pack, and
        /// SetValue writes settings back to it.
        /// </summary>
        IBorderSearchService mBorderSearch;
        public BorderSearch_OBJProxy(int objsys_idx, IBorderSearchService borderSearch)
            : base(objsys_idx)
        {
            ID = BORDERSEARCH_OBJ_INTERFACE.BASE_MODULE_BORDERSEARCH;

            mBorderSearch = borderSearch;
            mBorderSearch.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(mBorderSearch_PropertyChanged);
        }

        /// <summary>
        /// Names are matched as exact, case-sensitive strings. A name in none of the three lists
        /// schedules nothing, so a service property that should reach clients must be added to the
        /// matching list here and to that group's pack in GetValue.
        /// </summary>
        void mBorderSearch_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The list names "IsBreakDetect", as the pack reads it; only names listed
            // here start a push.
            if (e.PropertyName == "Enable"
                || e.PropertyName == "Valid"
                || e.PropertyName == "TempADBySet"
                || e.PropertyName == "TempAD"
                || e.PropertyName == "TempRange"
                || e.PropertyName == "SensorWidth" 
                || e.PropertyName == "N"
                || e.PropertyName == "N2"
                || e.PropertyName == "N3"
                || e.PropertyName == "IsBreakDetect")
            {
                // The lambda does not capture the changed value. It calls GetValue when it runs,
                // so the push carries the service's values at that time, not at the moment of the
                // event.
                PollModule.Current.Poll_JustOnce(
                    () =>
                    {
                        byte[] data;
                        // Passing null and 0 for the connection and source id works because
                        // GetValue never reads those arguments.
                        GetValue(null, 0, BORDERSEARCH_OBJ_INTERFACE.BORDERSEARCH_ADID_PARAMS, out data);
                        CurrObjSys.PushObjInfoEx(this, BORDERSEARCH_OBJ_INTERFACE.BORDERSEARCH_ADID_PARAMS, data);
                    }
                , this, MARKNO_PUSH_PARAMS);
            }
            else if (e.PropertyName == "Border_Backw"
                || e.PropertyName == "Border_Forw"
                || e.PropertyName == "Width"
                || e.PropertyName == "Mid")
            {
                PollModule.Current.Poll_JustOnce(
                    () =>
                    {
                        byte[] data;
                        GetValue(null, 0, BORDERSEARCH_OBJ_INTERFACE.BORDERSEARCH_ADID_RESULT, out data);
                        CurrObjSys.PushObjInfoEx(this, BORDERSEARCH_OBJ_INTERFACE.BORDERSEARCH_ADID_RESULT, data);
                    }
                , this, MARKNO_PUSH_RESULT);
            }
            else if (e.PropertyName == "Datas")
            {
                PollModule.Current.Poll_JustOnce(
                    () =>
                    {
                        byte[] data;
                        GetValue(null, 0, BORDERSEARCH_OBJ_INTERFACE.BORDERSEARCH_ADID_DATAS, out data);
                        CurrObjSys.PushObjInfoEx(this, BORDERSEARCH_OBJ_INTERFACE.BORDERSEARCH_ADID_DATAS, data);
                    }
                , this, MARKNO_PUSH_DATAS);
            }
        }

        /// <summary>
        /// Serves client reads and the push lambdas alike. Each call builds a new pack from the
        /// service's current properties and serializes it, so nothing is cached between calls.
        /// </summary>
        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case BORDERSEARCH_OBJ_INTERFACE.BORDERSEARCH_ADID_PARAMS:
                    {
                        BORDERSEARCH_OBJ_INTERFACE.Pack_Params data = new BORDERSEARCH_OBJ_INTERFACE.Pack_Params()
                        {
                            enable = mBorderSearch.Enable,
                            valid = mBorderSearch.Valid,
                            tempADBySet = mBorderSearch.TempADBySet,
                            tempad = mBorderSearch.TempAD,
                            temprange = mBorderSearch.TempRange,
                            n = mBorderSearch.N,
                            sensorwidth = mBorderSearch.SensorWidth,
                            n2 = mBorderSearch.N2,
                            n3 = mBorderSearch.N3,
                            isBreakDetect = mBorderSearch.IsBreakDetect
                        };
                        // The settings pack covers the same fields that the first list in the
                        // handler watches, so a change to any of them is pushed as this whole
                        // pack.
                        infodata = data.ToBytes();
                    } break;

                case BORDERSEARCH_OBJ_INTERFACE.BORDERSEARCH_ADID_RESULT:
                    {
                        BORDERSEARCH_OBJ_INTERFACE.Pack_Result data = new BORDERSEARCH_OBJ_INTERFACE.Pack_Result()
                        {
                            borderForw = mBorderSearch.Border_Forw,
                            borderBackw = mBorderSearch.Border_Backw,
                            width = mBorderSearch.Width,
                            mid = mBorderSearch.Mid
                        };
                        // Both border positions, the width and the midpoint travel together, so a
                        // client always gets them as one consistent set from a single read.
                        infodata = data.ToBytes();
                    } break;

                case BORDERSEARCH_OBJ_INTERFACE.BORDERSEARCH_ADID_DATAS:
                    {
                        BORDERSEARCH_OBJ_INTERFACE.Pack_Data data = new BORDERSEARCH_OBJ_INTERFACE.Pack_Data()
                        {
                            data = mBorderSearch.Datas
                        };
                        // The whole Datas value is packed on every call, so each raw-data push
                        // resends all of it.
                        infodata = data.ToBytes();
                    }break;

                // An id this object does not know gives null data instead of an exception.
                default: infodata = null; break;
            }
        }

        /// <summary>
        /// Only the settings id is handled. A write to the result or data id, or to an unknown id,
        /// is ignored. If TryParse fails, no field changes and Apply is not called.
        /// </summary>
        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case BORDERSEARCH_OBJ_INTERFACE.BORDERSEARCH_ADID_PARAMS:
                    {
                        BORDERSEARCH_OBJ_INTERFACE.Pack_Params data = new BORDERSEARCH_OBJ_INTERFACE.Pack_Params();
                        if (data.TryParse(infodata))
                        {
                            mBorderSearch.Enable = data.enable;
                            // Valid is changed in place, field by field, instead of being
                            // replaced.
                            mBorderSearch.Valid.Begin = data.valid.Begin;
                            mBorderSearch.Valid.End = data.valid.End;
                            mBorderSearch.TempRange = data.temprange;
                            mBorderSearch.TempADBySet = data.tempADBySet;
                            mBorderSearch.TempAD = data.tempad;
                            mBorderSearch.N = data.n;
                            mBorderSearch.SensorWidth = data.sensorwidth;
                            mBorderSearch.N2 = data.n2;
                            mBorderSearch.N3 = data.n3;
                            mBorderSearch.IsBreakDetect = data.isBreakDetect;
                            // Apply runs once, after every field has been set.
                            mBorderSearch.Apply();
                        }
                    }break;
            }
        }
    }
}
