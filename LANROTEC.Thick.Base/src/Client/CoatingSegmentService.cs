/*
 * Mirrors a server-side coating-segment object on the client. On connect it requests the
 * parameters, profile and last-history members, asks for the recent-history list through a
 * function call, and subscribes to every notice. Replies and notices are decoded in PushGetValue,
 * which overwrites the local properties and raises PropertyChanged for each one that changes.
 * Apply and ProfileApply write local edits back to the server but leave local state as it is.
 * Recent is filled by the recent-history reply and by newer last-history records, and each add
 * drops the oldest entry once the count passes RecentCnt.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Collections.ObjectModel;

using FObjBase;
using Misc;
using LANROTEC.Thick.Base.Common;

using LANROTEC.Thick.Base.OBJ_INTERFACE;
using LANROTEC.Thick.Base.IService;
namespace LANROTEC.Thick.Base.Client
{
    public class CoatingSegmentService :FObj, ICoatingSegmentService, INotifyPropertyChanged
    {
        #region Constructor
        /// <summary>
        /// Binds the client object to the coating-segment server ID before any connection exists.
        /// </summary>
        public CoatingSegmentService()
        {
            mServerID = (uint)SERVICE_WELL_KNOWN_OBJECT_ID.COATINGSEGMENT_SERVICE_OBJECT_ID;

            // Seeds Last with the current time and a single zeroed part, so bindings see a
            // well-formed record before the server's history arrives.
            Last.Time = System.DateTime.Now;
            Last.PartCount = 1;
            Last.CoatingPart.Add(new CoatingSegmentPart() { Distance = 0, Total = 0 });
        }
        #endregion

    #region Public Property
        /// <summary>
        /// These setters only store the value and raise PropertyChanged when it differs; nothing
        /// reaches the server until Apply is called.
        /// </summary>
        public bool Enable
        {
            get { return enable; }
            set { if (enable != value) { enable = value; NotifyPropertyChanged("Enable"); } }
        }

        public bool EnSave
        {
            get { return ensave; }
            set { if (ensave != value) { ensave = value; NotifyPropertyChanged("EnSave"); } }
        }

        public int SaveCnt
        {
            get { return savecnt; }
            set { if (savecnt != value) { savecnt = value; NotifyPropertyChanged("SaveCnt"); } }
        }

        /// <summary>
        /// RecentCnt is filled only from server parameters and is not sent by Apply; ToSaveList
        /// uses it as the cap on Recent.
        /// </summary>
        public int RecentCnt
        {
            get { return recentCnt; }
            set { if (recentCnt != value) { recentCnt = value; NotifyPropertyChanged("RecentCnt"); } }
        }

        public int InIdxOfVSide
        {
            get { return inidxofvside; }
            set { if (inidxofvside != value) { inidxofvside = value; NotifyPropertyChanged("InIdxOfVSide"); } }
        }

        public double WarningTol_Total { get { return warningtol_total; } set { if (warningtol_total != value) { warningtol_total = value; NotifyPropertyChanged("WarningTol_Total"); } } }
        public double WarningTol_Distance { get { return warningtol_distance; } set { if (warningtol_distance != value) { warningtol_distance = value; NotifyPropertyChanged("WarningTol_Distance"); } } }

        /// <summary>
        /// Returns the same collection instance every time, so bound views see the Clear and Add
        /// calls made by the push handlers.
        /// </summary>
        public ObservableCollection<LanrotecData_CoatingSegmentHistory>  Recent { get { return m_coatingPartList; } }
        public LanrotecData_CoatingSegmentHistory Last { get { return last; } }
        public CoatingSegmentProfile Profile { get { return profile; } }
        #endregion

        #region Public Method
        /// <summary>
        /// Packs six editable parameters, but not RecentCnt, into one Pack_Params and writes them
        /// as the parameters member in a single call.
        /// </summary>
        public void Apply()
        {
            COATINGSEGMENT_OBJ_INTERFACE.Pack_Params pp = new COATINGSEGMENT_OBJ_INTERFACE.Pack_Params();
            pp.enable = Enable;
            pp.enSave = EnSave;
            pp.saveCnt = SaveCnt;
            pp.inIdxOfVSide = InIdxOfVSide;
            pp.warningtol_distance = WarningTol_Distance;
            pp.warningtol_total = WarningTol_Total;
            CurrObjSys.SetValueEx(mConn, mServerID, ID, (ushort)COATINGSEGMENT_OBJ_MEMBER.COATINGSEGMENT_OBJ_MEMBER_PARAMS, pp.ToBytes());
        }

        /// <summary>
        /// Sends Profile as it stands; PushGetValue parses into this same instance, so an incoming
        /// profile push overwrites edits not yet applied.
        /// </summary>
        public void ProfileApply()
        {
            CurrObjSys.SetValueEx(mConn, mServerID, ID, (ushort)COATINGSEGMENT_OBJ_MEMBER.COATINGSEGMENT_OBJ_MEMBER_PROFILE, Profile.ToBytes());
        }
        #endregion

        #region Property Changed Event
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        #endregion

    #region Virtual Function override
        public override void Dispose()
        {
            CurrObjSys.ObjRemove(this, mConn);
        }


        /// <summary>
        /// The connection is stored even when it is down, so later Apply calls and Dispose use the
        /// most recent one.
        /// </summary>
        public override void ConnectNotify(IFConn from)
        {
            mConn = from;

            if (from.IsConnected)
            {
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)COATINGSEGMENT_OBJ_MEMBER.COATINGSEGMENT_OBJ_MEMBER_PARAMS);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)COATINGSEGMENT_OBJ_MEMBER.COATINGSEGMENT_OBJ_MEMBER_PROFILE);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)COATINGSEGMENT_OBJ_MEMBER.COATINGSEGMENT_OBJ_MEMBER_LAST_HISTORY);
                // The recent history arrives through PushCallFunction, not PushGetValue, and rebuilds
                // Recent from scratch.
                CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)COATINGSEGMENT_OBJ_FUNC.COATINGSEGMENT_OBJ_FUNC_RECENT_HISTORY, null);
                // A mask with all bits set subscribes to every notice this object can raise.
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.SENSE_CONFIG_NONE);
            }
        }

        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case (ushort)COATINGSEGMENT_OBJ_MEMBER.COATINGSEGMENT_OBJ_MEMBER_PARAMS:
                    {
                        COATINGSEGMENT_OBJ_INTERFACE.Pack_Params d = new COATINGSEGMENT_OBJ_INTERFACE.Pack_Params();
                        // A packet that fails to parse is dropped and all current parameter values
                        // are kept.
                        if (!d.TryParse(infodata))
                            return;
                        Enable = d.enable;
                        EnSave = d.enSave;
                        SaveCnt = d.saveCnt;
                        RecentCnt = d.recentCnt;
                        InIdxOfVSide = d.inIdxOfVSide;
                        WarningTol_Distance = d.warningtol_distance;
                        WarningTol_Total = d.warningtol_total;

                        break;
                    }
                case (ushort)COATINGSEGMENT_OBJ_MEMBER.COATINGSEGMENT_OBJ_MEMBER_PROFILE:
                    {
                        int idx;
                        // Profile is parsed in place; the end offset in idx is not used.
                        if (!Profile.TryParse(infodata, 0, out idx))
                            return;
                        break;
                    }
                case (ushort)COATINGSEGMENT_OBJ_MEMBER.COATINGSEGMENT_OBJ_MEMBER_LAST_HISTORY:
                    {
                        int idx;
                        // Last is updated in place, and the same bytes are parsed again into a
                        // separate copy below, so the Recent entry is not the Last object that the
                        // next push overwrites.
                        if (!Last.TryParse(infodata, 0, out idx))
                            return;
                        // A record is appended only when Recent already holds entries and it is
                        // newer than the newest one, so a repeated push of the same record is
                        // skipped; while Recent is empty, only the recent-history reply fills it.
                        if (Recent.Count > 0)
                        {
                            if (Last.Time > Recent.Last().Time)
                            {
                                LanrotecData_CoatingSegmentHistory copy = new LanrotecData_CoatingSegmentHistory();
                                // The same bytes already parsed into Last, so the result of this
                                // parse is not checked.
                                copy.TryParse(infodata, 0, out idx);
                                ToSaveList(copy);
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Unsolicited notices use the same member IDs, so they share the decoding in PushGetValue.
        /// </summary>
        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            PushGetValue(from, srcid, infoid, infodata);
        }

        public override void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata, object AsyncDelegate, object AsyncState)
        {
            switch (funcid)
            {
                case (ushort)COATINGSEGMENT_OBJ_FUNC.COATINGSEGMENT_OBJ_FUNC_RECENT_HISTORY:
                    {
                        COATINGSEGMENT_OBJ_INTERFACE.Pack_Recent te = new COATINGSEGMENT_OBJ_INTERFACE.Pack_Recent();
                        if (!te.TryParse(infodata))
                            return;

                        // Clearing first makes a reply after reconnect replace the list instead of
                        // appending to it.
                        Recent.Clear();
                        // Entries go through ToSaveList, so with RecentCnt 20 a reply of 25
                        // records keeps only the last 20.
                        for (int i = 0; i < te.data.Count(); ++i)
                            ToSaveList(te.data[i]);
                    }
                    break;
            }
        }

   #endregion
        /// <summary>
        /// Appends at the end and removes index 0 once the count exceeds RecentCnt. With RecentCnt
        /// 0, every added entry is removed at once. Only one entry is removed per call, so a list
        /// already above a lowered RecentCnt keeps its size.
        /// </summary>
        private void ToSaveList(LanrotecData_CoatingSegmentHistory coatingpart)
        {
            Recent.Add(coatingpart);
            if (Recent.Count > RecentCnt)
                Recent.RemoveAt(0);
        }

        private FObjBase.IFConn mConn;
        private uint mServerID;

        private double warningtol_total,warningtol_distance;

        private bool enable = false;
        private bool ensave = false;
        /// <summary>
        /// These defaults apply until the first parameters reply arrives.
        /// </summary>
        private int savecnt = 500,recentCnt =20;
        private int inidxofvside = 11;

        private ObservableCollection<LanrotecData_CoatingSegmentHistory> m_coatingPartList
            = new ObservableCollection<LanrotecData_CoatingSegmentHistory>();

        private LanrotecData_CoatingSegmentHistory last = new LanrotecData_CoatingSegmentHistory();
        private CoatingSegmentProfile profile = new CoatingSegmentProfile();
    }
}
