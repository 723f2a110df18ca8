/*
 * Mirrors a remote rotation-detection object on the client. The constructor fixes the target
 * object id. ConnectNotify stores the connection, pulls the settings, live state and sign markers,
 * and subscribes to changes. Every later push goes through PushInfo into PushGetValue, which
 * parses the pack and assigns the properties; each property raises PropertyChanged only when its
 * value differs. Apply and GetSignList use the mConn stored by ConnectNotify. The sign-list reply
 * returns through PushCallFunction to the delegate the caller supplied.
 */
using LANROTEC.Thick.BlowingScan.IService;
using FObjBase;
using Misc;
using System;
using System.Linq;
using System.ComponentModel;

namespace LANROTEC.Thick.BlowingScan.Client
{
    /// <summary>
    /// Client-side mirror of the rotation-detection object on the service with ID 0x40000002.
    /// Setting a property only changes the local value until Apply sends the settings.
    /// </summary>
    public class BlowingDetectServiceClient : FObj, IBlowingDetect, INotifyPropertyChanged
    {
        /// <summary>
        /// mConn is shared by every outgoing call and is assigned only in ConnectNotify; mServerID
        /// names the service-side object those calls address.
        /// </summary>
        IFConn mConn; uint mServerID;

        public BlowingDetectServiceClient()
            : base()
        {
            // Every Get, Set, Call and Sense request below passes this id as the target and this
            // object's own ID alongside it.
            mServerID = OBJ_INTERFACE.OBJ_INTERFACE_ID.BDETECT_ID;
        }

        /// <summary>
        /// Member ids used below: 1 is the settings pack, 5 is the live state, and 9 is the first
        /// and last sign record markers. Function 4 returns the sign list.
        /// </summary>
        public double RAngle { get { return rangle; } set { if (rangle != value) { rangle = value; NotifyPropertyChanged("RAngle"); } } } double rangle = 350;
        /// <summary>
        /// DefaultRPeriod, AccDecTime and LimitSignTime have no initializer, so they read
        /// TimeSpan.Zero until the first settings pack arrives.
        /// </summary>
        public TimeSpan DefaultRPeriod { get { return defaultRPeriod; } set { if (defaultRPeriod != value) { defaultRPeriod = value; NotifyPropertyChanged("DefaultRPeriod"); } } } TimeSpan defaultRPeriod;
        public TimeSpan AccDecTime { get { return accdectime; } set { if (accdectime != value) { accdectime = value; NotifyPropertyChanged("AccDecTime"); } } } TimeSpan accdectime;
        public bool IsSign0Double { get { return isSign0Double; } set { if (isSign0Double != value) { isSign0Double = value; NotifyPropertyChanged("IsSign0Double"); } } } bool isSign0Double = false;
        public bool IsSign1Double { get { return isSign1Double; } set { if (isSign1Double != value) { isSign1Double = value; NotifyPropertyChanged("IsSign1Double"); } } } bool isSign1Double = false;
        public BlowingSignType SignType { get { return signtype; } set { if (signtype != value) { signtype = value; NotifyPropertyChanged("SignType"); } } } BlowingSignType signtype = BlowingSignType.Short;
        public TimeSpan LimitSignTime { get { return limitsigntime; } set { if (limitsigntime != value) { limitsigntime = value; NotifyPropertyChanged("LimitSignTime"); } } } TimeSpan limitsigntime;
        /// <summary>
        /// The initial values 26 and 314 are only shown until the first settings push overwrites
        /// them.
        /// </summary>
        public double FilmLength { get { return filmlength; } set { if (filmlength != value) { filmlength = value; NotifyPropertyChanged("FilmLength"); } } } double filmlength = 26;
        public double RollPerimeter { get { return rollperimeter; } set { if (rollperimeter != value) { rollperimeter = value; NotifyPropertyChanged("RollPerimeter"); } } } double rollperimeter = 314;
        public bool IsSignFilter { get { return issignfilter; } set { if (issignfilter != value) { issignfilter = value; NotifyPropertyChanged("IsSignFilter"); } } } bool issignfilter = false;

