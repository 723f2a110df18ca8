/*
 * Client-side proxy that mirrors a remote blowing-scan service object over an FObj connection.
 * ConnectNotify stores the connection and, when it is up, requests the parameter and BM values and
 * registers for change notices. The replies and later pushes arrive in PushGetValue and PushInfo,
 * which parse each packet and write the values into properties that raise PropertyChanged.
 * Parameter setters change only local state until Apply packs six of them and sends them back.
 * GetBufList is an asynchronous call whose reply reaches the caller's callback through
 * PushCallFunction. Every request uses the connection saved by ConnectNotify, so that must run
 * first.
 */
using System;
using System.Linq;
using FObjBase;
using LANROTEC.Thick.BlowingScan.IService;
using LANROTEC.Thick.BlowingScan.OBJ_INTERFACE;
using System.ComponentModel;
using Misc;

namespace LANROTEC.Thick.BlowingScan.Client
{
    public class BlowingScanServiceClient : FObj, IBlowingScanService
    {
        /// <summary>
        /// Connection handed over by ConnectNotify. It is null until then, and every request and
        /// Dispose pass it to CurrObjSys.
        /// </summary>
        IFConn mConn;
        /// <summary>
        /// Identifier of the remote object that all requests address; it is fixed in the
        /// constructor.
        /// </summary>
        uint mServerID;

        public BlowingScanServiceClient()
            : base()
        {
            mServerID = OBJ_INTERFACE_ID.RENZIJIA_ID;
        }

        #region IBlowing

        bool isconnected = false;
        /// <summary>
        /// Like every settable property here, the setter assigns and raises PropertyChanged only
        /// when the value differs, so a server push that repeats the same value fires no
        /// notification.
        /// </summary>
        public bool IsConnected
        {
            get { return isconnected; }
            set
            {
                if (isconnected != value)
                {
                    isconnected = value;
                    NotifyPropertyChanged("IsConnected");
                }
            }
        }
        double rangle = 350.0f;
        public double RAngle
        {
            get { return rangle; }
            set
            {
                if (rangle != value)
                {
                    rangle = value;
                    NotifyPropertyChanged("RAngle");
                }
            }
        }
        double filmlength = 26;
        public double FilmLength
        {
            get { return filmlength; }
            set
            {
                if (filmlength != value)
                {
                    filmlength = value;
                    NotifyPropertyChanged("FilmLength");
                }
            }
        }
        double rollperimeter = 314;
        public double RollPerimeter
        {
            get { return rollperimeter; }
            set
            {
                if (rollperimeter != value)
                {
                    rollperimeter = value;
                    NotifyPropertyChanged("RollPerimeter");
                }
            }
        }
        double angle = 0;
        public double Angle
        {
            get { return angle; }
            protected set
            {
                if (angle != value)
                {
                    angle = value;
                    NotifyPropertyChanged("Angle");
                }
            }
        }
        DIRECTION direction = DIRECTION.UNKNOWN;
        public DIRECTION Direction
        {
            get { return direction; }
            protected set
            {
                if (direction != value)
                {
                    direction = value;
                    NotifyPropertyChanged("Direction");
                }
            }
        }
        double filmvelocity = 0;
        public double FilmVelocity
        {
            get { return filmvelocity; }
            set
            {
                if (filmvelocity != value)
                {
                    filmvelocity = value;
                    NotifyPropertyChanged("FilmVelocity");
                }
            }
        }
        System.TimeSpan renzijiaperiod;
        public System.TimeSpan RenZiJiaPeriod
        {
            get { return renzijiaperiod; }
            set
            {
                if (renzijiaperiod != value)
                {
                    renzijiaperiod = value;
                    NotifyPropertyChanged("RenZiJiaPeriod");
                }
            }
        }
        #region IBlowingDetect
        System.TimeSpan accdectime;
        public System.TimeSpan AccDecTime
        {
            get { return accdectime; }
            set
            {
                if (accdectime != value)
                {
                    accdectime = value;
                    NotifyPropertyChanged("AccDecTime");
                }
            }
        }
        System.TimeSpan limitsigntime;
        public System.TimeSpan LimitSignTime
        {
            get { return limitsigntime; }
            set
            {
                if (limitsigntime != value)
                {
                    limitsigntime = value;
                    NotifyPropertyChanged("LimitSignTime");
                }
            }
        }
        #endregion
        int lastlimitno = 0;
        public int LastLimitNo
        {
            get { return lastlimitno; }
            protected set
            {
                if (lastlimitno != value)
                {
                    lastlimitno = value;
                    NotifyPropertyChanged("LastLimitNo");
                }
            }
        }
        System.TimeSpan pasttime;
        public System.TimeSpan PastTime
        {
            get { return pasttime; }
            protected set
            {
                if (pasttime != value)
                {
                    pasttime = value;
                    NotifyPropertyChanged("PastTime");
                }
            }
        }
        int rotationcnt = 0;
        public int RotationCnt
        {
            get { return rotationcnt; }
            protected set
            {
                if (rotationcnt != value)
                {
                    rotationcnt = value;
                    NotifyPropertyChanged("RotationCnt");
                }
            }
        }

