/*
 * Tracks alarms by error code. ReasonList holds the alarms that are currently on, and Add keeps at
 * most one per code there. NewestList is a log of accepted state changes, kept in
 * warning_newest.csv through BufferStorage. Add turns an ON or OFF report into a change of
 * ReasonList plus a log entry, and Reset clears the active list unless the owner takes over
 * through ResetEvent.
 */
using System;
using System.ComponentModel;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;

namespace LANROTEC.OBJComponents.Server
{
    public class WarningSystem : IWarningService
    {
        public bool Enable
        {
            get { return _Enable; }
            set
            {
                if (_Enable == value) return;
                _Enable = value;
                NotifyPropertyChanged("Enable");
            }
        }
        bool _Enable;
        public IBuffer<LanrotecData_WarningHistory> ReasonList { get; }
        public IBuffer<LanrotecData_WarningHistory> NewestList { get; }

        /// <summary>
        /// When set, Reset calls this instead of clearing ReasonList.
        /// </summary>
        public Action ResetEvent;

        public WarningSystem()
        {
            this.Enable = true;
            this.ReasonList = new Buffer<LanrotecData_WarningHistory>();
            // The relative file name resolves against the process working directory. BufferStorage
            // loads the file here and saves it on its default five-minute timer.
            this.NewestList = new BufferStorage<LanrotecData_WarningHistory>("warning_newest.csv");
        }

        public void Reset()
        {
            // Raises ResetEvent where the owner set one; otherwise clears the active alarms (the
            // log stays: its screens clear it themselves).
            if (this.ResetEvent != null)
                this.ResetEvent();
            else
                ReasonList.Reset();
        }

        public void Add(byte errcode, string description, ERR_STATE state)
        {
            LanrotecData_WarningHistory warning = new LanrotecData_WarningHistory();
            warning.Time = DateTime.Now;
            warning.ErrCode = errcode;
            warning.Description = description;
            warning.State = state;

            LanrotecData_WarningHistory oldwarning = null;
            // The cast holds because the constructor creates both lists as Buffer or a subclass of
            // it.
            var buf = this.ReasonList as Buffer<LanrotecData_WarningHistory>;
            int recordid = 0;
            if (buf.Count > 0)
            {
                // Takes the first active entry with this code. Its ID is needed because Remove
                // works by ID.
                int idx = buf.list.FindIndex(e => e.ErrCode == errcode);
                if (idx >= 0)
                {
                    recordid = buf.GetID(idx);
                    oldwarning = buf.list[idx];
                }
            }
            // A repeated ON for an active code returns before logging, and so does an OFF for a
            // code that is not active, so only real changes reach NewestList. A state other than
            // ON or OFF matches no case and is only logged.
            switch (state)
            {
                case ERR_STATE.ON:
                    if (oldwarning == null) //老记录中没有对应的才加新记录
                        ((Buffer<LanrotecData_WarningHistory>)ReasonList).Add(warning.Clone());
                    else return;
                    break;
                case ERR_STATE.OFF:
                    if (oldwarning == null) return;
                    // The stored entry is marked OFF before removal, so BufferChanged subscribers
                    // receive it with the new state.
                    oldwarning.State = state;
                    ((Buffer<LanrotecData_WarningHistory>)ReasonList).Remove(recordid);
                    break;
            }

            ((Buffer<LanrotecData_WarningHistory>)NewestList).Add(warning);
        }

        public string[] GetPropertys()
        {
            return new string[] { "Enable" };
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