        /// <summary>
        /// Live state has protected setters and is filled only from pushes of member 5.
        /// </summary>
        public double Angle { get { return angle; } protected set { if (angle != value) { angle = value; NotifyPropertyChanged("Angle"); } } } double angle = 0;
        /// <summary>
        /// Direction starts as Decrease and Angle as 0 until the first state pack is parsed.
        /// </summary>
        public DIRECTION Direction { get { return direction; } protected set { if (direction != value) { direction = value; NotifyPropertyChanged("Direction"); } } } DIRECTION direction = DIRECTION.Decrease;
        public int RotationCnt { get { return rotationcnt; } protected set { if (rotationcnt != value) { rotationcnt = value; NotifyPropertyChanged("RotationCnt"); } } } int rotationcnt;
        public int LastLimitNo { get { return lastlimitno; } protected set { if (lastlimitno != value) { lastlimitno = value; NotifyPropertyChanged("LastLimitNo"); } } } int lastlimitno;
        public TimeSpan PastTime { get { return pasttime; } protected set { if (pasttime != value) { pasttime = value; NotifyPropertyChanged("PastTime"); } } } TimeSpan pasttime;
        /// <summary>
        /// Unlike the other live-state properties, FilmVelocity has a public setter, but every
        /// state push assigns it again, so a local assignment lasts only until the next push.
        /// </summary>
        public double FilmVelocity { get { return filmvelocity; } set { if (filmvelocity != value) { filmvelocity = value; NotifyPropertyChanged("FilmVelocity"); } } } double filmvelocity = 0;
        public TimeSpan RenZiJiaPeriod { get { return renzijiaperiod; } protected set { if (renzijiaperiod != value) { renzijiaperiod = value; NotifyPropertyChanged("RenZiJiaPeriod"); } } }TimeSpan renzijiaperiod;
        public TimeSpan SwapCoolTime { get { return swapCoolTime; } protected set { if (swapCoolTime != value) { swapCoolTime = value; NotifyPropertyChanged("SwapCoolTime"); } } } TimeSpan swapCoolTime;

        /// <summary>
        /// -1 means no markers have been received yet.
        /// </summary>
        public int FirstSignBM { get { return firstsignbm; } protected set { if (firstsignbm != value) { firstsignbm = value; NotifyPropertyChanged("FirstSignBM"); } } } int firstsignbm = -1;
        /// <summary>
        /// Both markers are replaced together from one pack, so after the first push neither stays
        /// at -1 unless the service sends -1.
        /// </summary>
        public int LastSignBM { get { return lastsignbm; } protected set { if (lastsignbm != value) { lastsignbm = value; NotifyPropertyChanged("LastSignBM"); } } } int lastsignbm = -1;

        /// <summary>
        /// Sends all settings together as member 1. The service is expected to push member 1 back,
        /// and the local values are then overwritten with what it confirms.
        /// </summary>
        public void Apply()
        {
            // The pack is built from the property values at the moment of the call, so a property
            // changed after Apply is not sent until Apply is called again; this method has no
            // return value or error path of its own.
            CurrObjSys.SetValueEx(mConn, mServerID, this.ID,
                OBJ_INTERFACE.BLOWING_DETECT_OBJ_INTERFACE.SET_PARAMS
                , new OBJ_INTERFACE.BLOWING_DETECT_OBJ_INTERFACE.Pack_Params()
                {
                    rangle = RAngle
                    , period = DefaultRPeriod
                    , rollPerimeter = RollPerimeter
                    , filmLength = FilmLength
                    , accDecTime = AccDecTime
                    , limitSignTime = LimitSignTime
                    , isSign0Double = IsSign0Double
                    , isSign1Double = IsSign1Double
                    , signType = SignType
                    , isSignFilter = IsSignFilter
                }.ToBytes()
                );


        }

