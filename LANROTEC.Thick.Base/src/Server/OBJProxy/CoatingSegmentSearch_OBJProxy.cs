/*
 * Connects a coating segment search object to remote clients: its settings, its profile, its
 * latest result and, through a second proxy, its history. Three event sources lead to pushes.
 * Service property changes push the settings under a mark, or push LAST at once. Any Profile
 * change pushes the whole profile. Each addition to Recent pushes the newest item as LAST.
 * GetValue packs each group from current state. SetValue writes the settings or the profile and
 * then calls Apply or ProfileApply. CallFunction sends the whole Recent list only to the client
 * that asked for it.
 */
using System;
using System.Linq;
using FObjBase;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using LANROTEC.Thick.RemoteHistory;
using LANROTEC.Thick.Base.Common;
using Misc;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    /// <summary>
    /// Publishes coating segment settings, profile and results, and also publishes the segment
    /// history through a second proxy.
    /// </summary>
    public class CoatingSegmentSearch_OBJProxy : FObj
    {
        /// <summary>
        /// Typed as the concrete CoatingSegmentSearch. The proxy uses its mHistory field, its
        /// Profile and Recent objects and its properties directly.
        /// </summary>
        CoatingSegmentSearch mCoatingSegmentService;

        /// <summary>
        /// Created in the constructor with the history id and the service's mHistory. Keeping it in
        /// a field holds a reference to it for as long as this proxy lives.
        /// </summary>
        RemoteHistory_OBJProxy mRemoteHistoryOBJProxy;


        /// <summary>
        /// Each mark identifies one kind of scheduled push, so a settings push and a profile push
        /// are scheduled separately and do not replace each other.
        /// </summary>
        const int MARKNO_PUSH_PARAMS = 1;
        const int MARKNO_PUSH_PROFILE = 2;
        const int MARKNO_PUSH_LAST = 3;
        public CoatingSegmentSearch_OBJProxy(int objsys_idx, CoatingSegmentSearch coatingSegmentService)
            : base(objsys_idx)
        {
            ID = COATINGSEGMENT_OBJ_INTERFACE.BASE_MODULE_COATINGSEGMENT;

            mCoatingSegmentService = coatingSegmentService;
            // The history proxy lives on the same object system and serves the service's mHistory.
            mRemoteHistoryOBJProxy = new RemoteHistory_OBJProxy(objsys_idx, OBJ_INTERFACE_ID.CS_HISTORY_ID, mCoatingSegmentService.mHistory);
            mCoatingSegmentService.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(mCoatingSegmentService_PropertyChanged);
            // Profile raises its own PropertyChanged event, separate from the service's, so it
            // needs its own subscription for profile edits to reach clients.
            mCoatingSegmentService.Profile.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Profile_PropertyChanged);

            // Recent must support collection-change notification. Its additions are a second path,
            // beside the "Last" property, by which LAST data is pushed.
            mCoatingSegmentService.Recent.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Recent_CollectionChanged);
        }

        /// <summary>
        /// e.NewItems is not read. The pushed bytes come from reading Recent again, and after an
        /// Add the collection is never empty, so Last() has an item to return.
        /// </summary>
        void Recent_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only additions push; removals from Recent, such as trimming to RecentCnt, push
            // nothing.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                // Recent.Last() is the item just added, sent as the LAST value.
                CurrObjSys.PushObjInfoEx(this, COATINGSEGMENT_OBJ_INTERFACE.COATINGSEGMENT_ADID_LAST, mCoatingSegmentService.Recent.Last().ToBytes());
            }
        }

        /// <summary>
        /// The handler ignores e.PropertyName. The lambda reads the profile through GetValue when
        /// it runs, so the push sends the profile as it is at that time.
        /// </summary>
        void Profile_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any change on Profile, whatever the property, pushes the whole profile, coalesced
            // under one mark.
            PollModule.Current.Poll_JustOnce(
                () =>
                {
                    byte[] data;
                    GetValue(null, 0, COATINGSEGMENT_OBJ_INTERFACE.COATINGSEGMENT_ADID_PROFILE, out data);
                    CurrObjSys.PushObjInfoEx(this, COATINGSEGMENT_OBJ_INTERFACE.COATINGSEGMENT_ADID_PROFILE, data);
                }
            , this, MARKNO_PUSH_PROFILE);
        }

        /// <summary>
        /// "Last" and the settings names are handled here. Any other name, such as a Profile or
        /// Recent change, does nothing, because those have their own handlers.
        /// </summary>
        void mCoatingSegmentService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Mmpr starts a push, but it is not part of the params pack.
            if (e.PropertyName == "Enable"
                || e.PropertyName == "EnSave"
                || e.PropertyName == "SaveCnt"
                || e.PropertyName == "RecentCnt"
                || e.PropertyName == "InIdxOfVSide"
                || e.PropertyName == "Mmpr"
                || e.PropertyName == "WarningTol_Total"
                || e.PropertyName == "WarningTol_Distance")
            {
                PollModule.Current.Poll_JustOnce(
                    () =>
                    {
                        byte[] data;
                        GetValue(null, 0, COATINGSEGMENT_OBJ_INTERFACE.COATINGSEGMENT_ADID_PARAMS, out data);
                        CurrObjSys.PushObjInfoEx(this, COATINGSEGMENT_OBJ_INTERFACE.COATINGSEGMENT_ADID_PARAMS, data);
                    }
                , this, MARKNO_PUSH_PARAMS);
            }
            else if (e.PropertyName == "Last")
            {
                // Last is pushed at once, not coalesced, so every new result gets to clients.
                byte[] data;
                // If Last is still null, GetValue returns null, and null is what gets pushed.
                GetValue(null, 0, COATINGSEGMENT_OBJ_INTERFACE.COATINGSEGMENT_ADID_LAST, out data);
                CurrObjSys.PushObjInfoEx(this, COATINGSEGMENT_OBJ_INTERFACE.COATINGSEGMENT_ADID_LAST, data);
            }
        }

        /// <summary>
        /// Client reads and all push paths come through here. Settings are packed field by field,
        /// while the profile and the last result serialize themselves through their own ToBytes.
        /// </summary>
        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case COATINGSEGMENT_OBJ_INTERFACE.COATINGSEGMENT_ADID_PARAMS:
                    {
                        // The pack carries seven fields. Mmpr is not one of them, so a push set
                        // off by Mmpr resends the unchanged settings.
                        COATINGSEGMENT_OBJ_INTERFACE.Pack_Params data = new COATINGSEGMENT_OBJ_INTERFACE.Pack_Params()
                        {
                            enable = mCoatingSegmentService.Enable,
                            enSave = mCoatingSegmentService.EnSave,
                            saveCnt = mCoatingSegmentService.SaveCnt,
                            recentCnt = mCoatingSegmentService.RecentCnt,
                            inIdxOfVSide = mCoatingSegmentService.InIdxOfVSide,
                            warningtol_distance=mCoatingSegmentService.WarningTol_Distance,
                            warningtol_total=mCoatingSegmentService.WarningTol_Total
                        };
                        infodata = data.ToBytes();
                    } break;
                case COATINGSEGMENT_OBJ_INTERFACE.COATINGSEGMENT_ADID_PROFILE:
                    infodata = mCoatingSegmentService.Profile.ToBytes();
                    break;
                case COATINGSEGMENT_OBJ_INTERFACE.COATINGSEGMENT_ADID_LAST:
                    // Before any result exists, LAST yields null data.
                    if (mCoatingSegmentService.Last != null)
                    {
                        infodata = mCoatingSegmentService.Last.ToBytes();
                    }
                    else { infodata = null; }
                    break;
                // Any other id returns null, including the history id, which the separate history
                // proxy serves.
                default: infodata = null; break;
            }
        }

        /// <summary>
        /// Only settings and the profile can be written. A write to LAST or to any other id is
        /// ignored.
        /// </summary>
        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case COATINGSEGMENT_OBJ_INTERFACE.COATINGSEGMENT_ADID_PARAMS:
                    {
                        COATINGSEGMENT_OBJ_INTERFACE.Pack_Params data = new COATINGSEGMENT_OBJ_INTERFACE.Pack_Params();
                        if (data.TryParse(infodata))
                        {
                            mCoatingSegmentService.Enable = data.enable;
                            mCoatingSegmentService.EnSave = data.enSave;
                            mCoatingSegmentService.SaveCnt = data.saveCnt;
                            mCoatingSegmentService.RecentCnt = data.recentCnt;
                            mCoatingSegmentService.InIdxOfVSide = data.inIdxOfVSide;
                            mCoatingSegmentService.WarningTol_Distance = data.warningtol_distance;
                            mCoatingSegmentService.WarningTol_Total = data.warningtol_total;
                            // Called only after all seven fields are set, so Apply sees the
                            // complete new settings and not a mix of old and new.
                            mCoatingSegmentService.Apply();
                        }
                    } break;
                case COATINGSEGMENT_OBJ_INTERFACE.COATINGSEGMENT_ADID_PROFILE:
                    {
                        // Receives how many bytes TryParse consumed. Here it is not used after the
                        // call.
                        int use;
                        // TryParse fills Profile in place; ProfileApply runs only if parsing
                        // succeeds.
                        if (mCoatingSegmentService.Profile.TryParse(infodata, 0, out use))
                        {
                            mCoatingSegmentService.ProfileApply();
                        }
                    } break;
               
                default: break;
            }
        }

        /// <summary>
        /// Only the RECENT function is answered. Any other funcid gets no reply.
        /// </summary>
        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case COATINGSEGMENT_OBJ_INTERFACE.COATINGSEGMENT_FUNC_RECENT:
                    {
                        COATINGSEGMENT_OBJ_INTERFACE.Pack_Recent data = new COATINGSEGMENT_OBJ_INTERFACE.Pack_Recent();
                        // Recent is copied to an array, and the reply goes to the caller only, not
                        // to every client.
                        data.data = mCoatingSegmentService.Recent.ToArray();

                        // Passing back from, srcid, magic and funcid addresses the reply to the
                        // requesting connection and lets that client match it to its call.
                        CurrObjSys.PushCallFunctionEx(from, srcid, ID, magic, funcid, data.ToBytes());
                    }
                    break;
            }
        }

    }
}
