/*
 * Client-side mirror of a remote heat-cell object reached through FObjSys. It keeps local copies
 * of the control settings and heat arrays and raises PropertyChanged when any of them changes.
 * ConnectNotify stores the connection, asks for the current value of six memory ids and subscribes
 * for pushed updates. PushGetValue, which PushInfo also uses, decodes each reply by memory id into
 * the matching properties. Edits to the seven writable settings stay local until Apply sends them
 * back in one Pack_Params packet, and each action method (ModifyOffset, Cal, Smooth and the rest)
 * forwards one function call with its arguments packed.
 */
using System.ComponentModel;
using LANROTEC.FeedbackRenZiJia.IService;
using static LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE.HEATCELL_OBJ_INTERFACE;
using FObjBase;

namespace LANROTEC.FeedbackRenZiJia.Client
{
    public class HeatCellServiceClient : FObj, IHeatCell
    {
        /// <summary>
        /// kp, autoONoKp and thresholdheatsigma start at 3, 5 and 10 only until the first
        /// HeatApplyMemIdx reply, which overwrites them along with the other four settings.
        /// </summary>
        private double kp = 3;
        public double Kp { get { return kp; }
            set
            {
                // Notifies only on a real change, so a push that repeats the current value raises
                // no PropertyChanged; every setter in the class follows this rule.
                if (kp != value)
                {
                    kp = value;
                    NotifyPropertyChanged("Kp");
                }
            }
        }

        private bool isAutoONo = false;
        public bool IsAutoONo
        {
            get
            {
                return isAutoONo;
            }
            set
            {
                if (isAutoONo != value)
                {
                    isAutoONo = value;
                    NotifyPropertyChanged("IsAutoONo");
                }
            }
        }

        private double autoONoKp = 5;
        public double AutoONoKp { get { return autoONoKp; }
            set
            {
                if (autoONoKp != value)
                {
                    autoONoKp = value;
                    NotifyPropertyChanged("AutoONoKp");
                }
            }
        }

        private double thresholdheatsigma = 10;
        public double ThresholdHeatSigma { get { return thresholdheatsigma; }
            set
            {
                if (thresholdheatsigma != value)
                {
                    thresholdheatsigma = value;
                    NotifyPropertyChanged("ThresholdHeatSigma");
                }
            }
        }

        private bool isForbidUpDown = false;
        public bool IsForbidUpDown
        {
            get
            {
                return isForbidUpDown;
            }
            set
            {
                if (isForbidUpDown != value)
                {
                    isForbidUpDown = value;
                    NotifyPropertyChanged("IsForbidUpDown");
                }
            }
        }
        private int ctrlline = 0;
        public int CtrlLine 
        {
            get
            {
                return ctrlline;
            }
            set
            {
                if (ctrlline != value)
                {
                    ctrlline = value;
                    NotifyPropertyChanged("CtrlLine");
                }
            }
        }

        private bool isBreakUpMode = false;
        public bool IsBreakUpMode
        {
            get
            {
                return isBreakUpMode;
            }
            set
            {
                if (isBreakUpMode != value)
                {
                    isBreakUpMode = value;
                    NotifyPropertyChanged("IsBreakUpMode");
                }
            }
        }

        /// <summary>
        /// Array properties compare with object.Equals, which for arrays is reference equality.
        /// Assigning a fresh array with identical contents still notifies, while changing elements
        /// of the held array in place raises nothing; two nulls count as equal.
        /// </summary>
        private int[] thickpercents;
        public int[] ThickPercents { get { return thickpercents; } 
            set
            {
                if (object.Equals(thickpercents, value))
                    return;
                thickpercents = value;
                NotifyPropertyChanged("ThickPercents");
            }
        }


        private int[] heats;
        public int[] Heats { get { return heats; } 
            // Protected setter: outside code can only read Heats, and PushGetValue assigns it from
            // HeatMemIdx frames; Offsets, PreHeats, MaxHeatSigma and IsInAutoONo work the same
            // way.
            protected set
            {
                if(object.Equals(heats, value))
                    return;
                heats = value;
                NotifyPropertyChanged("Heats");
            }
        }

