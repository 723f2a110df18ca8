/*
 * Mirrors the server object at HEATBUF_ID on the client and gives asynchronous access to its heat
 * records. ConnectNotify stores the connection, requests the parameter, status, bookmark and
 * per-bolt stability groups, then subscribes to pushes. Replies and pushes both pass through
 * PushGetValue, which unpacks each group into properties that raise PropertyChanged only when a
 * value changes. Apply writes the eight editable parameters back as one Pack_Params, while
 * GetHeatsData and GetBoltHeatRecord carry a callback that PushCallFunction invokes with the
 * decoded record or null. Dispose drops the subscription before base disposal.
 */
#region Using directives

using System;
using FObjBase;
using System.ComponentModel;
using System.Collections.Generic;
using LANROTEC.FeedbackRenZiJia.Common;
using LANROTEC.FeedbackRenZiJia.IService;
using LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE;
using HEATBUF_OBJ_INTERFACE = LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE.HEATBUF_ID_NAMES;


#endregion


namespace LANROTEC.FeedbackRenZiJia.Client
{
    public partial class HeatBufServiceClient : FObj, IHeatBuf,INotifyPropertyChanged
    {
        #region Members
        /// <summary>
        /// Set only in ConnectNotify and used by every server call in this class; it is null before
        /// the first ConnectNotify.
        /// </summary>
        IFConn mConn;
        /// <summary>
        /// Target object ID, fixed to OBJ_INTERFACE_ID.HEATBUF_ID in the constructor.
        /// </summary>
        uint mServerID;
        #endregion

        #region HeatBufServiceClient()
        public HeatBufServiceClient()
        {
            mServerID = OBJ_INTERFACE_ID.HEATBUF_ID;
        }
        #endregion

        #region public override ConnectNotify

        /// <summary>
        /// Unlike FeedbackHeatServiceClient, this keeps no connected flag. It stores from and, only
        /// while connected, requests the four value groups and subscribes.
        /// </summary>
        public override void ConnectNotify(IFConn from)
        {
            mConn = from;
            if (from.IsConnected)
            {                
                FObjSys.Current.GetValueEx(mConn, mServerID, ID, HEATBUF_OBJ_INTERFACE.HEATBUF_OBJ_INTERFACE.ID_Params);
                FObjSys.Current.GetValueEx(mConn, mServerID, ID, HEATBUF_OBJ_INTERFACE.HEATBUF_OBJ_INTERFACE.ID_Status);
                FObjSys.Current.GetValueEx(mConn, mServerID, ID, HEATBUF_OBJ_INTERFACE.HEATBUF_OBJ_INTERFACE.ID_BM);
                FObjSys.Current.GetValueEx(mConn,mServerID,ID, HEATBUF_OBJ_INTERFACE.HEATBUF_OBJ_INTERFACE.ID_IsStables);
                // The subscription follows the requests. Pushes then reach PushInfo and from there
                // PushGetValue, and Dispose removes the subscription with SC_DELETE_GETSET_INFO.
                FObjSys.Current.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.SC_SET_GETSET_INFO);
            }
        }
        #endregion

        #region PushGetValue

