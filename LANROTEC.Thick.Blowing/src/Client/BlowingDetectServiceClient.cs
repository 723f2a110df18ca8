/*
 * Mirrors the server's blowing detect object on the client so the UI can bind to its settings and
 * live state. ConnectNotify keeps the connection and, once it is up, asks for the parameters, the
 * state and the sign mark range and subscribes to pushes. PushGetValue and PushInfo then decode
 * each packet into properties, which raise PropertyChanged only when a value really changes. Apply
 * sends every parameter back in one packet, and GetSignList starts a call whose reply comes back
 * through PushCallFunction to the caller's callback. Apply and GetSignList use whatever connection
 * ConnectNotify last stored, so ConnectNotify has to run first.
 */
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Blowing.OBJ_INTERFACE;
using FObjBase;
using System;
using System.Linq;
using System.ComponentModel;

using Misc;


namespace LANROTEC.Thick.Blowing.Client
{
    /// <summary>
    /// Client-side mirror of the server's blowing detect object. Member 1 holds the parameters, 5
    /// the current state and 9 the sign mark range. Function 4 returns the sign list. The
    /// properties are updated from pushed packets and raise PropertyChanged for the UI.
    /// </summary>
    public class BlowingDetectServiceClient : FObj, IBlowingDetect, INotifyPropertyChanged
    {
        #region Properties IBFDServer Support插件服务器端支持的属性

        /// <summary>
        /// Local defaults that apply only until the server's member 1 arrives.
        /// </summary>
        private double rangle = 350;
        /// <summary>
        /// RAngle is edited locally and also overwritten by each parsed member 1 packet, so an edit
        /// that has not been applied is lost when the server pushes its parameters again.
        /// </summary>
        public double RAngle
        {
            get
            {
                return rangle;
            }
            // Setters are protected where only the server supplies the value. Public setters
            // change only this local copy until Apply is called.
            set
            {
                // The exact comparison means a push carrying the same value raises nothing, while
                // any difference in a double, however small, raises PropertyChanged.
                if (rangle != value)
                {
                    rangle = value;
                    // The string has to match the property name exactly, because bindings are
                    // refreshed by that name.
                    NotifyPropertyChanged("RAngle");
                }
            }
        }
        /// <summary>
        /// Unlike the fields with initialisers, the TimeSpan fields here start as TimeSpan.Zero
        /// until a member 1 or member 5 packet supplies them.
        /// </summary>
        TimeSpan defaultRPeriod;
        public TimeSpan DefaultRPeriod
        {
            get
            {
                return defaultRPeriod;
            }
            set
            {
                if (defaultRPeriod != value)
                {
                    defaultRPeriod = value;

                    NotifyPropertyChanged("DefaultRPeriod");
                }
            }
        }
        TimeSpan accdectime;
        public TimeSpan AccDecTime
        {
            get
            {
                return accdectime;
            }
            set
            {
                if (accdectime != value)
                {
                    accdectime = value;
                    NotifyPropertyChanged("AccDecTime");
                }

            }
        }

        /// <summary>
        /// Apply reads this field and isSign1Double directly instead of going through the
        /// properties, which gives the same values.
        /// </summary>
        private bool isSign0Double = false;
        public bool IsSign0Double
        {
            get
            {
                return isSign0Double;
            }
            set
            {
                if (isSign0Double != value)
                {
                    isSign0Double = value;
                    NotifyPropertyChanged("IsSign0Double");
                }
            }
        }

        private bool isSign1Double = false;
        public bool IsSign1Double
        {
            get
            {
                return isSign1Double;
            }
            set
            {
                if (isSign1Double != value)
                {
                    isSign1Double = value;
                    NotifyPropertyChanged("IsSign1Double");
                }
            }
        }

        private BlowingSignType signtype = BlowingSignType.Short;
        public BlowingSignType SignType
        {
            get
            {
                return signtype;
            }
            set
            {
                if (signtype != value)
                {
                    signtype = value;
                    NotifyPropertyChanged("SignType");
                }
            }
        }
        TimeSpan limitsigntime;
        public TimeSpan LimitSignTime
        {
            get
            {
                return limitsigntime;
            }
            set
            {
                if (limitsigntime != value)
                {
                    limitsigntime = value;
                    NotifyPropertyChanged("LimitSignTime");
                }
            }
        }