        /// <summary>
        /// The result arrives in PushCallFunction as a GetSignListReponse passed to AsyncDelegate.
        /// If the reply fails to parse, the callback is never called.
        /// </summary>
        public void GetSignList(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            // The function takes no arguments (null payload); AsyncDelegate and AsyncState travel
            // with the request and come back in PushCallFunction.
            CurrObjSys.CallFunctionEx(mConn, mServerID, this.ID,
                OBJ_INTERFACE.BLOWING_DETECT_OBJ_INTERFACE.CALL_GETSIGNLIST, null,AsyncDelegate,AsyncState
               );
        }
        protected void NotifyPropertyChanged(String propertyName)
        {
            // With no subscribers the event is not raised, so setters run silently before any
            // binding is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public override void Dispose()
        {
            // Only removes this object from the object system for the stored connection;
            // subscribers to PropertyChanged are left attached.
            CurrObjSys.ObjRemove(this, mConn);
            
            
        }
        /// <summary>
        /// mConn is stored before the connection check, so a later reconnect reuses it. On connect
        /// the client pulls members 1, 5 and 9, then subscribes to every member.
        /// </summary>
        public override void ConnectNotify(IFConn from)
        {
            mConn = from;
            
            // When the link is not yet connected, only mConn is updated; the pull and the
            // subscription wait for a later ConnectNotify with a connected link.
            if (from.IsConnected)
            {
                // The three pulls are sent as separate requests; their replies are handled in
                // PushGetValue, settings first in the order sent.
                CurrObjSys.GetValueEx(mConn, mServerID, this.ID, OBJ_INTERFACE.BLOWING_DETECT_OBJ_INTERFACE.GET_PARAMS);
                CurrObjSys.GetValueEx(mConn, mServerID, this.ID, OBJ_INTERFACE.BLOWING_DETECT_OBJ_INTERFACE.GET_STATE);
                CurrObjSys.GetValueEx(mConn, mServerID, this.ID, OBJ_INTERFACE.BLOWING_DETECT_OBJ_INTERFACE.GET_SIGNBM);
                // uint.MaxValue is used as the mask, subscribing to all members.
                CurrObjSys.SenseConfigEx(mConn, mServerID, this.ID, uint.MaxValue, SENSE_CONFIG.NOT_NOTIFY_THAN_SECOND);

            }



        }
        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            // A member id that is not matched below is ignored, leaving all properties unchanged.
            switch (memid)
            {
                case OBJ_INTERFACE.BLOWING_DETECT_OBJ_INTERFACE.GET_PARAMS:
                    {
                        OBJ_INTERFACE.BLOWING_DETECT_OBJ_INTERFACE.Pack_Params p = new OBJ_INTERFACE.BLOWING_DETECT_OBJ_INTERFACE.Pack_Params();
                        // A pack that fails to parse is dropped and leaves the previous values in
                        // place.
                        if (!p.TryParse(infodata)) return;
                        // All ten settings are written through the public setters, so any
                        // unapplied local edit is lost here and change events fire only for fields
                        // whose value differs.
                        RAngle = p.rangle;
                        DefaultRPeriod = p.period;
                        RollPerimeter = p.rollPerimeter;
                        FilmLength = p.filmLength;
                        AccDecTime = p.accDecTime;
                        LimitSignTime = p.limitSignTime;
                        IsSign0Double = p.isSign0Double;
                        IsSign1Double = p.isSign1Double;
                        SignType = p.signType;
                        IsSignFilter = p.isSignFilter;
                    } break;
                // The state pack carries the limit number, elapsed time, rotation count, velocity,
                // angle, direction, period and cooling time, all replaced as one group.
                case OBJ_INTERFACE.BLOWING_DETECT_OBJ_INTERFACE.GET_STATE:
                    {
                        OBJ_INTERFACE.BLOWING_DETECT_OBJ_INTERFACE.Pack_CurrState p = new OBJ_INTERFACE.BLOWING_DETECT_OBJ_INTERFACE.Pack_CurrState();
                        // The early return means a bad state pack updates none of the eight
                        // properties, so no partial state is shown.
                        if (!p.TryParse(infodata)) return;
                        LastLimitNo = p.limitno;
                        PastTime = p.pasttime;
                        RotationCnt = p.rotationCnt;
                        FilmVelocity = p.filmvelocity;
                        Angle = p.angle;
                        Direction = p.direction;    
                        RenZiJiaPeriod = p.period;
                        SwapCoolTime= p.swapCoolTime;
                    }
                    break;
                case OBJ_INTERFACE.BLOWING_DETECT_OBJ_INTERFACE.GET_SIGNBM:
                    {
                        var p = new OBJ_INTERFACE.BLOWING_DETECT_OBJ_INTERFACE.Pack_BM();
                        // As with the other packs, a failed parse keeps both previous marker
                        // values.
                        if (!p.TryParse(infodata)) return;
                        FirstSignBM = p.firstbm;
                        LastSignBM = p.lastbm;
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Every pushed info id is handled as a member value, so the info ids must match the member
        /// ids 1, 5 and 9.
        /// </summary>
        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            // The switch has only a default branch, so every info id is forwarded unchanged as a
            // member id.
            switch (infoid)
            {
                default:
                    PushGetValue(from, srcid, infoid, infodata);
                    break;
            }

        }

        public override void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object AsyncDelegate, object AsyncState)
        {
            switch (funcid)
            {
                // Only the sign-list function is expected back; replies for other function ids
                // fall to the default branch and are dropped.
                case OBJ_INTERFACE.BLOWING_DETECT_OBJ_INTERFACE.CALL_GETSIGNLIST:
                    {
                        var p = new GetSignListReponse();
                        // AsyncDelegate must be the AsyncCBHandler that was passed to GetSignList,
                        // since it is cast with as and invoked directly with the parsed response
                        // and the caller's AsyncState.
                        if (!p.TryParse(retdata)) return;
                        (AsyncDelegate as AsyncCBHandler).Invoke(AsyncState, p);
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