        /// <summary>
        /// Raised from PushInfo for each data packet that parses; packets that fail to parse are
        /// dropped without raising it.
        /// </summary>
        public event RenZiJiaDataEventHandler DataEvent;
        #endregion
        #region IBlowingScanService
        int solvecnt = 4;
        /// <summary>
        /// Values below 3 are raised to 3 before the comparison. For example, setting 2 stores 3
        /// and raises nothing if 3 was already held. The same clamp applies to values parsed from
        /// the server.
        /// </summary>
        public int SolveCnt//最小二乘法曲线拟合-期待的多项式个数，不可小于3
        {
            get { return solvecnt; }
            set
            {
                if (value < 3) value = 3;
                if (solvecnt != value)
                {
                    solvecnt = value;
                    NotifyPropertyChanged("SolveCnt");
                }
            }
        }
        int sensorwidth = 250;
        public int SensorWidth
        {
            get { return sensorwidth; }
            set
            {
                // Clamped to at least 1, so a width of 0 or a negative width is stored as 1.
                if (value < 1) value = 1;
                if (sensorwidth != value)
                {
                    sensorwidth = value;
                    NotifyPropertyChanged("SensorWidth");
                }
            }
        }
        int smooth = 1;
        public int Smooth//-平滑范围，不可小于0
        {
            get { return smooth; }
            set
            {
                // Negative ranges become 0, while 0 itself is kept.
                if (value < 0) value = 0;
                if (smooth != value)
                {
                    smooth = value;
                    NotifyPropertyChanged("Smooth");
                }
            }
        }
        int channelcnt = 44;
        public int ChannelCnt
        {
            get { return channelcnt; }
            set
            {
                if (channelcnt != value)
                {
                    channelcnt = value;
                    NotifyPropertyChanged("ChannelCnt");
                    // NBolts is derived from ChannelCnt and BPC, so its listeners are notified
                    // here and again in the BPC setter.
                    NotifyPropertyChanged("NBolts");
                }
            }
        }
        int bpc = 2;
        public int BPC
        {
            get { return bpc; }
            set
            {
                if (bpc != value)
                {
                    bpc = value;
                    NotifyPropertyChanged("BPC");
                    NotifyPropertyChanged("NBolts");
                }
            }
        }
        /// <summary>
        /// Product of the two counts, which is 88 with the defaults 44 × 2. It has no backing field
        /// and is recomputed on each read.
        /// </summary>
        public int NBolts { get { return ChannelCnt * BPC; } }
        int orgboltno = 1;
        public int OrgBoltNo
        {
            get { return orgboltno; }
            set
            {
                if (orgboltno != value)
                {
                    orgboltno = value;
                    NotifyPropertyChanged("OrgBoltNo");
                }
            }
        }
        /// <summary>
        /// Holds -1 until a BM packet has arrived from the server; within this class only
        /// PushGetValue sets it.
        /// </summary>
        int firstbm = -1;
        public int FirstBM
        {
            get { return firstbm; }
            protected set
            {
                if (firstbm != value)
                {
                    firstbm = value;
                    NotifyPropertyChanged("FirstBM");
                }
            }
        }
        int lastbm = -1;
        public int LastBM
        {
            get { return lastbm; }
            protected set
            {
                if (lastbm != value)
                {
                    lastbm = value;
                    NotifyPropertyChanged("LastBM");
                }
            }
        }
        #endregion
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public override void Dispose()
        {
            // Unregisters this object from the object system for the saved connection.
            this.CurrObjSys.ObjRemove(this, mConn);
        }
        public override void ConnectNotify(IFConn from)
        {
            mConn = from;
            // The connection state is mirrored first, so listeners see IsConnected before any
            // values arrive.
            IsConnected = from.IsConnected;
            if (from.IsConnected != false)
            {
                // Requests the current parameters and BM values; the answers come back
                // asynchronously in PushGetValue.
                CurrObjSys.GetValueEx(mConn, mServerID, this.ID, (ushort)UPDATEVALUE_MEMID.MEMID_PARAMS_BLOWING_SCAN_EX);
                CurrObjSys.GetValueEx(mConn, mServerID, this.ID, (ushort)UPDATEVALUE_MEMID.MEMID_BM_BLOWING_SCAN);
                // Registers for change notices from the server object, passing uint.MaxValue (all
                // bits set) with the default sense configuration.
                CurrObjSys.SenseConfigEx(mConn, mServerID, this.ID, uint.MaxValue, SENSE_CONFIG.DEFAULT);
            }
        }

        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch ((UPDATEVALUE_MEMID)memid)
            {
                case UPDATEVALUE_MEMID.MEMID_PARAMS_BLOWING_SCAN_EX:
                    BLOWING_SCAN_OBJ_INTERFACE.Pack_Params p = new BLOWING_SCAN_OBJ_INTERFACE.Pack_Params();
                    // A packet that fails to parse returns before any property changes, so the six
                    // parameters are never partly updated from bad data.
                    if (p.TryParse(infodata) == false) return;
                    // The assignments run in order and each raises its own notification. When the
                    // counts go from 44 × 2 to 40 × 3, a NBolts listener first sees 40 × 2 = 80
                    // and then 120.
                    ChannelCnt = p.channelcnt;
                    BPC = p.bpc;
                    OrgBoltNo = p.orgBolt;
                    // These three pass through the clamping setters. A server solveCnt of 2 is
                    // therefore held locally as 3 and sent back as 3 by Apply.
                    SolveCnt = p.solveCnt;
                    this.SensorWidth = p.sensorWidth;
                    this.Smooth = p.smooth;
                    break;
                case UPDATEVALUE_MEMID.MEMID_BM_BLOWING_SCAN:
                    BLOWING_SCAN_OBJ_INTERFACE.Pack_BM bm = new BLOWING_SCAN_OBJ_INTERFACE.Pack_BM();
                    if (bm.TryParse(infodata) == false) return;
                    FirstBM = bm.firstbm;
                    LastBM = bm.lastbm;
                    break;
            }
        }
        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            switch ((INFOPUSH_INFOID)infoid)
            {
                case INFOPUSH_INFOID.INFOID_BLOWING_REN_ZI_JIA_DATA:
                    RenZiJiaDataEventArgs r = new RenZiJiaDataEventArgs();
                    if (r.TryParse(infodata) == false) return;
                    // Raised only when there is a subscriber; handlers receive the parsed args
                    // object directly.
                    if (DataEvent != null) DataEvent(this, r);
                    break;
                default:
                    // Any other info ID is handed to PushGetValue as a member ID, so parameter and
                    // BM updates pushed as info are decoded by the same switch. IDs that match
                    // neither case are ignored there.
                    PushGetValue(from, srcid, infoid, infodata);
                    break;
            }
        }
        public override void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object AsyncDelegate, object AsyncState)
        {
            switch ((CALLFUNC_FUNCID)funcid)
            {
                // Only the buffer-list reply is handled; other function IDs invoke no callback.
                case CALLFUNC_FUNCID.FUNCID_BUFLIST:
                    GetBufListReponse r = new GetBufListReponse();
                    // On a parse failure the caller's callback is never invoked.
                    if (r.TryParse(retdata) == false) return;
                    ((AsyncCBHandler)AsyncDelegate).Invoke(AsyncState, r);
                    break;
            }
        }
        /// <summary>
        /// 获得信号记录
        /// </summary>
        /// <param name="AsyncDelegate">异步过程，将调用形如：void SINE_API ASYNCHRONOUS_AsyncCBProc（void* AsyncState, std::vector&lt;LIMIT_SIGN&gt;*)，std::vector&lt;int&gt;* std::vector是指向返回值缓冲区的指针。如果传入参数后，调用者并没有马上处理这个数据，必须立即复制数据到别的存储中（IP通讯缓冲区随着调用者一起释放）。</param>
        /// <param name="AsyncState">异步过程传递的用户自定义缓冲区</param>
        public void GetBufList(AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            // Sends no argument data. The AsyncDelegate and AsyncState given here come back with
            // the reply to PushCallFunction, which casts the delegate back to AsyncCBHandler.
            CurrObjSys.CallFunctionEx(mConn, mServerID, this.ID, (ushort)CALLFUNC_FUNCID.FUNCID_BUFLIST, null, AsyncDelegate, AsyncState);
        }
        /// <summary>
        /// 应用所设置参数
        /// </summary>
        public void Apply()
        {
            // Built from the current property values, including ChannelCnt, BPC and OrgBoltNo from
            // IBlowing. Properties such as RAngle or FilmLength are not part of the packet.
            BLOWING_SCAN_OBJ_INTERFACE.Pack_Params par = new BLOWING_SCAN_OBJ_INTERFACE.Pack_Params();
            par.channelcnt = ChannelCnt;
            par.bpc = BPC;
            par.orgBolt = OrgBoltNo;
            par.solveCnt = SolveCnt;
            par.sensorWidth = this.SensorWidth;
            par.smooth = this.Smooth;
            // Writes to the same member ID that ConnectNotify reads, using the same Pack_Params
            // type that PushGetValue parses.
            CurrObjSys.SetValueEx(mConn, mServerID, this.ID, (ushort)UPDATEVALUE_MEMID.MEMID_PARAMS_BLOWING_SCAN_EX, par.ToBytes());
        }
    }
}