        /// <summary>
        /// FilmLength starts at 26 and RollPerimeter at 314. The first member 1 packet replaces
        /// both.
        /// </summary>
        private double filmlength = 26;
        public double FilmLength
        {
            get
            {

                return filmlength;
            }
            set
            {
                if (filmlength != value)
                {
                    filmlength = value;
                    NotifyPropertyChanged("FilmLength");
                }
            }
        }

        private double rollperimeter = 314;
        public double RollPerimeter
        {
            get
            {
                return rollperimeter;
            }
            set
            {
                if (rollperimeter != value)
                {
                    rollperimeter = value;
                    NotifyPropertyChanged("RollPerimeter");
                }
            }
        }

        private bool issignfilter = false;
        public bool IsSignFilter
        {
            get
            {
                return issignfilter;
            }
            set
            {
                if (issignfilter != value)
                {
                    issignfilter = value;
                    NotifyPropertyChanged("IsSignFilter");
                }
            }
        }
        private bool isLackSignMode = false;
        public bool IsLackSignMode
        {
            get
            {
                return isLackSignMode;
            }
            set
            {
                if (isLackSignMode != value)
                {
                    isLackSignMode = value;
                    NotifyPropertyChanged("IsLackSignMode");
                }
            }
        }

        /// <summary>
        /// Angle and the properties after it have protected setters and are written only from
        /// member 5 and member 9 packets. The UI can read them but cannot change them.
        /// </summary>
        private double angle = 0;

        public double Angle
        {
            get
            {
                return angle;
            }
            protected set
            {
                if (angle != value)
                {
                    angle = value;
                    NotifyPropertyChanged("Angle");
                }
            }
        }

        /// <summary>
        /// Direction reads FS0_TO_FS1 until the first state packet arrives.
        /// </summary>
        private DIRECTION direction = DIRECTION.FS0_TO_FS1;
        public DIRECTION Direction
        {
            get
            {
                return direction;
            }
            protected set
            {
                if (direction != value)
                {
                    direction = value;
                    NotifyPropertyChanged("Direction");
                }
            }
        }

        private int rotationcnt;
        public int RotationCnt
        {
            get
            {
                return rotationcnt;
            }
            protected set
            {
                if (rotationcnt != value)
                {
                    rotationcnt = value;
                    NotifyPropertyChanged("RotationCnt");
                }
            }
        }

        int lastlimitno;
        public int LastLimitNo
        {
            get
            {
                return lastlimitno;
            }
            protected set
            {
                if (lastlimitno != value)
                {
                    lastlimitno = value;
                    NotifyPropertyChanged("LastLimitNo");
                }
            }
        }

        TimeSpan pasttime;

        public TimeSpan PastTime
        {
            get
            {
                return pasttime;
            }
            protected set
            {
                if (pasttime != value)
                {
                    pasttime = value;
                    NotifyPropertyChanged("PastTime");
                }
            }
        }

        private double filmvelocity = 0;
        public double FilmVelocity
        {
            get
            {
                return filmvelocity;
            }
            protected set
            {
                if (filmvelocity != value)
                {
                    filmvelocity = value;
                    NotifyPropertyChanged("FilmVelocity");
                }
            }
        }

        TimeSpan renzijiaperiod;
        public TimeSpan RenZiJiaPeriod
        {
            get
            {
                return renzijiaperiod;
            }
            protected set
            {
                if (renzijiaperiod != value)
                {
                    renzijiaperiod = value;
                    NotifyPropertyChanged("RenZiJiaPeriod");
                }
            }
        }

        /// <summary>
        /// SwapCoolTime only flows from server to client, because the packet built in Apply has no
        /// field for it.
        /// </summary>
        TimeSpan swapCoolTime;

        public TimeSpan SwapCoolTime
        {
            get
            {
                return swapCoolTime;
            }
            protected set
            {
                if (swapCoolTime != value)
                {
                    swapCoolTime = value;
                    NotifyPropertyChanged("SwapCoolTime");
                }
            }
        }

