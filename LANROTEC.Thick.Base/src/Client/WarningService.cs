/*
 * Mirrors the warning settings and the warning history of a remote object identified by
 * WARNING_OBJ_INTERFACE.ID. Edits to the properties and lists stay local until Apply packs all of
 * them into one PARAM write. After connecting, PARAM and REASONLIST are fetched as full snapshots
 * through PushGetValue. Pushed PARAM updates take the same path. Pushed REASONLIST updates are
 * appended to the local history and trimmed to ReasonListSize.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using FObjBase;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.Client
{
    public class WarningService : FObj,IWarningService,INotifyPropertyChanged
    {
        IFConn mConn = null;
        uint mServerID;
        public WarningService()
        {
            // The same server object that WarningServiceSimple talks to.
            mServerID = WARNING_OBJ_INTERFACE.ID;
        }
        private int outIdxOfWarning;
        public int OutIdxOfWarning
        {
            get { return outIdxOfWarning; }
            set
            {
                if (outIdxOfWarning != value)
                {
                    outIdxOfWarning = value;
                    NotifyPropertyChanged("OutIdxOfWarning");
                }
            }
        }

        /// <summary>
        /// Duration starts at 5 and Enable and EnSave at false; these hold until the first PARAM
        /// packet arrives.
        /// </summary>
        private int duration = 5;
        public int Duration
        {
            get { return duration; }
            set
            {
                if (duration != value)
                {
                    duration = value;
                    NotifyPropertyChanged("Duration");
                }
            }
        }

        bool enable = false;
        public bool Enable
        {
            get { return enable; }
            set
            {
                if (enable != value)
                {
                    enable = value;
                    NotifyPropertyChanged("Enable");
                }
            }
        }

        private bool ensave = false;
        public bool EnSave
        {
            get { return ensave; }
            set
            {
                if (ensave != value)
                {
                    ensave = value;
                    NotifyPropertyChanged("EnSave");
                }
            }
        }

        /// <summary>
        /// The lists are exposed as mutable collections; adding or removing items changes nothing
        /// on the server until Apply.
        /// </summary>
        ObservableCollection<int> whitelist = new ObservableCollection<int>();
        public ObservableCollection<int> WhiteList
        {
            get { return whitelist; }
        }

        ObservableCollection<int> blacklist = new ObservableCollection<int>();
        public ObservableCollection<int> BlackList
        {
            get { return blacklist; }
        }

        /// <summary>
        /// Caps the history at 40 entries, but only in PushInfo; a full REASONLIST reply in
        /// PushGetValue is kept whole whatever its size.
        /// </summary>
        int ReasonListSize = 40;
        ObservableCollection<LanrotecData_WarningHistory> reasonlist = new ObservableCollection<LanrotecData_WarningHistory>();
        public ObservableCollection<LanrotecData_WarningHistory> ReasonList
        {
            get { return reasonlist; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        /// <summary>
        /// Every setting is sent together, so Apply after changing one value also resends the rest
        /// as currently held. ToArray takes a snapshot of each list at call time.
        /// </summary>
        public void Apply()
        {
            WARNING_OBJ_INTERFACE.Pack_Params param = new WARNING_OBJ_INTERFACE.Pack_Params();
            param.outIdxOfWarning = this.OutIdxOfWarning;
            param.duration = this.Duration;
            param.enable = this.Enable;
            param.enSave = this.EnSave;
            param.whitelist = this.WhiteList.ToArray();
            param.blacklist = this.BlackList.ToArray();
            CurrObjSys.SetValueEx(mConn, mServerID, ID, (ushort)WARNING_OBJ_INTERFACE.MEMBER.PARAM, param.ToBytes());
        }
        public void Reset()
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)WARNING_OBJ_INTERFACE.FUNCS.RESET, null);
        }
        #region 实体对象虚接口原型
        public override void Dispose()
        {
            this.CurrObjSys.ObjRemove(this, mConn);
        }
        /// <summary>
        /// Unlike ScanCorrService, this class issues the reads before SenseConfigEx.
        /// </summary>
        public override void ConnectNotify(IFConn from)
        {
            mConn = from;
            if (from.IsConnected)
            {
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)WARNING_OBJ_INTERFACE.MEMBER.PARAM);
                CurrObjSys.GetValueEx( mConn, mServerID, ID, (ushort)WARNING_OBJ_INTERFACE.MEMBER.REASONLIST );
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.DEFAULT);            
            }
        }
        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case (ushort)WARNING_OBJ_INTERFACE.MEMBER.PARAM:
                    {
                        WARNING_OBJ_INTERFACE.Pack_Params param = new WARNING_OBJ_INTERFACE.Pack_Params();
                        // On a failed parse the method returns, and all properties and lists keep
                        // their previous values.
                        if (!param.TryParse(infodata)) return;
                        this.OutIdxOfWarning = param.outIdxOfWarning;
                        this.Duration = param.duration;
                        this.Enable = param.enable;
                        this.EnSave = param.enSave;
                        // The lists are cleared and refilled item by item, so listeners get a
                        // reset followed by one add notification per entry.
                        WhiteList.Clear();
                        for(int i=0;i<param.whitelist.Count();i++)
                        {
                            WhiteList.Add(param.whitelist[i]);
                        }
                        BlackList.Clear();
                        for (int i = 0; i < param.blacklist.Count(); i++)
                        {
                            BlackList.Add(param.blacklist[i]);
                        }
                        
                    }
                    break;
                case (ushort)WARNING_OBJ_INTERFACE.MEMBER.REASONLIST:
                    {
                        WARNING_OBJ_INTERFACE.Pack_ReasonList pack = new WARNING_OBJ_INTERFACE.Pack_ReasonList();
                        if (!pack.TryParse(infodata)) return;
                        // A fetched history replaces the local one completely.
                        this.ReasonList.Clear();
                        for (int i = 0; i < pack.list.Count(); i++)
                            this.ReasonList.Add(pack.list[i]);
                    }
                    break;
            }
        }
        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            switch (infoid)
            {
                case (ushort)WARNING_OBJ_INTERFACE.MEMBER.PARAM:
                    // A pushed PARAM is a full snapshot, so it reuses the fetch handler.
                    PushGetValue(from, srcid, infoid, infodata);
                    break;
                case (ushort)WARNING_OBJ_INTERFACE.MEMBER.REASONLIST:
                    {
                        WARNING_OBJ_INTERFACE.Pack_ReasonList pack = new WARNING_OBJ_INTERFACE.Pack_ReasonList();
                        if (!pack.TryParse(infodata)) return;
                        // An empty pushed list clears the history; a non-empty one adds its
                        // entries after the existing ones.
                        if (pack.list.Count() == 0) this.ReasonList.Clear();
                        for (int i = 0; i < pack.list.Count(); i++)
                            this.ReasonList.Add(pack.list[i]);
                        //当收到的条数超过上限时，删除最早的条数
                        if (ReasonList.Count() > ReasonListSize)
                        {
                            // The oldest entries sit at index 0, so removing index 0 delnum times
                            // drops them. For example, 38 held plus 5 pushed gives 43, delnum is
                            // 3, and the first three entries go.
                            int delnum = ReasonList.Count() - ReasonListSize;
                            for (int i = 0; i < delnum; i++)
                                ReasonList.RemoveAt(0);

                        }
                    }
                    break;

            }
        }
        #endregion
    }
}
