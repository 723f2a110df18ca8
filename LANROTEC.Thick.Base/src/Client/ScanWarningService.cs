/*
 * Keeps a client copy of four scan alarm settings (enable flag, alarm line, alarm count and mix)
 * for one server object. ConnectNotify saves the connection. When it is up, it requests GET_PARAMS
 * and subscribes to pushes. Replies and pushes both land in PushGetValue, which fills the
 * properties from a parsed pack. Setters raise PropertyChanged only when the value actually
 * differs.
 */
using System.ComponentModel;
using System.Linq;
using FObjBase;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;

namespace LANROTEC.Thick.Base.Client
{
    /// <summary>
    /// Mirror of the scan alarm settings. Local edits reach the server only through Apply, which
    /// sends all four values in one pack.
    /// </summary>
    public class ScanWarningService : FObj,IScanWarningService,INotifyPropertyChanged
    {
        /// <summary>
        /// Connection saved by ConnectNotify and used for every request this object sends.
        /// </summary>
        IFConn mConn = null;
        uint mServerID;
        public ScanWarningService()
        {
            // Member id 0 here is the whole params pack.
            mServerID = SCANWARNING_OBJ_INTERFACE.ID;
        }
        private bool enable;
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

        private double alarmline;
        public double AlarmLine
        {
            get { return alarmline; }
            set
            {
                // A double compared with !=, so any difference, however small, counts as a change
                // and raises the event.
                if (alarmline != value)
                {
                    alarmline = value;
                    NotifyPropertyChanged("AlarmLine");
                }
            }
        }

        private int alarmcnt;
        public int AlarmCnt
        {
            get { return alarmcnt; }
            set
            {
                if (alarmcnt != value)
                {
                    alarmcnt = value;
                    NotifyPropertyChanged("AlarmCnt");
                }
            }
        }

        private int mix;
        public int Mix
        {
            get { return mix; }
            set
            {
                if (mix != value)
                {
                    mix = value;
                    NotifyPropertyChanged("Mix");
                }
            }
        }

        /// <summary>
        /// Reads all four properties at call time and sends them together, so unchanged values are
        /// written again alongside edited ones.
        /// </summary>
        public void Apply()
        {
            SCANWARNING_OBJ_INTERFACE.Pack_Params param = new SCANWARNING_OBJ_INTERFACE.Pack_Params()
            {
                alarmline=AlarmLine,
                alarmcnt=AlarmCnt,
                enable=Enable,
                mix=Mix
            };
            // Writes under SET_PARAMS, while ConnectNotify reads and PushGetValue matches
            // GET_PARAMS.
            this.CurrObjSys.SetValueEx(mConn, mServerID, ID, SCANWARNING_OBJ_INTERFACE.SET_PARAMS, param.ToBytes());
        }
        #region 实体对象虚接口原型
        public override void Dispose()
        {
            // Unregisters this object from the object system for the saved connection.
            CurrObjSys.ObjRemove(this, mConn);
        }
        public override void ConnectNotify(IFConn from)
        {
            mConn = from;
            // When the connection is not up, only the reference is saved; nothing is read or
            // subscribed.
            if (from.IsConnected)
            {
                // Reads the current params first, then subscribes to all pushes.
                CurrObjSys.GetValueEx(mConn, mServerID, ID, SCANWARNING_OBJ_INTERFACE.GET_PARAMS);
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.DEFAULT);
            }
        }


        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                // Only GET_PARAMS is handled. Any other member id leaves the properties as they
                // are.
                case SCANWARNING_OBJ_INTERFACE.GET_PARAMS:
                    SCANWARNING_OBJ_INTERFACE.Pack_Params param = new SCANWARNING_OBJ_INTERFACE.Pack_Params();
                    // A pack that fails to parse leaves all four values unchanged.
                    if (!param.TryParse(infodata)) return;
                    // Assigned one at a time, each raising its own event, so a listener reacting
                    // to AlarmLine still sees the old count, enable and mix.
                    AlarmLine = param.alarmline;
                    AlarmCnt = param.alarmcnt;
                    Enable = param.enable;
                    Mix = param.mix;

                    break;
            }
        }
        /// <summary>
        /// Pushes use the same pack as get replies, so they share one handler.
        /// </summary>
        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            PushGetValue(from, srcid, infoid, infodata);
        }

        #endregion



        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers, a setter only stores the value.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
