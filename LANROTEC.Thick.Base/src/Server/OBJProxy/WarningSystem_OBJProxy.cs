/*
 * Serves a warning system to remote clients, using the layouts in WARNING_OBJ_INTERFACE. Parameter
 * changes and changes to the current error each schedule a push built through GetValue. Additions
 * to the reason list push only the entries added since the last such push. CallFunction resets,
 * adds or quiets warnings, and SetValue replaces the parameters and lists before calling Apply.
 */
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using LANROTEC.Thick.Base.Common;
using FObjBase;
using static FObjBase.PollModule;
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Specialized;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    public class WarningSystem_OBJProxy : FObj
    {
        private const int MARKNO_PUSH_PARAMS = 1;
        private const int MARKNO_PUSH_REASONLIST = 2;
        private const int MARKNO_PUSH_CURR = 3;

        WarningSystem mWarningSystem = null;

        /// <summary>
        /// Number of reason-list additions not yet pushed. It goes up by one on each Add event and
        /// returns to 0 once the push task has sent the entries.
        /// </summary>
        private int reasonlist_newcnt = 0;

        public WarningSystem_OBJProxy(int objsys_idx, WarningSystem warningSystem)
            : base(objsys_idx)
        {
            this.ID = WARNING_OBJ_INTERFACE.ID;

            mWarningSystem = warningSystem;
            mWarningSystem.PropertyChanged += new PropertyChangedEventHandler(mWarningSystem_PropertyChanged);
            mWarningSystem.ReasonList.CollectionChanged += new NotifyCollectionChangedEventHandler(ReasonList_CollectionChanged);
        }
        void ReasonList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions are pushed from here; removals or resets of the list send nothing.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // The count is kept outside the task, so the task sends every addition made before
                // it runs, however many events led to it.
                reasonlist_newcnt++;
                PollModule.Current.Poll_JustOnce(new PollHandler(delegate
                {
                    WARNING_OBJ_INTERFACE.Pack_ReasonList args = new WARNING_OBJ_INTERFACE.Pack_ReasonList();
                    // Clamps the count to the list size, for example when entries were removed in
                    // the meantime, so the start index below never goes negative.
                    if (reasonlist_newcnt > mWarningSystem.ReasonList.Count())
                        reasonlist_newcnt = mWarningSystem.ReasonList.Count();

                    args.list = new LanrotecData_WarningHistory[reasonlist_newcnt];
                    for (int i = 0; i < args.list.Count(); i++)
                    {
                        // Takes the newest entries in their list order. For example, with 10
                        // entries and 3 new ones, i = 0..2 gives indices 7, 8 and 9.
                        int index = mWarningSystem.ReasonList.Count() - reasonlist_newcnt + i;
                        args.list[i] = mWarningSystem.ReasonList[index];
                    }

                    // Reset before the push so the next Add event starts a fresh count.
                    reasonlist_newcnt = 0;
                    CurrObjSys.PushObjInfoEx(this, WARNING_OBJ_INTERFACE.PUSH_REASONLIST, args.ToBytes());
                }), this, MARKNO_PUSH_REASONLIST);
            }
        }
        void mWarningSystem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any parameter change pushes the full Pack_Params, lists included.
            if (e.PropertyName == "OutIdxOfWarning" || e.PropertyName == "Duration" || e.PropertyName == "Enable" || e.PropertyName == "EnSave" || e.PropertyName == "WhiteList" || e.PropertyName == "BlackList")
            {
                PollModule.Current.Poll_JustOnce(new PollHandler(delegate
                {
                    byte[] infodata = null;
                    GetValue(null, 0, WARNING_OBJ_INTERFACE.GET_PARAMS, out infodata);
                    CurrObjSys.PushObjInfoEx(this, WARNING_OBJ_INTERFACE.PUSH_PARAMS, infodata);
                }), this, MARKNO_PUSH_PARAMS);
            }
            else if (e.PropertyName == "ErrTime" || e.PropertyName == "ErrType" || e.PropertyName == "ErrCode" || e.PropertyName == "ErrDescription")
            {
                // The four error fields make up the current warning record, so a change to any of
                // them pushes the whole record.
                PollModule.Current.Poll_JustOnce(new PollHandler(delegate
                {
                    byte[] infodata = null;
                    GetValue(null, 0, WARNING_OBJ_INTERFACE.GET_CURR, out infodata);
                    CurrObjSys.PushObjInfoEx(this, WARNING_OBJ_INTERFACE.PUSH_CURR, infodata);
                }), this, MARKNO_PUSH_CURR);
            }
        }

        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case WARNING_OBJ_INTERFACE.DO_RESET:
                    {
                        mWarningSystem.Reset();
                    }
                    break;
                case WARNING_OBJ_INTERFACE.DO_ADD:
                    {
                        LanrotecData_WarningHistory args = new LanrotecData_WarningHistory();
                        int incre;
                        // The payload is one warning record, and the call is ignored if it fails
                        // to parse. Add receives its ErrType, ErrCode, Description and State; its
                        // Time is not used.
                        if (!args.TryParse(infodata, 0, out incre)) break;
                        mWarningSystem.Add(args.ErrType, args.ErrCode, args.Description, args.State);
                    }
                    break;
                case WARNING_OBJ_INTERFACE.DO_QUIET:
                    {
                        mWarningSystem.Quiet();
                    }
                    break;
            }
        }

        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            switch (memid)
            {
                case WARNING_OBJ_INTERFACE.GET_PARAMS:
                    {
                        WARNING_OBJ_INTERFACE.Pack_Params args = new WARNING_OBJ_INTERFACE.Pack_Params();
                        args.outIdxOfWarning = mWarningSystem.OutIdxOfWarning;
                        args.duration = mWarningSystem.Duration;
                        args.enable = mWarningSystem.Enable;
                        args.enSave = mWarningSystem.EnSave;
                        args.whitelist = mWarningSystem.WhiteList.ToArray();
                        args.blacklist = mWarningSystem.BlackList.ToArray();
                        infodata = args.ToBytes();
                    }
                    break;
                case WARNING_OBJ_INTERFACE.GET_REASONLIST:
                    {
                        WARNING_OBJ_INTERFACE.Pack_ReasonList args = new WARNING_OBJ_INTERFACE.Pack_ReasonList();
                        // Sends the whole reason list, unlike the push, which sends only new
                        // entries.
                        args.list = mWarningSystem.ReasonList.ToArray();
                        infodata = args.ToBytes();
                    }
                    break;
                case WARNING_OBJ_INTERFACE.GET_CURR:
                    {
                        // The current warning is sent in the same record layout as reason-list
                        // entries, filled from the system's current error fields.
                        LanrotecData_WarningHistory args = new LanrotecData_WarningHistory();
                        args.ErrType = mWarningSystem.ErrType;
                        args.ErrCode = mWarningSystem.ErrCode;
                        args.Time = mWarningSystem.ErrTime;
                        args.Description = mWarningSystem.ErrDescription;
                        infodata = args.ToBytes();
                    }
                    break;
                default:
                    {
                        infodata = null;
                        break;
                    }
            }
        }

        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case WARNING_OBJ_INTERFACE.SET_PARAMS:
                    {
                        WARNING_OBJ_INTERFACE.Pack_Params args = new WARNING_OBJ_INTERFACE.Pack_Params();
                        // A successful parse always leaves both arrays set, though possibly empty,
                        // and the loops below rely on that.
                        if (!args.TryParse(infodata)) return;

                        mWarningSystem.Enable = args.enable;
                        mWarningSystem.EnSave = args.enSave;
                        mWarningSystem.OutIdxOfWarning = args.outIdxOfWarning;
                        mWarningSystem.Duration = args.duration;

                        // Each list is cleared and refilled, so the client's lists replace the old
                        // contents instead of adding to them.
                        mWarningSystem.WhiteList.Clear();
                        for (int i = 0; i < args.whitelist.Count(); i++)
                            mWarningSystem.WhiteList.Add(args.whitelist[i]);

                        mWarningSystem.BlackList.Clear();
                        for (int i = 0; i < args.blacklist.Count(); i++)
                            mWarningSystem.BlackList.Add(args.blacklist[i]);

                        // Apply runs once, after every field and list has been written.
                        mWarningSystem.Apply();
                    }
                    break;
                default:
                    {
                        break;
                    }
            }
        }
    }
}