        /// <summary>
        /// Dispatches on memid. A failed TryParse or an unknown memid leaves every property
        /// unchanged.
        /// </summary>
        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case  HEATBUF_OBJ_INTERFACE.HEATBUF_OBJ_INTERFACE.ID_Params:
                    {
                        HEATBUF_OBJ_INTERFACE.Pack_Params obj = new HEATBUF_OBJ_INTERFACE.Pack_Params();
                        if (obj.TryParse(infodata))
                        {
                            // Assigns the parsed list instance. HeatEffectCurve's setter compares
                            // by reference, so a different list instance notifies even when its
                            // contents are equal.
                            HeatEffectCurve = obj.HeatEffectCurve;
                            StableRange = obj.StableRange;
                            StableRange0 = obj.StableRange0;
                            ThresholdR = obj.ThresholdR;
                            ThresholdMaxMin = obj.ThresholdMaxMin;
                            ThresholdSigmaMax = obj.ThresholdSigmaMax;
                            IsUsedLocalKp = obj.IsUsedLocalKp;
                            LocalKp = obj.LocalKp;
                        }
                    }
                    break;
                case HEATBUF_OBJ_INTERFACE.HEATBUF_OBJ_INTERFACE.ID_Status:
                  {
                      HEATBUF_OBJ_INTERFACE.Pack_Status obj = new HEATBUF_OBJ_INTERFACE.Pack_Status();
                      if (obj.TryParse(infodata))
                       {
                        // One status packet refreshes thirteen properties in turn, each notifying
                        // on its own. A listener on Delay therefore still sees the older values of
                        // the properties assigned after it.
                        Delay = obj.Delay;
                        IsIntoAutoONo = obj.IsIntoAutoONo;
                        AutoONoResult = obj.AutoONoResult;
                        BestOrgBoltNo = obj.BestOrgBoltNo;
                        BestKp = obj.BestKp;
                        MaxR = obj.MaxR;
                        MaxMin = obj.MaxMin;
                        Stability = obj.Stability;
                        CurrR = obj.CurrR;
                        Curr2Sigma = obj.Curr2Sigma;
                        CurrBreakUp = obj.CurrBreakUp;
                        CurrTime = obj.CurrTime;
                        CurrDirection = obj.CurrDirection;
                       }
                    }
                  break;
                case HEATBUF_OBJ_INTERFACE.HEATBUF_OBJ_INTERFACE.ID_BM:
                    {
                        HEATBUF_OBJ_INTERFACE.Pack_BM obj = new HEATBUF_OBJ_INTERFACE.Pack_BM();
                        if (obj.TryParse(infodata))
                        {
                            // Both bookmarks come from one packet; FirstBM is assigned first, so a
                            // listener on it still reads the previous LastBM.
                            FirstBM = obj.firstbm;
                            LastBM = obj.lastbm;
                        }
                    }
                    break;
                case HEATBUF_OBJ_INTERFACE.HEATBUF_OBJ_INTERFACE.ID_IsStables:
                    {
                        HEATBUF_OBJ_INTERFACE.Pack_IsStables obj = new HEATBUF_OBJ_INTERFACE.Pack_IsStables();
                        if (obj.TryParse(infodata))
                        {
                            // The array is replaced as a whole. BoltIsStable's setter compares
                            // references, so any new array instance notifies.
                            BoltIsStable = obj.isStables;
                        }
                    }
                    break;
            }
        }
        #endregion

        #region PushCallFunction
        /// <summary>
        /// Handles replies to the two record requests; all other funcids are ignored.
        /// </summary>
        public override void PushCallFunction(IFConn from,
            uint srcid, uint magic, ushort funcid, byte[] retdata,
            object AsyncDelegate, object AsyncState)
        {
            switch (funcid)
            {
                case HEATBUF_OBJ_INTERFACE.HEATBUF_OBJ_INTERFACE.ID_GetHeatsData:
                    // A null reply still reaches the caller as a null result, so the callback runs
                    // in that case. A non-null reply that fails TryParse never calls back, so the
                    // caller gets no answer.
                    if (retdata == null)
                    {
                        ((AsyncCBHandler)AsyncDelegate)(AsyncState, null);
                    }
                    else
                    {
                        LanrotecData_FeedbackHeat obj = new LanrotecData_FeedbackHeat();
                        if (obj.TryParse(retdata))
                            ((AsyncCBHandler)AsyncDelegate)(AsyncState, obj);
                    }
                    break;
                case HEATBUF_OBJ_INTERFACE.HEATBUF_OBJ_INTERFACE.ID_GetBoltHeatRecord:
                    if (retdata == null)
                    {
                        ((AsyncCBHandler)AsyncDelegate)(AsyncState, null);
                    }
                    else
                    {
                        LanrotecData_BoltHeatRecord obj = new LanrotecData_BoltHeatRecord();
                        if (obj.TryParse(retdata))
                            ((AsyncCBHandler)AsyncDelegate)(AsyncState, obj);
                    }
                    break;
            }
        }
        #endregion

        #region PushInfo
        /// <summary>
        /// Pushed infos reuse PushGetValue's decoding, so infoid is matched against the same member
        /// IDs that ConnectNotify requests.
        /// </summary>
        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
           PushGetValue( from, srcid,  infoid,  infodata);
        }
        #endregion

        #region Dispose
        public override void Dispose()
        {
            // Cancels the ConnectNotify subscription using the stored mConn before the base object
            // is disposed.
            FObjSys.Current.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.SC_DELETE_GETSET_INFO);
            base.Dispose();
        }
        #endregion

      

        #region property

        #region HeatEffectCurve
        /// <summary>
        /// Starts as an empty list, so HeatEffectCurve is not null before the first ID_Params
        /// packet. object.Equals on a List&lt;int&gt; compares references, not contents.
        /// </summary>
        List<int> heatEffectCurve = new List<int>();
        public List<int> HeatEffectCurve
        {
            get { return heatEffectCurve; }
            set {
                if (object.Equals(heatEffectCurve, value))
                    return;
                heatEffectCurve = value;
                this.NotifyPropertyChanged("HeatEffectCurve");
                }
        }
        #endregion

        #region StableRange
        /// <summary>
        /// StableRange and StableRange0 both start at 2 until the server's parameters arrive.
        /// </summary>
        int stablerange = 2;
        public int StableRange
        {
            get { return stablerange; }
            set 
            {
                if (stablerange != value)
                {
                    stablerange = value;
                    this.NotifyPropertyChanged("StableRange");
                }
            }
        }
        #endregion

        #region StableRange0
        int stablerange0 = 2;
        public int StableRange0
        {
            get { return stablerange0; }
            set
            {
                if (stablerange0 != value)
                {
                    stablerange0 = value;
                    this.NotifyPropertyChanged("StableRange0");
                }
            }
        }
        #endregion
        #region ThresholdR
        /// <summary>
        /// ThresholdR, ThresholdMaxMin and ThresholdSigmaMax start at 0.7, 8 and 20. Each is
        /// replaced by an ID_Params packet, and Apply sends its current value.
        /// </summary>
        double thresholdR =0.7;
        public double ThresholdR
        {
            get { return thresholdR; }
            set
            {
                if (thresholdR != value)
                {
                    thresholdR = value;
                    this.NotifyPropertyChanged("ThresholdR");
                }
            }
        }
        #endregion

        #region ThresholdMaxMin
        int thresholdMaxMin =8;
        public int ThresholdMaxMin
        {
            get { return thresholdMaxMin; }
            set
            {
                if (thresholdMaxMin != value)
                {
                    thresholdMaxMin = value;
                    this.NotifyPropertyChanged("ThresholdMaxMin");
                }
            }
        }
        #endregion

        #region ThresholdSigmaMax
        int thresholdSigmaMax = 20;
        public int ThresholdSigmaMax
        {
            get { return thresholdSigmaMax; }
            set
            {
                if (thresholdSigmaMax != value)
                {
                    thresholdSigmaMax = value;
                    this.NotifyPropertyChanged("ThresholdSigmaMax");
                }
            }
        }
        #endregion

        #region ThresholdSigmaMin
        /// <summary>
        /// Fixed at 2: there is no setter, Apply does not send it and no packet case writes it.
        /// </summary>
        private double thresholdSigmaMin = 2;
        public double ThresholdSigmaMin
        {
            get { return thresholdSigmaMin; }
        }
        #endregion

        #region IsUsedLocalKp
        /// <summary>
        /// Backing field for IsUsedLocalKp; Apply sends it together with LocalKp, which starts at
        /// 3.
        /// </summary>
        bool isUsedKp =false;
        public bool IsUsedLocalKp
        {
            get { return isUsedKp; }
            set 
            {
                if (isUsedKp != value)
                {
                    isUsedKp = value;
                    this.NotifyPropertyChanged("IsUsedLocalKp");
                }
            }
        }
        #endregion

        #region LocalKp
        double localkp = 3;
        public double LocalKp
        {
            get { return localkp; }
            set
            {
                if (localkp != value)
                {
                    localkp = value;
                    this.NotifyPropertyChanged("LocalKp");
                }
            }
        }
        #endregion

        #region Delay
        /// <summary>
        /// Defaults to 100 seconds; the only writer in this class is the ID_Status case.
        /// </summary>
        TimeSpan delay = TimeSpan.FromSeconds(100);
        public TimeSpan Delay
        {
            get { return delay; }
            set
            {
                if (delay != value)
                {
                    delay = value;
                    this.NotifyPropertyChanged("Delay");
                }
            }
        }
        #endregion

        #region IsIntoAutoONo

        bool isIntoAutoONo = false;
        public bool IsIntoAutoONo
        {
            get { return isIntoAutoONo; }
            set
            {
                if (isIntoAutoONo != value)
                {
                    isIntoAutoONo = value;
                    this.NotifyPropertyChanged("IsIntoAutoONo");
                }
            }
        }
        #endregion

        #region AutoONoResult
        /// <summary>
        /// Starts at Idle until a status packet supplies AutoONoResult.
        /// </summary>
        EAutoONoResult autoONoResult = EAutoONoResult.Idle;
        public EAutoONoResult AutoONoResult
        {
            get
            {
                return autoONoResult;
            }
            set
            {
                if (autoONoResult != value)
                {
                    autoONoResult = value;
                    this.NotifyPropertyChanged("AutoONoResult");
                }
            }
        }
        #endregion

        #region BestOrgBoltNo
        /// <summary>
        /// Starts at -1 and, unlike the status values below, has a public setter.
        /// </summary>
        int bestOrgBoltNo = -1;
        public int BestOrgBoltNo
        {
            get { return bestOrgBoltNo; }
            set
            {
                if (bestOrgBoltNo != value)
                {
                    bestOrgBoltNo = value;
                    this.NotifyPropertyChanged("BestOrgBoltNo");
                }
            }
        }
        #endregion

        #region BestKp
        /// <summary>
        /// BestKp, MaxR, MaxMin, CurrR and Curr2Sigma all start at -1 and have protected setters,
        /// so in this class only ID_Status packets change them.
        /// </summary>
        double bestkp = -1;
        public double BestKp
        {
            get { return bestkp; }
            protected set
            {
                // The != test on doubles means a NaN value would never compare equal to itself and
                // would notify on every packet.
                if (bestkp != value)
                {
                    bestkp = value;
                    this.NotifyPropertyChanged("BestKp");
                }
            }
        }
        #endregion

        #region MaxR
        double maxR = -1;
        public double MaxR
        {
            get { return maxR; }
            protected set
            {
                if (maxR != value)
                {
                    maxR = value;
                    this.NotifyPropertyChanged("MaxR");
                }
            }
        }
        #endregion

        #region MaxMin
        double maxmin = -1;
        public double MaxMin
        {
            get { return maxmin; }
            protected set
            {
                if (maxmin != value)
                {
                    maxmin = value;
                    this.NotifyPropertyChanged("MaxMin");
                }
            }
        }
        #endregion

        #region Stability
        /// <summary>
        /// Starts at STABILITY.IDLE until a status packet arrives.
        /// </summary>
        STABILITY stability = STABILITY.IDLE;
        public STABILITY Stability
        {
            get { return stability; }
            protected set
            {
                if (stability != value)
                {
                    stability = value;
                    this.NotifyPropertyChanged("Stability");
                }
            }
        }
        #endregion
        #region CurrR
        double currR = -1;
        public double CurrR
        {
            get { return currR; }
            protected set
            {
                if (currR != value)
                {
                    currR = value;
                    this.NotifyPropertyChanged("CurrR");
                }
            }
        }
        #endregion
        #region Curr2Sigma

        double curr2Sigma = -1;
        public double Curr2Sigma
        {
            get { return curr2Sigma; }
            protected set
            {
                if (curr2Sigma != value)
                {
                    curr2Sigma = value;
                    this.NotifyPropertyChanged("Curr2Sigma");
                }
            }
        }
        #endregion
        #region CurrBreakUp
        /// <summary>
        /// Starts at 50 rather than the -1 used by the neighbouring status values.
        /// </summary>
        double currBreakUp = 50;
        public double CurrBreakUp
        {
            get { return currBreakUp; }
            protected set
            {
                if (currBreakUp != value)
                {
                    currBreakUp = value;
                    this.NotifyPropertyChanged("CurrBreakUp");
                }
            }
        }
        #endregion

        #region CurrTime
        /// <summary>
        /// DateTime != compares ticks only, so a change of Kind alone raises nothing.
        /// </summary>
        DateTime currtime = DateTime.MinValue;
        public DateTime CurrTime
        {
            get { return currtime; }
            protected set
            {
                if (currtime != value)
                {
                    currtime = value;
                    this.NotifyPropertyChanged("CurrTime");
                }
            }
        }
        #endregion

        #region CurrDirection
        /// <summary>
        /// Starts at BACKWARD until the first status packet supplies CurrDirection.
        /// </summary>
        Misc.DIRECTION currDirection = Misc.DIRECTION.BACKWARD;
        public Misc.DIRECTION CurrDirection
        {
            get { return currDirection; }
            protected set
            {
                if (currDirection != value)
                {
                    currDirection = value;
                    this.NotifyPropertyChanged("CurrDirection");
                    this.NotifyPropertyChanged("CurrDirection ");
                }
            }
        }
        #endregion


        #region LastBM
        /// <summary>
        /// LastBM and FirstBM both start at 0 and are written only by the ID_BM case.
        /// </summary>
        int lastbm = 0;
        public int LastBM
        {
            get { return lastbm; }
            protected set
            {
                if (lastbm != value)
                {
                    lastbm = value;
                    this.NotifyPropertyChanged("LastBM");
                }
            }
        }
        #endregion
        #region FirstBM
        int firstbm = 0;
        public int FirstBM
        {
            get { return firstbm; }
            protected set
            {
                if (firstbm != value)
                {
                    firstbm = value;
                    this.NotifyPropertyChanged("FirstBM");
                }
            }
        }
        #endregion

        #region BoltIsStable
        /// <summary>
        /// Null until the first ID_IsStables packet parses, so readers of BoltIsStable must allow
        /// for null.
        /// </summary>
        private bool[] boltIsStable;

        public bool[] BoltIsStable
        {
            get { return boltIsStable; }
            protected set
            {
                if (object.Equals(boltIsStable, value))
                    return;
                boltIsStable = value;
                this.NotifyPropertyChanged("BoltIsStable");
            }
        }
        #endregion
        #endregion

        #region Event
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; every property setter above
        /// calls it.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        #endregion

        #region 方法
        #region Apply
        /// <summary>
        /// Sends, in one SetValueEx to ID_Params, the same eight fields the ID_Params case reads;
        /// ThresholdSigmaMin is not among them. The HeatEffectCurve list is given to the packet as
        /// is.
        /// </summary>
        public void Apply()
        {
            HEATBUF_OBJ_INTERFACE.Pack_Params obj = new HEATBUF_OBJ_INTERFACE.Pack_Params();
            obj.HeatEffectCurve=HeatEffectCurve;
            obj.StableRange = StableRange;
            obj.StableRange0 = StableRange0;
            obj.ThresholdR = ThresholdR;
            obj.ThresholdMaxMin = ThresholdMaxMin;
            obj.ThresholdSigmaMax = ThresholdSigmaMax;
            obj.IsUsedLocalKp = IsUsedLocalKp;
            obj.LocalKp = LocalKp;            
            FObjSys.Current.SetValueEx(mConn, mServerID, ID, HEATBUF_OBJ_INTERFACE.HEATBUF_OBJ_INTERFACE.ID_Params, obj.ToBytes());
        }
        #endregion

        #region GetHeatsData
        /// <summary>
        /// Asks for heat data at one bookmark. The result arrives in PushCallFunction as a
        /// LanrotecData_FeedbackHeat, or as null if the server has no data.
        /// </summary>
        public void GetHeatsData(int bookmark, AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            // The bookmark is the only request field. AsyncDelegate and AsyncState go with the
            // call and come back to PushCallFunction.
            HEATBUF_OBJ_INTERFACE.Pack_GetHeatsDataRequest obj = new  HEATBUF_OBJ_INTERFACE.Pack_GetHeatsDataRequest();
            obj.bookmark = bookmark;
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, HEATBUF_OBJ_INTERFACE.HEATBUF_OBJ_INTERFACE.ID_GetHeatsData, obj.ToBytes(),AsyncDelegate,AsyncState);
        }
        #endregion        

        #region ClearBoltHeat
        public void ClearBoltHeat()
        {
            // No arguments and no callback, and PushCallFunction has no case for ID_ClearBoltHeat,
            // so nothing reports completion.
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, HEATBUF_OBJ_INTERFACE.HEATBUF_OBJ_INTERFACE.ID_ClearBoltHeat, null);
        }
        #endregion

        #region GetBoltHeatRecord
        /// <summary>
        /// The result arrives in PushCallFunction as a LanrotecData_BoltHeatRecord, or as null if the
        /// server sends no data.
        /// </summary>
        public void GetBoltHeatRecord(int no, AsyncCBHandler AsyncDelegate, object AsyncState)
        {
            // The record number is the only request field; PushCallFunction decides between a null
            // result, a decoded record or no callback at all.
            HEATBUF_OBJ_INTERFACE.Pack_GetBoltHeatRecordRequest obj = new HEATBUF_OBJ_INTERFACE.Pack_GetBoltHeatRecordRequest();
            obj.no = no;
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, HEATBUF_OBJ_INTERFACE.HEATBUF_OBJ_INTERFACE.ID_GetBoltHeatRecord, obj.ToBytes(), AsyncDelegate, AsyncState);
        }
        #endregion

        #endregion

    }
}