        private int _base = 0;
        private int Base
        {
            get { return _base; }
            set
            {
                if (_base != value)
                {
                    _base = value;
                    NotifyPropertyChanged("Base");
                }
            }
        }

        private int[] offsets;
        public int[] Offsets { get { return offsets; } 
            protected set
            {
                if (object.Equals(offsets, value))
                    return;
                offsets = value;
                NotifyPropertyChanged("Offsets");
            }
        }

        private int[] preheats;
        public int[] PreHeats { get { return preheats; } 
            protected set
            {
                if(object.Equals(preheats, value))
                    return;
                preheats = value;
                NotifyPropertyChanged("PreHeats");
            }
        }

        private double maxheatsigma = 0;
        public double MaxHeatSigma { get { return maxheatsigma; }
            protected set
            {
                if (maxheatsigma != value)
                {
                    maxheatsigma = value;
                    NotifyPropertyChanged("MaxHeatSigma");
                }
            }
        }

        private bool isInAutoONo = false;
        public bool IsInAutoONo
        {
            get
            {
                return isInAutoONo;
            }
            protected set
            {
                if (isInAutoONo != value)
                {
                    isInAutoONo = value;
                    NotifyPropertyChanged("IsInAutoONo");
                }
            }
        }






        /// <summary>
        /// Set by ConnectNotify; each request method below passes it together with mServerID and
        /// this object's inherited ID.
        /// </summary>
        private IFConn mConn;
        private uint mServerID;
        public HeatCellServiceClient()
        {
            // Targets HEATCELL_ID from OBJ_INTERFACE_ID; every call below addresses that id.
            mServerID = LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE.OBJ_INTERFACE_ID.HEATCELL_ID;
        }

        public void ModifyOffset(int idx, int change)
        {
            // Sends the channel index and the signed change. Offsets is not updated here; it
            // changes only when an OffsetMemIdx value is pushed back.
            FObjSys.Current.CallFunctionEx(mConn, mServerID, ID, (ushort)head.ModifyOffsetMemIdx,
                                      new Pack_ModifyHeatOffset() { index = idx, heatoffset = change }.ToBytes());
        }

        public void ModifyBase(int change)
        {
            FObjSys.Current.CallFunctionEx(mConn, mServerID, ID, (ushort)head.ModifyBaseMemIdx, 
                                      new Pack_ModifyBase() { change = change }.ToBytes());
        }
        public void ClearOffsets()
        {
            FObjSys.Current.CallFunctionEx(mConn, mServerID, ID, (ushort)head.ClearOffsetMemIdx, 
                                      null);
        }
        public void ClearPreHeats()
        {
            FObjSys.Current.CallFunctionEx(mConn, mServerID, ID, (ushort)head.ClearPreHeatMemIdx, 
                                      null);
        }
        public void Cal()
        {
            // Cal and HeatApply send no arguments; any resulting change to the heat arrays reaches
            // this object only through PushGetValue.
            FObjSys.Current.CallFunctionEx(mConn, mServerID, ID, (ushort)head.CalAndApplyMemIdx, 
                                      null);
        }
        public void Smooth()
        {
            // Sends the local ThresholdHeatSigma, which can differ from the service's copy if it
            // was edited but not yet sent with Apply.
            FObjSys.Current.CallFunctionEx(mConn, mServerID, ID, (ushort)head.CallSmoothMemIdx,
                                      new Pack_CallSmoothRequest() { thresholdHeatSigma = ThresholdHeatSigma }.ToBytes());
        }
        public void HeatApply()
        {
            FObjSys.Current.CallFunctionEx(mConn, mServerID, ID, (ushort)head.HeatApplyMemIdx,
                                      null);
        }




