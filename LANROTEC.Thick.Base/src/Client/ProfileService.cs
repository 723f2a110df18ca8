/*
 * Holds the server profile object's current parameters as bindable properties, and offers calls to
 * list, read and delete stored profiles by name. ConnectNotify requests GET_PARAMS and subscribes
 * to changes. Replies and pushes both go through PushGetValue, which copies a parsed ProfileParam
 * into the setters, and Apply sends the current values with SET_PARAMS. GetList and Read are
 * asynchronous: their replies reach PushCallFunction, which parses the result and hands it to the
 * caller's callback instead of touching the properties.
 */
using System;
using System.Linq;
using FObjBase;
using System.ComponentModel;

using LANROTEC.Thick.Base;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;

namespace LANROTEC.Thick.Base.Client
{
    public class ProfileService : FObj, IProfileService, IListParamService, INotifyPropertyChanged
    {
        private IFConn mConn;
        private uint mServerID;
        public ProfileService()
        {
            mServerID = OBJ_INTERFACE.PROFILE_OBJ_INTERFACE.ID;
        }

        /// <summary>
        /// These field defaults are what bindings show until the first GET_PARAMS reply has been
        /// parsed, and what Apply sends before then.
        /// </summary>
        private string pname = "test_pname";
        public string PName
        {
            get { return pname; }
            set
            {
                if (pname != value)
                {
                    pname = value;
                    NotifyPropertyChanged("PName");
                }
            }
        }

        private int target = 3000;
        public int Target
        {
            get { return target; }
            set
            {
                if (target != value)
                {
                    target = value;
                    NotifyPropertyChanged("Target");
                }
            }
        }

        private int alarm = 100;
        public int Alarm
        {
            get { return alarm; }
            set
            {
                if (alarm != value)
                {
                    alarm = value;
                    NotifyPropertyChanged("Alarm");
                }
            }
        }

        private double comp = 1.0f;
        public double Comp
        {
            get
            {
                return comp;
            }
            // This setter has no equality check, so every assignment, including each parsed reply,
            // raises PropertyChanged for Comp.
            set
            {
                comp = value;
                NotifyPropertyChanged("Comp");
            }
        }

        private int shift = 0;
        public int Shift
        {
            get { return shift; }
            set
            {
                if (shift != value)
                {
                    shift = value;
                    NotifyPropertyChanged("Shift");
                }
            }
        }

        private int beginNo = 0;
        public int BeginNo
        {
            get { return beginNo; }
            set
            {
                if (beginNo != value)
                {
                    beginNo = value;
                    NotifyPropertyChanged("BeginNo");
                }
            }
        }

        private int endNo = 40;
        public int EndNo
        {
            get { return endNo; }
            set
            {
                if (endNo != value)
                {
                    endNo = value;
                    NotifyPropertyChanged("EndNo");
                }
            }
        }

        private int dataBeginNo = 2;
        public int DataBeginNo
        {
            get { return dataBeginNo; }
            set
            {
                if (dataBeginNo != value)
                {
                    dataBeginNo = value;
                    NotifyPropertyChanged("DataBeginNo");
                }
            }
        }

        private int dataEndNo = 30;
        public int DataEndNo
        {
            get { return dataEndNo; }
            set
            {
                if (dataEndNo != value)
                {
                    dataEndNo = value;
                    NotifyPropertyChanged("DataEndNo");
                }
            }
        }

        /// <summary>
        /// Sends all nine properties as one ProfileParam with SET_PARAMS and leaves the local
        /// values as they are.
        /// </summary>
        public void Apply()
        {
            ProfileParam data = new ProfileParam
            {
                pname = this.PName,
                target = Target,
                alarm = Alarm,
                comp = Comp,
                shift = Shift,
                beginNo = BeginNo,
                endNo = EndNo,
                dataBeginNo = DataBeginNo,
                dataEndNo = DataEndNo,
            };

            CurrObjSys.SetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.PROFILE_OBJ_INTERFACE.SET_PARAMS, data.ToBytes());
        }

