/*
 * Keeps the set of currently active warnings, drives one alarm output bit on the device given to
 * Init, and logs each accepted warning event. Add filters an event by type through the white and
 * black lists and merges it into the active list by type and code according to its state. It then
 * appends the event to a 20-entry recent list and, when EnSave is set, to a history store.
 * UpdateCurr runs from a repeating 0.2 s poll started in the constructor and from each Add call.
 * It expires one-shot warnings, mirrors the newest active warning into the Err properties, and
 * rings or quiets the output. Output index, duration, enable flags and both lists are saved to and
 * loaded from an XML file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Misc;
using System.Collections.ObjectModel;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.RemoteHistory;
using System.ComponentModel;
using LANROTEC.Thick.Base.IService;
using FObjBase;

namespace LANROTEC.Thick.Base.Server
{
    public class WarningSystem : ISaveToXml, INotifyPropertyChanged, IWarningService, IWarningServiceSimple
    {
        /// <summary>
        /// This is the device whose OStatus and SetOutput drive the alarm. Only Init sets it, so
        /// Init must run before Reset, Ring or Quiet, each of which reads it.
        /// </summary>
        BriveNia.IQuaviVo mflyad;
        /// <summary>
        /// One-based output number: the device bit used is this value minus one, so the default 4
        /// addresses bit 3.
        /// </summary>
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
        /// Seconds a ONCE warning stays active after its last report before UpdateCurr drops it.
        /// </summary>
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
        bool enable;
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
        bool ensave;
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
        int outIdxOfWarning = 4;
        int duration = 5;
        /// <summary>
        /// Time of the last Quiet that actually switched the output. UpdateCurr rings only when the
        /// newest active warning carries a later time, so a quieted alarm stays silent until then.
        /// </summary>
        DateTime dtQuiet = DateTime.MinValue;
        RemoteHistory.History<LanrotecData_WarningHistory> mHistory;
        /// <summary>
        /// Holds the active warnings, at most one per ErrType and ErrCode pair, in the order they
        /// were first added. Entries are clones, separate from the objects placed in ReasonList.
        /// </summary>
        List<LanrotecData_WarningHistory> mCurr = new List<LanrotecData_WarningHistory>();

        /// <summary>
        /// Recent accepted events, capped at 20 with the oldest removed first; OFF events appear
        /// here too.
        /// </summary>
        ObservableCollection<LanrotecData_WarningHistory> reasonlist = new ObservableCollection<LanrotecData_WarningHistory>();
        public ObservableCollection<LanrotecData_WarningHistory> ReasonList
        {
            get { return reasonlist; }
        }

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
        /// Relative file name used unless the constructor is given a non-empty path.
        /// </summary>
        string param_path = "warningsystem.xml";

        public WarningSystem()
        {
            Default();
            // This constructor does not call Load, so it starts from the defaults only.
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.REPEAT, () => { UpdateCurr(); },TimeSpan.FromSeconds(0.2));
        }

        public WarningSystem(string param_path)
        {
            if (!string.IsNullOrEmpty(param_path)) this.param_path = param_path;

            Default();
            // Load runs after Default, so saved values replace the defaults, while the history
            // store created in Default remains.
            Load();
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.REPEAT, () => { UpdateCurr(); }, TimeSpan.FromSeconds(0.2));
        }

        void Default()
        {
            Enable = true;
            EnSave = false;
            // The history store is named warning_history and limited to 500 rows through SaveRows.
            mHistory = new LANROTEC.Thick.RemoteHistory.History<LanrotecData_WarningHistory>("warning_history");
            mHistory.SaveRows = 500;
            OutIdxOfWarning = 4;
            Duration = 5;
        }

        public void Init(BriveNia.IQuaviVo quavivo)
        {
            mflyad = quavivo;
        }

        /// <summary>
        /// If the output bit is currently set, a one-shot ring test warning is added, which lets
        /// the next UpdateCurr ring; otherwise the output is quieted.
        /// </summary>
        public void Reset()
        {
            if (MyBase.CHECKBIT(mflyad.OStatus, OutIdxOfWarning - 1))
            {
                Add(ERRNOs.BASE_ERRNO_RINGTEST.Type, ERRNOs.BASE_ERRNO_RINGTEST.Code, ERRNOs.BASE_ERRNO_RINGTEST.Descrption, ERR_STATE.ONCE);
            }
            else
            {
                Quiet();
            }
        }

        DateTime errtime=DateTime.MinValue;
        /// <summary>
        /// Unlike ErrType, ErrCode and ErrDescription, this setter is public. UpdateCurr overwrites
        /// it while a warning is active and leaves it unchanged when none is.
        /// </summary>
        public DateTime ErrTime
        {
            get { return errtime; }
            set { if (errtime != value) { errtime = value; NotifyPropertyChanged("ErrTime"); } }
        }

        byte errtype = 0;
        public byte ErrType
        {
            get { return errtype; }
            private set
            {
                if (errtype != value)
                {
                    errtype = value;
                    NotifyPropertyChanged("ErrType");
                }
            }
        }

        byte errcode = 0;
        public byte ErrCode
        {
            get { return errcode; }
            private set
            {
                if (errcode != value)
                {
                    errcode = value;
                    NotifyPropertyChanged("ErrCode");
                }
            }
        }
        
        string errdescription = "";
        public string ErrDescription
        {
            get { return errdescription; }
            private set
            {
                if (errdescription != value)
                {
                    errdescription = value;
                    NotifyPropertyChanged("ErrDescription");
                }
            }
        }

        public void Add(byte errtype, byte errcode, string description, ERR_STATE state)
        {
            LanrotecData_WarningHistory reason = new LanrotecData_WarningHistory();
            reason.Time = DateTime.Now;
            reason.ErrType = errtype;
            reason.ErrCode = errcode;
            reason.Description = description;
            reason.State = state;

            // Rejected events change nothing: they are not merged, listed or saved.
            if (!CheckValid(reason)) return;
            

            LanrotecData_WarningHistory currErrType = null;
            // The lookup matches on ErrType and ErrCode only; the description does not identify a
            // warning.
            if (mCurr.Count > 0) currErrType = mCurr.Find(e => (e.ErrType == errtype && e.ErrCode == errcode));
            switch (state)
            {
                // ONCE either adds the warning or refreshes the existing entry's state, time and
                // description. That restarts its Duration countdown and can ring again if it is
                // the newest entry.
                case ERR_STATE.ONCE:
                    if (currErrType == null)
                    {
                        mCurr.Add(reason.Clone());
                    }
                    else
                    {
                        currErrType.State = state;
                        currErrType.Time = reason.Time;
                        currErrType.Description = reason.Description;
                    }
                    break;
                case ERR_STATE.ON:
                    if (currErrType == null)
                    {
                        mCurr.Add(reason.Clone());
                    }
                    else
                    {
                        // A repeated ON for a pair already active returns before logging, so
                        // ReasonList and history record only the first ON.
                        return;
                    }
                    break;
                case ERR_STATE.OFF:
                    // OFF for a pair that is not active is ignored and not logged.
                    if (currErrType == null)
                    {
                        return;
                    }
                    else
                    {
                        currErrType.State = state;
                        // OFF removes the pair whatever its earlier state, including a pending
                        // ONCE.
                        mCurr.Remove(currErrType);
                    }
                    break;
            }
                        
            ReasonList.Add(reason);
            if (ReasonList.Count > 20) ReasonList.RemoveAt(0);

            if (EnSave) mHistory.Add(reason);

            // Runs at once so the Err properties and output reflect this event without waiting for
            // the next poll.
            UpdateCurr();
        }

        public void Add(ERRNO errno, ERR_STATE state)
        {
            Add(errno.Type, errno.Code, errno.Descrption, state);
        }

        

        /// <summary>
        /// Apply only saves the settings; it touches no active warning and no output.
        /// </summary>
        public void Apply()
        {
            Save();
        }
        public void Save()
        {
            SaveToXmlHepler.Save(param_path, this);
        }
        public bool Load()
        {
            return SaveToXmlHepler.Load(param_path, this);

        }

        void UpdateCurr()
        {
            //淘汰过期的
            if (mCurr.Count > 0)
            {
                // i is decremented after RemoveAt so the element that shifted into slot i is also
                // checked. Example: with Duration 5, a ONCE entry stamped at t is removed on the
                // first pass after t plus 5 s; ON entries never expire here.
                for (int i = 0; i < mCurr.Count; i++ )
                {
                    if (mCurr[i].State == ERR_STATE.ONCE)
                    {
                        if (DateTime.Now - mCurr[i].Time > TimeSpan.FromSeconds(Duration))
                        {
                            mCurr.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }

            if (mCurr.Count > 0)
            {
                // The last entry is the most recently added pair, not the most recently refreshed
                // one, because ONCE updates edit entries in place.
                LanrotecData_WarningHistory reason = mCurr.Last();                

                ErrTime = reason.Time;
                ErrType = reason.ErrType;
                ErrCode = reason.ErrCode;
                ErrDescription = reason.Description;

                if (ErrTime > dtQuiet)
                {
                    // Enable only stops ringing; the Err properties are still updated and Quiet
                    // still runs when the list empties.
                    if (Enable) Ring();
                }
            }
            else
            {
                ErrType = 0;
                ErrCode = 0;
                ErrDescription = "";

                Quiet();
            }

        }

        bool CheckValid(LanrotecData_WarningHistory reason)
        {
            // Type 0 is always accepted, whatever the lists hold.
            if (reason.ErrType == 0) return true;

            //白名单优先
            int white_n = WhiteList.Count();
            // A non-empty white list decides alone and the black list is not consulted. Example:
            // with white list {3} and black list {3}, type 3 is accepted and type 5 rejected.
            if (white_n > 0)
            {
                if (!WhiteList.Contains(reason.ErrType)) return false;
                else return true;
            }

            int black_n = BlackList.Count();
            if (black_n > 0)
            {
                if (!BlackList.Contains(reason.ErrType)) return true;
                else return false;
            }

            return true;
        }

        void Ring()
        {
            // Acts only while the bit at OutIdxOfWarning minus one is set in OStatus. It then
            // calls SetOutput with that bit as the first argument and its complement as the
            // second; Quiet is the mirror case.
            if (MyBase.CHECKBIT(mflyad.OStatus, OutIdxOfWarning - 1))
            {
                mflyad.SetOutput((ushort)MyBase.BIT(OutIdxOfWarning - 1), (ushort)~MyBase.BIT(OutIdxOfWarning - 1));
            }
        }

        public void Quiet()
        {
            // Acts only while the bit is clear and passes the bit as both arguments. It records
            // dtQuiet only when it acts, so quieting an already quiet output leaves dtQuiet
            // unchanged.
            if (!MyBase.CHECKBIT(mflyad.OStatus, OutIdxOfWarning - 1))
            {
                dtQuiet = DateTime.Now;
                mflyad.SetOutput((ushort)MyBase.BIT(OutIdxOfWarning - 1), (ushort)MyBase.BIT(OutIdxOfWarning - 1));
            }
        }
        
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The field target keeps the event's backing delegate field out of binary serialization of
        /// this object.
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// These are the properties written and read by SaveToXmlHepler; the Err state, ReasonList
        /// and active warnings are not persisted.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[] { "OutIdxOfWarning", "Duration", "Enable", "EnSave", "WhiteList", "BlackList" };
        }
    }
}
