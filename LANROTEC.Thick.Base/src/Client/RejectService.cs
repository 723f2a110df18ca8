/*
 * Mirrors the server's reject object on the client. It holds editable settings that can be written
 * back, plus position info and three integer data arrays that are only read. ConnectNotify stores
 * the connection, records whether it is connected, requests five members and subscribes to
 * changes. PushGetValue, also reached through PushInfo, parses each member into its properties so
 * bound views are notified. Apply sends only the seven settings with SET_PARAMS and never the
 * position info or the arrays.
 */
using System;
using System.Linq;
using FObjBase;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;

using System.ComponentModel;

namespace LANROTEC.Thick.Base.Client
{
    public class RejectService : FObj,  IRejectService, INotifyPropertyChanged
    {
        IFConn mConn;
        uint mServerID;
        /// <summary>
        /// Snapshot of the connection state taken in ConnectNotify. Nothing else in this class
        /// updates it.
        /// </summary>
        public bool IsConnected = false;
        public RejectService()
        {
            mServerID = OBJ_INTERFACE.REJECT_OBJ_INTERFACE.ID;

            this.PropertyChanged += new PropertyChangedEventHandler(RejectService_PropertyChanged);
        }

        void RejectService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }


        /// <summary>
        /// Packs Enable, ThresholdRatio, IsPercent, PSigma, Sigma, Range1 and Range2 as they are
        /// now and writes them in one request. Local values are not changed here.
        /// </summary>
        public void Apply()
        {
            var pak = new OBJ_INTERFACE.REJECT_OBJ_INTERFACE.Pack_Params
            {
                enable = this.Enable,
                threshold_ratio = this.ThresholdRatio,
                ispercent = this.IsPercent,
                psigma = this.PSigma,
                sigma = this.Sigma,
                range1 = this.Range1,
                range2 = this.Range2,
            };
            CurrObjSys.SetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.REJECT_OBJ_INTERFACE.SET_PARAMS, pak.ToBytes());
        }
        /// <summary>
        /// These settings have no initializers, so they start at false or 0 until a GET_PARAMS
        /// reply is parsed. Apply called before that sends those zero values.
        /// </summary>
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

        private double threshold_ratio;
        public double ThresholdRatio
        {
            get { return threshold_ratio; }
            set
            {
                if (threshold_ratio != value)
                {
                    threshold_ratio = value;
                    this.NotifyPropertyChanged("ThresholdRatio");
                }
            }
        }

        private bool ispercent;
        public bool IsPercent
        {
            get { return ispercent; }
            set
            {
                if (ispercent != value)
                {
                    ispercent = value;
                    NotifyPropertyChanged("IsPercent");
                }
            }
        }


        private double psigma;
        public double PSigma
        {
            get { return psigma; }
            set
            {
                if(psigma != value)
                {
                    psigma = value;
                    NotifyPropertyChanged("PSigma");
                }
            }
        }

        private int sigma;
        public int Sigma
        {
            get { return sigma; }
            set
            {
                if(sigma != value)
                {
                    sigma = value;
                    NotifyPropertyChanged("Sigma");
                }
            }
        }

        private int range1;
        public int Range1
        {
            get { return range1; }
            set
            {
                if (range1 != value)
                {
                    range1 = value;
                    NotifyPropertyChanged("Range1");
                }
            }
        }

        private int range2;
        public int Range2
        {
            get { return range2; }
            set
            {
                if (range2 != value)
                {
                    range2 = value;
                    NotifyPropertyChanged("Range2");
                }
            }
        }

        /// <summary>
        /// Null until the matching GET_* reply has been parsed. Array properties compare
        /// references, not contents: assigning a new array with the same numbers still raises
        /// PropertyChanged, and changing elements of the stored array raises nothing.
        /// </summary>
        private int[] filterdatas;
        public int[] FilterDatas
        {
            get { return filterdatas; }
            set
            {
                if (filterdatas != value)
                {
                    filterdatas = value;
                    NotifyPropertyChanged("FilterDatas");
                }
            }
        }

        private int[] rejectdatas;
        public int[] RejectDatas
        {
            get { return rejectdatas; }
            set
            {
                if (rejectdatas != value)
                {
                    rejectdatas = value;
                    NotifyPropertyChanged("RejectDatas");
                }
            }
        }

        private int[] sigmadatas;
        public int[] SigmaDatas
        {
            get { return sigmadatas; }
            set
            {
                if (sigmadatas != value)
                {
                    sigmadatas = value;
                    NotifyPropertyChanged("SigmaDatas");
                }
            }
        }

        /// <summary>
        /// PosOfGrid, PosLen and Target are filled only from GET_POSINFO, and Apply does not send
        /// them.
        /// </summary>
        private int posofgrid = 10;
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

        private int poslen = 8900;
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
        /// Target has no initializer and stays 0 until GET_POSINFO is parsed.
        /// </summary>
        private int target;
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
        /// <summary>
        /// The constructor subscribes a handler to PropertyChanged, so the event is non-null from
        /// then on and this call always invokes it.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region IRejectParamService 成员

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public override void Dispose()
        {
            CurrObjSys.ObjRemove(this, mConn);
        }

        /// <summary>
        /// IsConnected is updated on every call. The five reads and the subscription (mask
        /// UInt32.MaxValue, every bit set) are sent only when connected, and each read's reply has
        /// its own case in PushGetValue.
        /// </summary>
        public override void ConnectNotify(IFConn from)
        {
            mConn = from;
            IsConnected = from.IsConnected;
            if (from.IsConnected)
            {
                CurrObjSys.GetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.REJECT_OBJ_INTERFACE.GET_PARAMS);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.REJECT_OBJ_INTERFACE.GET_POSINFO);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.REJECT_OBJ_INTERFACE.GET_FILTERDATAS);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.REJECT_OBJ_INTERFACE.GET_REJECTDATAS);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.REJECT_OBJ_INTERFACE.GET_SIGMADATAS);
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, UInt32.MaxValue, SENSE_CONFIG.OnChange);
            }
        }
        /// <summary>
        /// Each case parses into a fresh pack and applies it only when TryParse succeeds. A bad
        /// payload leaves that group of properties as it was and does not affect the other groups.
        /// </summary>
        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch(memid)
            {
                case OBJ_INTERFACE.REJECT_OBJ_INTERFACE.GET_PARAMS:
                    OBJ_INTERFACE.REJECT_OBJ_INTERFACE.Pack_Params ParData = new OBJ_INTERFACE.REJECT_OBJ_INTERFACE.Pack_Params();
                    if (ParData.TryParse(infodata))
                    {
                        // Assigned through the setters so that only values that differ raise
                        // PropertyChanged.
                        Enable = ParData.enable;
                        ThresholdRatio = ParData.threshold_ratio;
                        IsPercent = ParData.ispercent;
                        PSigma = ParData.psigma;
                        Sigma = ParData.sigma;
                        Range1 = ParData.range1;
                        Range2 = ParData.range2;
                    }
                    break;
                case OBJ_INTERFACE.REJECT_OBJ_INTERFACE.GET_POSINFO:
                    OBJ_INTERFACE.REJECT_OBJ_INTERFACE.Pack_PosInfo PosInfoFromDsp = new OBJ_INTERFACE.REJECT_OBJ_INTERFACE.Pack_PosInfo();
                    if (PosInfoFromDsp.TryParse(infodata))
                    {
                        PosOfGrid = PosInfoFromDsp.posofgrid;
                        PosLen = PosInfoFromDsp.poslen;
                        Target = PosInfoFromDsp.target;
                    }
                    break;
                case OBJ_INTERFACE.REJECT_OBJ_INTERFACE.GET_FILTERDATAS:
                    OBJ_INTERFACE.REJECT_OBJ_INTERFACE.Pack_Data FilterDataFromDsp = new OBJ_INTERFACE.REJECT_OBJ_INTERFACE.Pack_Data();
                    if (FilterDataFromDsp.TryParse(infodata))
                    {
                        // Cloning gives the service its own copy, independent of the pack. Because
                        // the clone is a new array, the reference check in the setter always
                        // passes, so every successful parse raises FilterDatas even when the
                        // numbers are identical.
                        FilterDatas = (int[])FilterDataFromDsp.data.Clone();
                    }
                    break;
                case OBJ_INTERFACE.REJECT_OBJ_INTERFACE.GET_REJECTDATAS:
                    OBJ_INTERFACE.REJECT_OBJ_INTERFACE.Pack_Data RejectDataFromDsp = new OBJ_INTERFACE.REJECT_OBJ_INTERFACE.Pack_Data();
                    if (RejectDataFromDsp.TryParse(infodata))
                    {
                        // Same copy-and-notify pattern as the filter data: every successful parse
                        // yields a new array and an event.
                        RejectDatas = (int[])RejectDataFromDsp.data.Clone();
                    }
                    break;
                case OBJ_INTERFACE.REJECT_OBJ_INTERFACE.GET_SIGMADATAS:
                    OBJ_INTERFACE.REJECT_OBJ_INTERFACE.Pack_Data SigmaDataFromDsp = new OBJ_INTERFACE.REJECT_OBJ_INTERFACE.Pack_Data();
                    if (SigmaDataFromDsp.TryParse(infodata))
                    {
                        // Same copy-and-notify pattern as the filter data.
                        SigmaDatas = (int[])SigmaDataFromDsp.data.Clone();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Pushed notifications go through the same switch. An info id equal to one of the GET_*
        /// ids updates its group exactly like a read reply, and other ids are ignored.
        /// </summary>
        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            PushGetValue(from, srcid, infoid, infodata);
        }
    }
}
