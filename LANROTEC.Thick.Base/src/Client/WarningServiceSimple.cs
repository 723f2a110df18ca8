/*
 * Shows the current warning and the enable flag of the same remote warning object, and sends new
 * warnings and quiet requests to it. The property setters are private or protected, so values
 * change only through packets received in PushGetValue. PushInfo forwards every notification there
 * as well. Add and Quiet use the connection stored by ConnectNotify.
 */
using System;
using System.Linq;
using System.ComponentModel;
using FObjBase;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.OBJ_INTERFACE;

namespace LANROTEC.Thick.Base.Client
{
    public class WarningServiceSimple : FObj,IWarningServiceSimple,INotifyPropertyChanged
    {
        IFConn mConn = null;
        uint mServerID;
        public WarningServiceSimple()
        {
            mServerID = WARNING_OBJ_INTERFACE.ID;

        }

        /// <summary>
        /// DateTime.MinValue, zero codes and an empty description mark that no CURR packet has
        /// arrived yet.
        /// </summary>
        private DateTime errtime = DateTime.MinValue;
        public DateTime ErrTime
        {
            get { return errtime; }
            private set
            {
                if (errtime != value)
                {
                    errtime = value;
                    NotifyPropertyChanged("ErrTime");
                }
            }
        }
        bool enable = false;
        public bool Enable
        {
            get { return enable; }
            // Only the server's enable flag changes this; callers cannot switch warnings on or off
            // through this class.
            protected set
            {
                if (enable != value)
                {
                    enable = value;
                    NotifyPropertyChanged("Enable");
                }
            }
        }
        private byte errtype = 0;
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

        private byte errcode = 0;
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

        private string errdescription = "";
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


        public void Add(byte errtype, byte errcode, string description,ERR_STATE state)
        {
            // Time is not filled in here; only type, code, state and description are packed into
            // the ADD call.
            LanrotecData_WarningHistory history = new LanrotecData_WarningHistory() { ErrType = errtype, ErrCode = errcode, State=state, Description = description };
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)WARNING_OBJ_INTERFACE.FUNCS.ADD, history.ToBytes());
        }

        public void Quiet()
        {
            // Takes no payload; the function id alone carries the request.
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)WARNING_OBJ_INTERFACE.FUNCS.QUIET,null);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        #region 实体对象虚接口原型
        public override void Dispose()
        {
            CurrObjSys.ObjRemove(this, mConn);
        }
        public override void ConnectNotify(IFConn from)
        {
            mConn = from;
            if (from.IsConnected)
            {
                // CURR gives the latest warning and PARAM the settings, from which only the enable
                // flag is kept.
                CurrObjSys.GetValueEx( mConn, mServerID, ID, (ushort)WARNING_OBJ_INTERFACE.MEMBER.CURR );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, (ushort)WARNING_OBJ_INTERFACE.MEMBER.PARAM );
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.DEFAULT);            
            }
        }
        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case (ushort)WARNING_OBJ_INTERFACE.MEMBER.CURR:
                    {
                        LanrotecData_WarningHistory data = new LanrotecData_WarningHistory();
                        int Offset;
                        // Parsing starts at offset 0; the end offset it returns is not used. On
                        // failure the method returns before any property changes.
                        if (!data.TryParse(infodata, 0, out Offset)) return;
                        ErrType = data.ErrType;
                        ErrTime = data.Time;
                        ErrCode = data.ErrCode;
                        // Each property raises its own event, and only if its value differs, so a
                        // repeated warning with the same fields raises nothing.
                        ErrDescription = data.Description;
                    }
                    break;
                case (ushort)WARNING_OBJ_INTERFACE.MEMBER.PARAM:
                    {
                        WARNING_OBJ_INTERFACE.Pack_Params param = new WARNING_OBJ_INTERFACE.Pack_Params();
                        if (!param.TryParse(infodata)) return;
                        Enable = param.enable;
                    }
                    break;
            }
        }
        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            // Pushes for CURR and PARAM are decoded by PushGetValue; other ids fall through its
            // switch and are ignored.
            PushGetValue(from,srcid,infoid,infodata);
        }
        #endregion
    }
}
