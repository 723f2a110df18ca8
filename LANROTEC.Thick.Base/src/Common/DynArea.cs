/*
 * Holds live gauge readings and instrument settings as one object whose properties raise
 * PropertyChanged through NotifyPropertyChanged. BoltNo and YRange are computed on read, so the
 * setters they depend on announce them: BoltIndex and FirstBoltNo announce BoltNo, and Alarm
 * announces YRange. The object also subscribes to its own event in the constructor, and it does so
 * before any outside code can. Each Hrs change therefore updates SecuteLock before other listeners
 * hear about Hrs. Every notification runs synchronously on the thread that assigns the property.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace LANROTEC.Thick.Base.Common
{
    /// <summary>
    /// Live gauge readings and instrument settings shared with bound views. Setters raise
    /// PropertyChanged only when the value changes, except ServerIsConnected, ScanBoltNoBegin and
    /// ScanBoltNoEnd, which raise it on every assignment.
    /// </summary>
    public class DynArea : INotifyPropertyChanged
    {
        #region Properties

        #region 实时值
        /// <summary>
        /// Has no initializer, so ControllerState starts as the zero value of CTRL_STATE until the
        /// first assignment.
        /// </summary>
        private CTRL_STATE _controllerState;
        /// <summary>
        /// These initial values are what bound views show until the first real update arrives.
        /// </summary>
        private int thick = 3210;
        private int position = 0;
        /// <summary>
        /// Together with _firstBoltNo this gives BoltNo. With both at 0, BoltNo starts at 0.
        /// </summary>
        private int boltIndex = 0;
        private int ad = 12345;
        private int admax = 65535;
        /// <summary>
        /// Independent of position. Neither the Position setter nor the Position2 setter touches
        /// the other field.
        /// </summary>
        private int position2 = 0;
        /// <summary>
        /// Holds three entries from the start. The property has no setter, so callers update the
        /// items of this collection rather than replacing it.
        /// </summary>
        private ObservableCollection<int> sampleAD = new ObservableCollection<int> { -1, -1, -1 };

        private bool tempState = false;
        private bool datavalid = false;

        private int rolldown = 0;

        /// <summary>
        /// Starts at Stop until a direction is reported.
        /// </summary>
        private Misc.DIRECTION direction = Misc.DIRECTION.Stop;
        /// <summary>
        /// The three double fields are compared with exact inequality in their setters, so any tiny
        /// difference counts as a change.
        /// </summary>
        private double width = 600;
        private double filmVelocity = 0;
        private double velocity = 0;
        private int autoscancounter = 5;

        /// <summary>
        /// All bits are set until a status value is assigned.
        /// </summary>
        private UInt16 iStatus = 0xffff;
        /// <summary>
        /// This is a public field. Writing it directly bypasses OStatus and raises no
        /// PropertyChanged.
        /// </summary>
        public UInt16 oStatus = 0xffff;

        /// <summary>
        /// Starts non-zero, so SecuteLock begins false. The Hrs handler runs only when Hrs actually
        /// changes.
        /// </summary>
        private int hrs = 3;

        /// <summary>
        /// Initialized to the literal text "null", not a null reference, so Version returns a
        /// non-null string until it is assigned.
        /// </summary>
        private string version = "null";
        #endregion

        #region 软件设置
        /// <summary>
        /// Backs QUAVIVOIsConnect, not ServerIsConnected. ServerIsConnected uses serverIsConnect.
        /// </summary>
        private bool isConnect = false;

        /// <summary>
        /// Not derived from the initial hrs value. It only follows Hrs once Hrs is assigned a
        /// different value.
        /// </summary>
        private bool secuteLock = false;

        /* 是否连接了服务器 */
        private bool serverIsConnect = false;

        private LANROTEC.Thick.Base.Common.GAGE_TYPE gagetype = LANROTEC.Thick.Base.Common.GAGE_TYPE.Normal;

        private string productName = "default";

        /// <summary>
        /// With alarm at 1000, YRange starts at 3000. target plays no part in YRange.
        /// </summary>
        private int target = 3000;
        private int alarm = 1000;
        private double comp = 1;
        private int shift = 0;

        /// <summary>
        /// None of the setters checks the bolt ranges against each other or against NBolts. For
        /// example, DataBoltNoBegin 40 with DataBoltNoEnd 30 is stored as given.
        /// </summary>
        private int _dataBoltNoBegin = 0;
        private int dataBoltNoEnd = 30;
        private int _scanBoltNoBegin = 0;
        private int _scanBoltNoEnd = 30;
        private int nbolts = 50;
        private int _firstBoltNo = 0;
        #endregion
        #endregion

        public DynArea()
        {
            // Subscribing to its own event keeps SecuteLock tied to Hrs whenever Hrs is set
            // through its property.
            this.PropertyChanged += DynArea_PropertyChanged;
        }

        /// <summary>
        /// An Hrs of zero turns SecuteLock on and any other value turns it off. SecuteLock notifies
        /// only on change, so repeated non-zero Hrs updates raise no SecuteLock events.
        /// </summary>
        void DynArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler also receives every other notification, including the SecuteLock change
            // it raises itself. That change is ignored here because only the name Hrs is acted on,
            // so the handler does not recurse.
            if (e.PropertyName == "Hrs")
            {
                if (this.Hrs == 0)
                {
                    // This raises a nested SecuteLock notification while the Hrs notification is
                    // still being delivered. Outside subscribers therefore see SecuteLock change
                    // before they see Hrs.
                    this.SecuteLock = true;
                }
                else
                {
                    this.SecuteLock = false;
                }
            }
        }
        #region Public Properties

        #region 实时值
        public int Thick
        {
            get { return this.thick; }
            set
            {
                if (this.thick != value)
                {
                    this.thick = value;
                    // The field is written before the notification, so a handler that reads Thick
                    // gets the new value.
                    this.NotifyPropertyChanged("Thick");
                }
            }
        }

        public int Position
        {
            get { return this.position; }
            set
            {
                if (this.position != value)
                {
                    this.position = value;
                    this.NotifyPropertyChanged("Position");
                }
            }
        }

        public int BoltIndex
        {
            get { return this.boltIndex; }
            set
            {
                if (this.boltIndex != value)
                {
                    this.boltIndex = value;
                    this.NotifyPropertyChanged("BoltIndex");
                    // BoltNo is computed from BoltIndex, so its listeners are told here as well.
                    this.NotifyPropertyChanged("BoltNo");
                }
            }
        }

        /// <summary>
        /// Derived and read-only: BoltIndex 5 with FirstBoltNo 1 gives 6.
        /// </summary>
        public int BoltNo
        {
            // Reads through the properties rather than the fields. The value is never stored, so
            // it is fresh after either input changes.
            get { return this.BoltIndex + this.FirstBoltNo; }
        }

        public int AD
        {
            get { return this.ad; }
            set
            {
                if (this.ad != value)
                {
                    this.ad = value;
                    // AD is not limited by ADMax. An AD above ADMax is stored and announced as
                    // given.
                    this.NotifyPropertyChanged("AD");
                }
            }
        }

        public int ADMax
        {
            get { return this.admax; }
            set
            {
                if (this.admax != value)
                {
                    this.admax = value;
                    this.NotifyPropertyChanged("ADMax");
                }
            }
        }

        public int Position2
        {
            get { return this.position2; }
            set
            {
                if (this.position2 != value)
                {
                    this.position2 = value;
                    this.NotifyPropertyChanged("Position2");
                }
            }
        }

        public ObservableCollection<int> SampleAD
        {
            // Replacing an item raises the collection's CollectionChanged event, not this object's
            // PropertyChanged for SampleAD.
            get { return this.sampleAD; }
        }

        public bool TempState
        {
            get { return this.tempState; }
            set
            {
                if (this.tempState != value)
                {
                    this.tempState = value;
                    this.NotifyPropertyChanged("TempState");
                }
            }
        }

        public bool DataValid
        {
            get { return this.datavalid; }
            set
            {
                if (this.datavalid != value)
                {
                    this.datavalid = value;
                    this.NotifyPropertyChanged("DataValid");
                }
            }
        }

        public int RollDown
        {
            get { return this.rolldown; }
            set
            {
                if (this.rolldown != value)
                {
                    this.rolldown = value;
                    this.NotifyPropertyChanged("RollDown");
                }
            }
        }

        public Misc.DIRECTION Direction
        {
            get { return this.direction; }
            set
            {
                if (this.direction != value)
                {
                    this.direction = value;
                    this.NotifyPropertyChanged("Direction");
                }
            }
        }
        public double Width
        {
            get { return this.width; }
            set
            {
                // Exact double comparison means that assigning NaN raises the event every time,
                // because NaN != NaN is true.
                if (this.width != value)
                {
                    this.width = value;
                    this.NotifyPropertyChanged("Width");
                }
            }
        }

        public double FilmVelocity
        {
            get { return this.filmVelocity; }
            set
            {
                if (this.filmVelocity != value)
                {
                    this.filmVelocity = value;
                    this.NotifyPropertyChanged("FilmVelocity");
                }
            }
        }
        public double Velocity
        {
            get { return this.velocity; }
            set
            {
                if (this.velocity != value)
                {
                    this.velocity = value;
                    this.NotifyPropertyChanged("Velocity");
                }
            }
        }

        public CTRL_STATE ControllerState
        {
            get { return this._controllerState; }
            set
            {
                if (this._controllerState != value)
                {
                    this._controllerState = value;
                    this.NotifyPropertyChanged("ControllerState");
                }
            }
        }

        public int AutoScanCounter
        {
            get { return autoscancounter; }
            set
            {
                if (this.autoscancounter != value)
                {
                    this.autoscancounter = value;
                    this.NotifyPropertyChanged("AutoScanCounter");
                }
            }
        }

        public UInt16 IStatus
        {
            get { return this.iStatus; }
            set
            {
                if (this.iStatus != value)
                {
                    this.iStatus = value;
                    this.NotifyPropertyChanged("IStatus");
                }
            }
        }
        public UInt16 OStatus
        {
            get { return this.oStatus; }
            set 
            {
                if (this.oStatus != value)
                {
                    this.oStatus = value;
                    // Because the oStatus field can be written directly, a later assignment of the
                    // same value here stays silent. For example, writing 5 to the field and then
                    // setting OStatus to 5 raises nothing.
                    this.NotifyPropertyChanged("OStatus");
                }
            }
        }

        public int Hrs 
        {
            get { return this.hrs; }
            set 
            {
                if (this.hrs != value) 
                {
                    this.hrs = value;
                    // This call runs DynArea_PropertyChanged before it returns. So when the Hrs
                    // setter finishes, SecuteLock already matches the new Hrs.
                    this.NotifyPropertyChanged("Hrs");
                }
            }
        }

        public string Version
        {
            get { return version; }
            set
            {
                // String inequality compares by content, so assigning an equal string from another
                // instance raises nothing.
                if (version != value)
                {
                    version = value;
                    this.NotifyPropertyChanged("Version");
                }
            }
        }

        #endregion

        #region 仪表的设置属性
        public bool QUAVIVOIsConnect
        {
            get { return isConnect; }
            set
            {
                if (this.isConnect != value)
                {
                    this.isConnect = value;
                    this.NotifyPropertyChanged("QUAVIVOIsConnect");
                }
            }
        }

        public bool SecuteLock
        {
            get { return this.secuteLock; }
            set
            {
                // The setter is public, so SecuteLock can be set apart from Hrs. The next Hrs
                // change overrides it: SecuteLock set to true with Hrs at 3, then Hrs set to 4,
                // leaves it false.
                if(this.secuteLock != value)
                {
                    this.secuteLock = value;
                    this.NotifyPropertyChanged("SecuteLock");
                }
            }
        }

        public bool ServerIsConnected
        {
            get { return this.serverIsConnect; }
            // Raises the event on every assignment, even when the value is unchanged, so listeners
            // see each connection report.
            set { this.serverIsConnect = value; this.NotifyPropertyChanged("ServerIsConnected"); }
        }

        public LANROTEC.Thick.Base.Common.GAGE_TYPE GageType
        {
            get { return this.gagetype; }
            set
            {
                if (this.gagetype != value)
                {
                    this.gagetype = value;
                    this.NotifyPropertyChanged("GageType");
                }
            }
        }

        public string ProductName
        {
            get { return this.productName; }
            set
            {
                if (this.productName != value)
                {
                    this.productName = value;
                    // Compared by content, like Version. A null value and "default" are different,
                    // so either assignment raises the event.
                    this.NotifyPropertyChanged("ProductName");
                }
            }
        }

        public int Target
        {
            get { return this.target; }
            set
            {
                if (this.target != value)
                {
                    this.target = value;
                    this.NotifyPropertyChanged("Target");
                }
            }
        }
        public int Alarm
        {
            get { return this.alarm; }
            set
            {
                if (this.alarm != value)
                {
                    this.alarm = value;
                    this.NotifyPropertyChanged("Alarm");
                    // YRange is three times Alarm, so it is announced together with Alarm.
                    this.NotifyPropertyChanged("YRange");
                }
            }
        }
        /// <summary>
        /// Derived from Alarm: an Alarm of 1000 gives 3000. The setter ignores its value, so YRange
        /// changes only through Alarm.
        /// </summary>
        public int YRange { get { return alarm * 3; } set { } }

        public double Comp
        {
            get { return this.comp; }
            set
            {
                if (this.comp != value)
                {
                    this.comp = value;
                    // Comp starts at 1 and is compared exactly, so 1.0 and 1.0000001 count as
                    // different.
                    this.NotifyPropertyChanged("Comp");
                }
            }
        }

        public int Shift
        {
            get { return this.shift; }
            set
            {
                if (this.shift != value)
                {
                    this.shift = value;
                    this.NotifyPropertyChanged("Shift");
                }
            }
        }

        public int DataBoltNoBegin
        {
            get { return this._dataBoltNoBegin; }
            set
            {
                if (this._dataBoltNoBegin != value)
                {
                    this._dataBoltNoBegin = value;
                    this.NotifyPropertyChanged("DataBoltNoBegin");
                }
            }
        }
        public int DataBoltNoEnd
        {
            get { return this.dataBoltNoEnd; }
            set
            {
                if (this.dataBoltNoEnd != value)
                {
                    this.dataBoltNoEnd = value;
                    this.NotifyPropertyChanged("DataBoltNoEnd");
                }
            }
        }
        public int ScanBoltNoBegin
        {
            get { return this._scanBoltNoBegin; }
            set
            {
                // There is no equality check, so every assignment raises ScanBoltNoBegin.
                // ScanBoltNoEnd behaves the same way.
                this._scanBoltNoBegin = value;
                this.NotifyPropertyChanged("ScanBoltNoBegin");
            }
        }
        public int ScanBoltNoEnd
        {
            get { return this._scanBoltNoEnd; }
            set
            {
                this._scanBoltNoEnd = value;
                this.NotifyPropertyChanged("ScanBoltNoEnd");
            }
        }
        public int NBolts
        {
            get { return this.nbolts; }
            set
            {
                if (this.nbolts != value)
                {
                    this.nbolts = value;
                    // NBolts feeds neither BoltNo nor any range property. Changing it raises only
                    // NBolts.
                    this.NotifyPropertyChanged("NBolts");
                }
            }
        }
        public int FirstBoltNo
        {
            get { return this._firstBoltNo; }
            set
            {
                if (this._firstBoltNo != value)
                {
                    this._firstBoltNo = value;
                    this.NotifyPropertyChanged("FirstBoltNo");
                    // BoltNo depends on both BoltIndex and FirstBoltNo, so both setters announce
                    // it. For example, FirstBoltNo moving from 0 to 1 with BoltIndex at 5 moves
                    // BoltNo from 5 to 6.
                    this.NotifyPropertyChanged("BoltNo");
                }
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// The null check covers the case with no subscribers, where invoking the event would
        /// throw.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                // Handlers run in subscription order, with this object's own handler first, and a
                // handler that throws stops delivery to the handlers after it.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// This single event carries every property name, including the derived BoltNo and YRange.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