        /// <summary>
        /// Stays -1 until the first member 9 packet is parsed.
        /// </summary>
        int firstsignbm = -1;
        public int FirstSignBM
        {
            get
            {
                return firstsignbm;
            }
            protected set
            {
                if (firstsignbm != value)
                {
                    firstsignbm = value;
                    NotifyPropertyChanged("FirstSignBM");
                }
            }
        }
        /// <summary>
        /// FirstSignBM is set before LastSignBM from the same packet, so a handler for FirstSignBM
        /// still sees the previous LastSignBM.
        /// </summary>
        int lastsignbm = -1;
        public int LastSignBM
        {
            get
            {
                return lastsignbm;
            }
            protected set
            {
                if (lastsignbm != value)
                {
                    lastsignbm = value;
                    NotifyPropertyChanged("LastSignBM");
                }
            }
        }
        #endregion

        /// <summary>
        /// mConn stays null until ConnectNotify first runs. Each later notification replaces it,
        /// whether or not that connection is up.
        /// </summary>
        FObjBase.IFConn mConn;
        uint mServerID;

        public BlowingDetectServiceClient()
        {
            // Fixed ID of the server object; every request below is addressed to it.
            mServerID = OBJ_INTERFACE_ID.BDETECT_ID;
        }

        /// <summary>
        /// Sends the whole parameter set as member 1 in one packet. It includes the protected
        /// values (RAngle, RollPerimeter, FilmLength) as last received, so editing one setting
        /// sends all the others back unchanged.
        /// </summary>
        public void Apply()
        {
            // The server object's ID comes first and this object's own ID second. SET_PARAMS
            // selects the member the packet writes.
            CurrObjSys.SetValueEx(mConn, mServerID, ID, BLOWING_DETECT_OBJ_INTERFACE.SET_PARAMS,
                new BLOWING_DETECT_OBJ_INTERFACE.Pack_Params()
                {
                    rangle = this.RAngle,
                    period = this.DefaultRPeriod,
                    rollPerimeter = this.RollPerimeter,
                    filmLength = this.FilmLength,
                    accDecTime = this.AccDecTime,
                    limitSignTime = this.LimitSignTime,
                    isSign0Double = this.isSign0Double,
                    isSign1Double = this.isSign1Double,
                    signType = this.SignType,
                    isSignFilter = this.IsSignFilter,
                    isLackSignMode = this.IsLackSignMode
                }.ToBytes());
        }

        /// <summary>
        /// The reply arrives later through PushCallFunction, which calls AsyncDelegate with a
        /// GetSignListReponse.
        /// </summary>
        public void GetSignList(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            // The null argument means the call carries no data. AsyncDelegate and AsyncState are
            // handed over with the call and come back as the last two arguments of
            // PushCallFunction.
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, BLOWING_DETECT_OBJ_INTERFACE.CALL_GETSIGNLIST, null, AsyncDelegate, AsyncState);
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            // With no subscriber, the change is not reported to anyone.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override void Dispose()
        {
            // The object is removed from the object system under the connection last stored by
            // ConnectNotify.
            CurrObjSys.ObjRemove(this, mConn);
        }