        /// <summary>
        /// The result arrives later. PushCallFunction parses the CALL_GETLIST reply as a
        /// Pack_StringList and calls AsyncDelegate with AsyncState and its list. If the reply does
        /// not parse, the callback is never called.
        /// </summary>
        public void GetList(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, OBJ_INTERFACE.PROFILE_OBJ_INTERFACE.CALL_GETLIST, null, AsyncDelegate, AsyncState);
        }
        /// <summary>
        /// Sends the name with CALL_DEL and no callback. PushCallFunction has no CALL_DEL case, so
        /// any reply falls to the default branch and is ignored.
        /// </summary>
        public void Del(string productname)
        {
            OBJ_INTERFACE.PROFILE_OBJ_INTERFACE.Pack_String pack = new OBJ_INTERFACE.PROFILE_OBJ_INTERFACE.Pack_String();
            pack.data = productname;
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, OBJ_INTERFACE.PROFILE_OBJ_INTERFACE.CALL_DEL, pack.ToBytes());
        }

        /// <summary>
        /// Reads a stored profile by name without changing this object's properties. The parsed
        /// ProfileParam is only passed to AsyncDelegate together with AsyncState.
        /// </summary>
        public void Read(string productname, AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, OBJ_INTERFACE.PROFILE_OBJ_INTERFACE.CALL_READ,
                new OBJ_INTERFACE.PROFILE_OBJ_INTERFACE.Pack_String
                {
                    data = productname
                }.ToBytes(), 
                AsyncDelegate, AsyncState);
        }
      
        public override void Dispose()
        {
            CurrObjSys.ObjRemove(this, mConn);
        }

        /// <summary>
        /// Stores the connection first so later calls have it. Only while connected does it read
        /// GET_PARAMS and subscribe for changes with a mask of UInt32.MaxValue, meaning every bit
        /// is set.
        /// </summary>
        public override void ConnectNotify(IFConn from)
        {
            mConn = from;
            if (from.IsConnected)
            {
                CurrObjSys.GetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.PROFILE_OBJ_INTERFACE.GET_PARAMS);
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, UInt32.MaxValue, SENSE_CONFIG.OnChange);
            }
        }
        /// <summary>
        /// Handles only GET_PARAMS, and a payload that fails to parse leaves every property
        /// unchanged. Assigning through the setters raises PropertyChanged only for values that
        /// differ, except Comp, which always notifies.
        /// </summary>
        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case OBJ_INTERFACE.PROFILE_OBJ_INTERFACE.GET_PARAMS:
                    ProfileParam dat = new ProfileParam();
                    if (!dat.TryParse(infodata))
                        return;
                    PName = dat.pname;
                    Target = dat.target;
                    Alarm = dat.alarm;
                    Comp = dat.comp;
                    Shift = dat.shift;
                    BeginNo = dat.beginNo;
                    EndNo = dat.endNo;
                    DataBeginNo = dat.dataBeginNo;
                    DataEndNo = dat.dataEndNo;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Pushed changes share the GET_PARAMS parsing path, so a pushed id equal to GET_PARAMS
        /// updates the properties like a read reply.
        /// </summary>
        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            PushGetValue(from, srcid, infoid, infodata);
        }


        /// <summary>
        /// Routes function replies by funcid and calls back only after a successful parse.
        /// AsyncDelegate is cast and invoked without a null check, so GetList and Read need a
        /// non-null AsyncCBHandler, since invoking a null delegate throws.
        /// </summary>
        public override void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object AsyncDelegate, object AsyncState)
        {
            switch(funcid)
            {
                case OBJ_INTERFACE.PROFILE_OBJ_INTERFACE.CALL_GETLIST:  // get list
                    OBJ_INTERFACE.PROFILE_OBJ_INTERFACE.Pack_StringList pl = new OBJ_INTERFACE.PROFILE_OBJ_INTERFACE.Pack_StringList();
                    if (!pl.TryParse(retdata)) return;
                    ((AsyncCBHandler)AsyncDelegate)(AsyncState, pl.list);
                    break;
                case OBJ_INTERFACE.PROFILE_OBJ_INTERFACE.CALL_READ:  //Read
                    ProfileParam pp = new ProfileParam();
                    if (!pp.TryParse(retdata)) return;
                    ((AsyncCBHandler)AsyncDelegate)(AsyncState, pp);
                    break;
                default:
                    break;
            }
        }
        #region IListParamService 成员

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name when there are subscribers.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyname)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        #endregion
    }
}
