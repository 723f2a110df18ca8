/*
 * Mirrors a remote object identified by SCANCORR_OBJ_INTERFACE.ID on the client side, through the
 * FObjBase object system. ConnectNotify stores the connection and requests every member. Pushed
 * and fetched replies both go through PushInfo, which decodes each packet into the matching
 * property or into Group0/Group1, raising PropertyChanged. Outgoing traffic comes from the command
 * methods and Apply, and from Enable, whose changes are forwarded by the class's own
 * PropertyChanged handler. Commands use mConn, so they depend on ConnectNotify having run first.
 */
using System;
using System.ComponentModel;
using FObjBase;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;

namespace LANROTEC.Thick.Base.Client
{
    public class ScanCorrService : FObj,IScanCorrService,INotifyPropertyChanged
    {
        uint mServerID;
        IFConn mConn = null;

        public ScanCorrService()
        {
            mServerID = SCANCORR_OBJ_INTERFACE.ID; 
            // The class listens to its own events so that a change to Enable, made locally or from
            // a received packet, triggers a send without the setter knowing about the connection.
            this.PropertyChanged += ScanCorrService_PropertyChanged;
        }


        private void ScanCorrService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Enable")
            {
                // Enable is also assigned in PushInfo, so a value received from the server runs
                // through this handler as well. Because the setter only raises the event on a real
                // change, a repeated identical value is not sent.
                this.CurrObjSys.SetValueEx(mConn, mServerID, ID, (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.ENABLE, new SCANCORR_OBJ_INTERFACE.Pack_Enable { enable = this.Enable }.ToBytes());
            }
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

        private int progress;
        public int Progress
        {
            get { return progress; }
            set
            {
                if (progress != value)
                {
                    progress = value;
                    this.NotifyPropertyChanged("Progress");
                }
            }
        }

        private bool ing;
        public bool Ing
        {
            get { return ing; }
            set
            {
                if (ing != value)
                {
                    ing = value;
                    this.NotifyPropertyChanged("Ing");
                }
            }
        }

        private int scantimer;
        public int ScanTimer
        {
            get { return scantimer; }
            set
            {
                if (scantimer != value)
                {
                    scantimer = value;
                    this.NotifyPropertyChanged("ScanTimer");
                }
            }
        }

        private int smoothfactor;

        public int SmoothFactor
        {
            get { return smoothfactor; }
            set
            {
                if (smoothfactor != value)
                {
                    smoothfactor = value;
                    NotifyPropertyChanged("SmoothFactor");
                }
            }
        }

        /// <summary>
        /// ValidBegin starts at 0 and ValidEnd at 8000; these stay the local range until a
        /// VALIDRANGE packet replaces them or Apply sends them.
        /// </summary>
        private int validbegin = 0;
        public int ValidBegin
        {
            get { return validbegin; }
            set
            {
                if (validbegin != value)
                {
                    validbegin = value;
                    NotifyPropertyChanged("ValidBegin");
                }
            }
        }

        private int validend = 8000;
        public int ValidEnd
        {
            get { return validend; }
            set
            {
                if (validend != value)
                {
                    validend = value;
                    NotifyPropertyChanged("ValidEnd");
                }
            }
        }

        private int posofgrid;
        public int PosOfGrid
        {
            get { return posofgrid; }
            set
            {
                if (posofgrid != value)
                {
                    posofgrid = value;
                    NotifyPropertyChanged("PosOfGrid");
                }
            }
        }

        private int poslen;
        public int PosLen
        {
            get { return poslen; }
            set
            {
                if (poslen != value)
                {
                    poslen = value;
                    NotifyPropertyChanged("PosLen");
                }
            }
        }

        /// <summary>
        /// Both groups are created once and never replaced, so bindings to Group0 and Group1 stay
        /// valid across reconnects and data updates.
        /// </summary>
        ScanCorrGroup group0 = new ScanCorrGroup();
        public IScanCorrGroup Group0
        {
            get { return group0; }
        }

        ScanCorrGroup group1 = new ScanCorrGroup();
        public IScanCorrGroup Group1
        {
            get { return group1; }
        }
        #region 功能性接口

        /// <summary>
        /// Reuses the Start packet but leaves scantimer at the packet's default, sending only the
        /// group index and the current SmoothFactor.
        /// </summary>
        public void Smooth(int groupindex)
        {
            SCANCORR_OBJ_INTERFACE.Pack_CallStart param = new SCANCORR_OBJ_INTERFACE.Pack_CallStart()
            {
                groupindex = groupindex,
                smoothfactor = SmoothFactor
            };
            CurrObjSys.CallFunctionEx( mConn, mServerID, ID, (ushort)SCANCORR_OBJ_INTERFACE.FUNC.SMOOTHGROUP, param.ToBytes() );
        }

        /// <summary>
        /// Values are read from the properties at call time, so ScanTimer and SmoothFactor must be
        /// set before calling; the group index is passed through unchecked.
        /// </summary>
        public void Start(int groupindex)
        {
            SCANCORR_OBJ_INTERFACE.Pack_CallStart param = new SCANCORR_OBJ_INTERFACE.Pack_CallStart()
            {
                scantimer = ScanTimer,
                groupindex = groupindex,
                smoothfactor = SmoothFactor
            };
            CurrObjSys.CallFunctionEx( mConn, mServerID, ID, (ushort)SCANCORR_OBJ_INTERFACE.FUNC.START, param.ToBytes() );
        }

        public void Clear(int groupindex)
        {
             // The group index goes out as the four raw bytes from BitConverter.GetBytes, in the
             // machine's byte order, not as a Pack structure.
             CurrObjSys.CallFunctionEx( mConn, mServerID, ID, (ushort)SCANCORR_OBJ_INTERFACE.FUNC.CLEAR, BitConverter.GetBytes(groupindex));
        }

        /// <summary>
        /// Sends the current ValidBegin and ValidEnd as they are held. Nothing is sent while they
        /// are edited, so range changes reach the server only through this call.
        /// </summary>
        public void Apply()
        {
            SCANCORR_OBJ_INTERFACE.Pack_ValidRange range = new SCANCORR_OBJ_INTERFACE.Pack_ValidRange();
            range.begin = ValidBegin;
            range.end = ValidEnd;

            CurrObjSys.SetValueEx(mConn, mServerID, ID, (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.VALIDRANGE, range.ToBytes());
        }

        #endregion
        #region 实体对象虚接口原型
        public override void Dispose()
        {
            CurrObjSys.ObjRemove(this, mConn);
        }
        /// <summary>
        /// The connection is stored even when it is not yet connected, so later command calls use
        /// it. Requests are only issued while IsConnected is true.
        /// </summary>
        public override void ConnectNotify(IFConn from)
        {
            mConn = from;

            if( from.IsConnected )
            {
                // uint.MaxValue sets every bit of the mask passed with SENSE_CONFIG.DEFAULT,
                // before the member reads below.
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.DEFAULT);

                // Each member is requested separately. The replies arrive in PushGetValue and are
                // decoded by the switch in PushInfo, which refreshes the local state after a
                // connect.
                CurrObjSys.GetValueEx( mConn, mServerID, ID, (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.STATE );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.ENABLE );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.PARAMS );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.GROUPINFO0 );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.MAP0_FORW );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.MAP0_BACKW );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.MAP1_FORW );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.MAP1_BACKW );
                CurrObjSys.GetValueEx( mConn, mServerID, ID, (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.VALIDRANGE );

            }
        }


        /// <summary>
        /// Fetched values and pushed notifications share one decoder, so a member is handled the
        /// same way whichever route it came by.
        /// </summary>
        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            this.PushInfo(from, srcid, memid, infodata);
        }
        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            switch (infoid)
            {
                case (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.STATE:
                    {
                        SCANCORR_OBJ_INTERFACE.Pack_GetState m = new SCANCORR_OBJ_INTERFACE.Pack_GetState();
                        m.TryParse(infodata);
                        this.Progress = m.progress;
                        this.Ing = m.ing;
                    }
                    break;
                case (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.ENABLE:
                    {
                        SCANCORR_OBJ_INTERFACE.Pack_Enable m = new SCANCORR_OBJ_INTERFACE.Pack_Enable();
                        m.TryParse(infodata);
                        this.Enable = m.enable;
                    }
                    break;
                case (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.PARAMS:
                    {
                        SCANCORR_OBJ_INTERFACE.Pack_StartParams m = new SCANCORR_OBJ_INTERFACE.Pack_StartParams();
                        m.TryParse(infodata);
                        this.SmoothFactor = m.smoothfactor;
                        this.ScanTimer = m.scantimer;

                        this.PosOfGrid = m.posofgrid;
                        this.PosLen = m.poslen;
                    }
                    break;
                // One packet carries the averages of both groups: avgad0 goes to Group0 and avgad1
                // to Group1.
                case (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.GROUPINFO0:
                    {
                        SCANCORR_OBJ_INTERFACE.Pack_GroupParams m = new SCANCORR_OBJ_INTERFACE.Pack_GroupParams();
                        m.TryParse(infodata);
                        Group0.AvgAD = m.avgad0;
                        Group1.AvgAD = m.avgad1;

                    }
                    break;
                case (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.MAP0_FORW:
                    {
                        SCANCORR_OBJ_INTERFACE.Pack_Data map = new SCANCORR_OBJ_INTERFACE.Pack_Data();
                        // The lists are only replaced when parsing succeeds, so an unreadable
                        // packet leaves the previous data in place. The cast reaches
                        // UpdateForwDatas on the concrete ScanCorrGroup held in group0.
                        if (map.TryParse(infodata))
                        {
                            ((ScanCorrGroup)Group0).UpdateForwDatas( map.data );
                        }
                    }
                    break;
                case (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.MAP0_BACKW:
                    {
                        SCANCORR_OBJ_INTERFACE.Pack_Data map = new SCANCORR_OBJ_INTERFACE.Pack_Data();
                        if (map.TryParse(infodata))
                        {
                            ((ScanCorrGroup)Group0).UpdateBackwDatas(map.data);
                        }
                    }
                    break;

                case (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.MAP1_FORW:
                    {
                        SCANCORR_OBJ_INTERFACE.Pack_Data map = new SCANCORR_OBJ_INTERFACE.Pack_Data();
                        if (map.TryParse(infodata))
                        {
                            ((ScanCorrGroup)Group1).UpdateForwDatas(map.data);
                        }
                    }
                    break;
                case (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.MAP1_BACKW:
                    {
                        SCANCORR_OBJ_INTERFACE.Pack_Data map = new SCANCORR_OBJ_INTERFACE.Pack_Data();
                        if (map.TryParse(infodata))
                        {
                            ((ScanCorrGroup)Group1).UpdateBackwDatas(map.data);
                        }
                    }
                    break;

                case (ushort)SCANCORR_OBJ_INTERFACE.MEMBER.VALIDRANGE:
                    {
                        SCANCORR_OBJ_INTERFACE.Pack_ValidRange range = new SCANCORR_OBJ_INTERFACE.Pack_ValidRange();
                        if (range.TryParse(infodata))
                        {
                            // Begin and end are assigned one after the other, so a listener
                            // reacting to ValidBegin briefly sees the new begin with the old end.
                            ValidBegin = range.begin;
                            ValidEnd = range.end;
                        }
                    }
                    break;
                // Member ids not listed above are ignored without error.
                default:
                    break;
            }
        }
        #endregion
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