        /// <summary>
        /// The connection is stored even when not yet connected, so later calls use the current
        /// one. Once connected, members 1, 5 and 9 are read once and a push subscription is set up
        /// so the values stay current.
        /// </summary>
        public override void ConnectNotify(IFConn from)
        {
            mConn = from;
            if (from.IsConnected)
            {
                // Each of the three reads is answered later in PushGetValue. The cases there set
                // separate properties, so the replies can be handled in any order.
                CurrObjSys.GetValueEx(mConn, mServerID, ID, BLOWING_DETECT_OBJ_INTERFACE.GET_PARAMS);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, BLOWING_DETECT_OBJ_INTERFACE.GET_STATE);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, BLOWING_DETECT_OBJ_INTERFACE.GET_SIGNBM);
                // Every bit of the mask is set here. The pushed infos arrive through PushInfo and
                // are parsed like the replies to the reads above.
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.SC_AUTO);
            }
        }


        /// <summary>
        /// A packet that fails to parse is dropped and the properties keep their previous values.
        /// Unknown member IDs are ignored.
        /// </summary>
        public override void PushGetValue(IFConn from, uint srcid, UInt16 memid, byte[] infodata)
        {
            // memid selects the layout. Member 1 carries the 11 parameters, member 5 the 8 state
            // values and member 9 the two sign marks.
            switch (memid)
            {
                case BLOWING_DETECT_OBJ_INTERFACE.GET_PARAMS:
                    {
                        BLOWING_DETECT_OBJ_INTERFACE.Pack_Params ps = new BLOWING_DETECT_OBJ_INTERFACE.Pack_Params();
                        if (!ps.TryParse(infodata))
                            return;

                        // Each setter raises PropertyChanged only if its value differs, in this
                        // order.
                        this.RAngle = ps.rangle;
                        this.DefaultRPeriod = ps.period;
                        this.RollPerimeter = ps.rollPerimeter;
                        this.FilmLength = ps.filmLength;
                        this.AccDecTime = ps.accDecTime;
                        this.LimitSignTime = ps.limitSignTime;
                        this.IsSign0Double = ps.isSign0Double;
                        this.IsSign1Double = ps.isSign1Double;
                        this.SignType = ps.signType;
                        this.IsSignFilter = ps.isSignFilter;
                        this.IsLackSignMode = ps.isLackSignMode;
                    }
                    break;
                case BLOWING_DETECT_OBJ_INTERFACE.GET_STATE:
                    {
                        // RenZiJiaPeriod takes this packet's period field, while DefaultRPeriod
                        // comes from the period field of member 1. The two are separate values.
                        BLOWING_DETECT_OBJ_INTERFACE.Pack_CurrState cs = new BLOWING_DETECT_OBJ_INTERFACE.Pack_CurrState();
                        if (!cs.TryParse(infodata))
                            return;

                        // One state packet can raise up to eight PropertyChanged events, one for
                        // each value that changed.
                        this.LastLimitNo = cs.limitno;
                        this.PastTime = cs.pasttime;
                        this.RotationCnt = cs.rotationCnt;
                        this.FilmVelocity = cs.filmvelocity;
                        this.Angle = cs.angle;
                        this.Direction = cs.direction;
                        this.RenZiJiaPeriod = cs.period;
                        this.SwapCoolTime = cs.swapCoolTime;
                    }
                    break;
                case BLOWING_DETECT_OBJ_INTERFACE.GET_SIGNBM:
                    {
                        BLOWING_DETECT_OBJ_INTERFACE.Pack_BM pbm = new BLOWING_DETECT_OBJ_INTERFACE.Pack_BM();
                        if (!pbm.TryParse(infodata))
                            return;

                        this.FirstSignBM = pbm.firstbm;
                        this.LastSignBM = pbm.lastbm;
                    }
                    break;

            }
        }

        /// <summary>
        /// Pushed info uses the same IDs and layouts as the members, so parsing is shared.
        /// </summary>
        public override void PushInfo(IFConn from, UInt32 srcid, UInt16 infoid, byte[] infodata)
        {
            // infoid is passed on as the member ID, so an info whose ID matches none of the three
            // cases is ignored.
            PushGetValue(from, srcid, infoid, infodata);
        }

        public override void PushCallFunction(IFConn from, UInt32 srcid, UInt32 magic, ushort funcid, byte[] retdata, object AsyncDelegate, object AsyncState)
        {

            // The cast assumes AsyncDelegate is the AsyncCBHandler that was given to GetSignList.
            // AsyncState is passed through unchanged.
            switch (funcid)
            {
                case BLOWING_DETECT_OBJ_INTERFACE.CALL_GETSIGNLIST:
                    {
                        // A new reply object is built for each call, so two callbacks never share
                        // one.
                        GetSignListReponse sl = new GetSignListReponse();
                        // A reply that fails to parse does not reach the callback.
                        if (!sl.TryParse(retdata))
                            break;
                        ((AsyncCBHandler)AsyncDelegate)(AsyncState, sl);
                    }
                    break;
                // Other function IDs get no handling.
                default:
                    break;
            }
        }

    }

}