        public override void ConnectNotify(IFConn from)
        {
            mConn = from;
            // Requests go out only when the link is up; on a disconnect notice the connection is
            // stored but nothing is requested.
            if (from.IsConnected)
            {
                // Each GetValueEx asks for one memory id, and the answer arrives later in
                // PushGetValue, so the properties keep their old values until then.
                FObjSys.Current.GetValueEx(mConn, mServerID, this.ID, (ushort)head.HeatApplyMemIdx);
                FObjSys.Current.GetValueEx(mConn, mServerID, this.ID, (ushort)head.AutoONoStatusMemIdx);
                FObjSys.Current.GetValueEx(mConn, mServerID, this.ID, (ushort)head.ThickPercentMemIdx);
                FObjSys.Current.GetValueEx(mConn, mServerID, this.ID, (ushort)head.HeatMemIdx);  
                FObjSys.Current.GetValueEx(mConn, mServerID, this.ID, (ushort)head.OffsetMemIdx);

                FObjSys.Current.GetValueEx(mConn, mServerID, this.ID, (ushort)head.PreHeatMemIdx);
                // Subscribes for pushed updates with every bit of the mask set; these arrive in
                // PushInfo, and Dispose cancels the same subscription.
                FObjSys.Current.SenseConfigEx(mConn, mServerID, this.ID, uint.MaxValue, SENSE_CONFIG.SC_SENSE_MODE);
            }
        }


        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            // Ids not listed here are ignored. For each listed id, a packet that fails TryParse
            // returns at once and leaves every property unchanged.
            switch (memid)
            {
                case (ushort)head.HeatApplyMemIdx:
                    {
                        Pack_Params param = new Pack_Params();
                        if (!param.TryParse(infodata)) return;
                        // Overwrites all seven settings, including any a user edited locally but
                        // has not sent with Apply. For example, setting Kp to 4 without Apply,
                        // then receiving this push, sets Kp back to the pushed value.
                        Kp = param.kp;
                        AutoONoKp = param.autoONoKp;
                        ThresholdHeatSigma = param.thresholdHeatSigma;
                        CtrlLine = param.ctrlLine;
                        IsAutoONo = param.isAutoONo;
                        IsForbidUpDown = param.isForbidUpDown;
                        IsBreakUpMode = param.isBreakUpMode;
                        break;
                    }
                case (ushort)head.AutoONoStatusMemIdx:
                    {
                        Pack_Status param = new Pack_Status();
                        if (!param.TryParse(infodata)) return;
                        IsInAutoONo = param.isInAutoONo;
                        MaxHeatSigma = param.maxHeatSigma;
                        break;
                    }
                // The four array ids share Pack_Frame decoding; only the target property differs.
                case (ushort)head.ThickPercentMemIdx:
                    {
                        Pack_Frame frame = new Pack_Frame();
                        if (!frame.TryParse(infodata)) return;
                        ThickPercents = frame.frame;
                        break;
                    }
                case (ushort)head.PreHeatMemIdx:
                    {
                        Pack_Frame frame = new Pack_Frame();
                        if (!frame.TryParse(infodata)) return;
                        PreHeats = frame.frame;
                        break;
                    }
                case (ushort)head.HeatMemIdx:
                    {
                        Pack_Frame frame = new Pack_Frame();
                        if (!frame.TryParse(infodata)) return;
                        Heats = frame.frame;
                        break;
                    }
                case (ushort)head.OffsetMemIdx:
                    {
                        Pack_Frame frame = new Pack_Frame();
                        if (!frame.TryParse(infodata)) return;
                        Offsets = frame.frame;
                        break;
                    }
            }

        }

        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            // Treats the info id as a memory id, so pushed notifications go through the same
            // decoding as GetValueEx replies.
            PushGetValue(from, srcid, infoid, infodata);
        }

        public override void Dispose()
        {         
            // Cancels the subscription made in ConnectNotify before the base object is disposed.
            FObjSys.Current.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.SC_CANCEL_MODE);
            base.Dispose();
        }


        public void Apply()
        {
            // Writes to HeatApplyMemIdx, the same id PushGetValue decodes as Pack_Params, so the
            // seven fields round-trip in the same layout.
            FObjSys.Current.SetValueEx(mConn, mServerID, this.ID, (ushort)head.HeatApplyMemIdx,
                new Pack_Params()
                {
                    kp = Kp,
                    autoONoKp = AutoONoKp,
                    thresholdHeatSigma = ThresholdHeatSigma,
                    ctrlLine = CtrlLine,
                    isAutoONo = IsAutoONo,
                    isForbidUpDown = IsForbidUpDown,
                    isBreakUpMode = IsBreakUpMode
                }.ToBytes());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called only from the property setters, after the backing field has changed; nothing is
        /// raised while no handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
    }
}
