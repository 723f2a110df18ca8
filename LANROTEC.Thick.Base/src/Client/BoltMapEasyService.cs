/*
 * Keeps a client copy of five bolt map settings for one server object and raises PropertyChanged
 * as each one changes. ConnectNotify saves the connection. When it is up, it requests the PARAM
 * member and subscribes to pushes. Both the reply and later pushes reach PushGetValue, which
 * copies a parsed pack into the properties. Because the setters skip equal values, a push that
 * matches the local copy raises no events.
 */
using System.Linq;
using System.ComponentModel;
using FObjBase;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.Client
{
    /// <summary>
    /// Mirror of the bolt map layout. Local edits reach the server only through Apply, which sends
    /// all five values together.
    /// </summary>
    public class BoltMapEasyService : FObj,IBoltMapEasy,INotifyPropertyChanged
    {
        /// <summary>
        /// Connection saved by ConnectNotify. Every get, set, subscribe and remove request goes out
        /// through it.
        /// </summary>
        IFConn mConn = null;
        uint mServerID;
        public BoltMapEasyService()
        {
            // The server object's id. It is sent with this object's own ID in every request.
            mServerID = BOLTMAPEASY_OBJ_INTERFACE.ID;
        }

        /// <summary>
        /// 100 here and 90 below are local defaults, used until the server's params arrive.
        /// </summary>
        private int boltwidth = 100;
        public int BoltWidth
        {
            get { return boltwidth; }
            set
            {
                // The event fires only on a real change. All five setters follow this pattern, so
                // assigning the value already held is silent.
                if (boltwidth != value)
                {
                    boltwidth = value;
                    NotifyPropertyChanged("BoltWidth");
                }
            }
        }
        private int boltcnt = 90;
        public int BoltCnt
        {
            get { return boltcnt; }
            set
            {
                if (boltcnt != value)
                {
                    boltcnt = value;
                    NotifyPropertyChanged("BoltCnt");
                }
            }
        }

        private int smooth = 0;
        public int Smooth
        {
            get { return smooth; }
            set
            {
                if (smooth != value)
                {
                    smooth = value;
                    NotifyPropertyChanged("Smooth");
                }
            }

        }

        private int borderboltno_b = 0;
        public int BorderBoltNo_B
        {
            get { return borderboltno_b; }
            set
            {
                if (borderboltno_b != value)
                {
                    borderboltno_b = value;
                    NotifyPropertyChanged("BorderBoltNo_B");
                }
            }
        }

        /// <summary>
        /// No initializer, so this starts at BORDER_TYPE.Null (0) until a parsed PARAM pack sets
        /// it.
        /// </summary>
        private BORDER_TYPE bordertype;
        public BORDER_TYPE BorderType
        {
            get { return bordertype; }
            set
            {
                if (bordertype != value)
                {
                    bordertype = value;
                    NotifyPropertyChanged("BorderType");
                }
            }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers, a setter only stores the value.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public void Apply()
        {
            // Reads the properties at call time. For example, setting BoltCnt to 120 after Apply
            // sends nothing until Apply is called again.
            BOLTMAPEASY_OBJ_INTERFACE.Pack_Params param = new BOLTMAPEASY_OBJ_INTERFACE.Pack_Params() {boltwidth=BoltWidth,boltcnt=BoltCnt,bordertype=BorderType,borderboltno_b=BorderBoltNo_B,smooth=Smooth };
            // Writes the whole pack to the PARAM member, the same member ConnectNotify reads and
            // PushGetValue handles.
            this.CurrObjSys.SetValueEx(mConn, mServerID,ID, (ushort)BOLTMAPEASY_OBJ_INTERFACE.MEMBER.PARAM, param.ToBytes());
        }
        #region 实体对象虚接口原型
        public override void Dispose()
        {
            // Unregisters this object from the object system for the saved connection.
            this.CurrObjSys.ObjRemove(this, mConn);
        }
        public override void ConnectNotify(IFConn from)
        {
            mConn = from;
            // When the connection is not up, only the reference is saved; nothing is read or
            // subscribed.
            if (from.IsConnected)
            {
                // Reads the params first, then subscribes to all pushes.
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)BOLTMAPEASY_OBJ_INTERFACE.MEMBER.PARAM);
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.DEFAULT);            
            }
        }
        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                // Only the PARAM member is handled. Any other member id is ignored.
                case (ushort)BOLTMAPEASY_OBJ_INTERFACE.MEMBER.PARAM:
                    {
                        BOLTMAPEASY_OBJ_INTERFACE.Pack_Params param = new BOLTMAPEASY_OBJ_INTERFACE.Pack_Params();
                        // Only a pack that parses is applied. Each setter raises its own notice,
                        // so a listener reacting to BoltCnt still sees the old width, border and
                        // smooth.
                        if (param.TryParse(infodata))
                        {
                            BoltCnt = param.boltcnt;
                            BoltWidth = param.boltwidth;
                            BorderType = param.bordertype;
                            BorderBoltNo_B = param.borderboltno_b;
                            Smooth = param.smooth;
                        }
                    }
                    break;
            }
        }
        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            // Pushes use the same pack as get replies.
            PushGetValue(from, srcid, infoid, infodata);
        }

        #endregion
    }
}
