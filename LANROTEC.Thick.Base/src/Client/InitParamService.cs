/*
 * Mirrors the server's initial-parameter object on the client as bindable properties.
 * ConnectNotify stores the connection, asks for the GET_PARAMS member and subscribes to changes.
 * Read replies and pushed updates both end in PushGetValue, which parses a Pack_Params and copies
 * its fields through the property setters so bound views are notified. Apply goes the other way:
 * it packs the current property values and sends them with SET_PARAMS. The connection field stays
 * null until ConnectNotify runs, so Apply and Dispose depend on that call having happened first.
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
    public class InitParamService : FObj, IInitParamService, INotifyPropertyChanged
    {
        /// <summary>
        /// Connection handed over by ConnectNotify. It is null before that, and Apply and Dispose
        /// use it for their requests.
        /// </summary>
        private IFConn mConn;
        /// <summary>
        /// Identifier of the server-side object that requests here are addressed to. It is assigned
        /// only in the constructor.
        /// </summary>
        private uint mServerID;
        public InitParamService() 
        {
            mServerID = OBJ_INTERFACE.INITPARAM_OBJ_INTERFACE.ID;
        }

        /// <summary>
        /// Field defaults like this one are what bindings see until the first GET_PARAMS reply has
        /// been parsed, and what Apply sends if it runs before that.
        /// </summary>
        private int poslen = 8900;
        public int PosLength 
        {
            get { return poslen; }
            // Unlike the other setters, this one has no equality check. PropertyChanged is raised
            // on every assignment, including the one made by each parsed GET_PARAMS payload even
            // when the value is unchanged.
            set 
            {
                poslen = value;
                NotifyPropertyChanged("PosLength");
            }
        }

        private int autoOriginInterval = 10;
        public int AutoOrgInterval 
        {
            get 
            { 
                return autoOriginInterval; 
            }
            set
            {
                // The remaining setters follow this pattern: the event is raised only when the
                // value actually differs, so re-applying identical server values produces no
                // notification.
                if (autoOriginInterval != value)
                {
                    autoOriginInterval = value;
                    NotifyPropertyChanged("AutoOrgInterval");
                }
            }
        }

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

        private int adlag = 0;
        public int ADLag 
        {
            get { return adlag; }
            set 
            {
                if (adlag != value)
                {
                    adlag = value;
                    NotifyPropertyChanged("ADLag");
                }
            }
        }

        private double _encoder1_mmpp = 0.1;
        public double Encoder1_mmpp 
        {
            get { return _encoder1_mmpp; }
            set 
            {
                // Doubles are compared exactly, so 0.1 against 0.1000001 counts as a change. A NaN
                // compares unequal to everything, so assigning NaN notifies every time.
                if (_encoder1_mmpp != value)
                {
                    _encoder1_mmpp = value;
                    NotifyPropertyChanged("Encoder1_mmpp");
                }
            }        
        }

        private double speed1Scale = 1.0f;
        public double Speed1Scale 
        {
            get 
            {
                return speed1Scale;
            }
            set 
            {
                if (speed1Scale != value)
                {
                    speed1Scale = value;
                    NotifyPropertyChanged("Speed1Scale");
                }
            }           
        }

        private FilmVSRC filmVSrc = FilmVSRC.ROUND;
        public FilmVSRC FilmVSrc 
        {
            get 
            {
                return filmVSrc;
            }
            set 
            {
                if (filmVSrc != value)
                {
                    filmVSrc = value;
                    NotifyPropertyChanged("FilmVSrc");
                }
            }
        }
        private int filmVThreshold = 5;
        public int FilmVThreshold 
        {
            get 
            {
                return filmVThreshold;
            }
            set 
            {
                if (filmVThreshold != value)
                {
                    filmVThreshold = value;
                    NotifyPropertyChanged("FilmVThreshold");
                }
            }
        }

        private double _encoder2_mmpp = 0.1;
        public double Encoder2_mmpp 
        {
            get { return _encoder2_mmpp; }
            set 
            {
                if (_encoder2_mmpp != value)
                {
                    _encoder2_mmpp = value;
                    NotifyPropertyChanged("Encoder2_mmpp");
                }
            }       
        }

        /// <summary>
        /// Kept as a float, unlike the neighbouring scale values, and handed to Pack_Params in that
        /// type.
        /// </summary>
        private float _encoder2_comp = 1.0f;
        public float Encoder2_comp 
        {
            get { return _encoder2_comp; }
            set 
            {
                if (_encoder2_comp != value)
                {
                    _encoder2_comp = value;
                    NotifyPropertyChanged("Encoder2_comp");
                }
            }
        }

        private double mmOfR = 314;
        public double MmOfR 
        {
            get 
            {
                return mmOfR;
            }
            set 
            {
                if (mmOfR != value)
                {
                    mmOfR = value;
                    NotifyPropertyChanged("MmOfR");
                }
            }
        }

        private DATAVALIDSRC dataValidSrc = DATAVALIDSRC.VALID;
        public DATAVALIDSRC DataValidSrc 
        {
            get 
            {
                return dataValidSrc;
            }
            set 
            {
                if (dataValidSrc != value)
                {
                    dataValidSrc = value;
                    NotifyPropertyChanged("DataValidSrc");
                }
            }
        }

        private bool autof1f3 = false;
        public bool AutoF1F3 
        {
            get 
            {
                return autof1f3;
            }
            set 
            {
                if (autof1f3 != value)
                {
                    autof1f3 = value;
                    NotifyPropertyChanged("AutoF1F3");
                }
            }
        }

        private int restartdelay = 5;
        public int ReStartDelay 
        {
            get 
            {
                return restartdelay;
            }
            set 
            {
                if (restartdelay != value)
                {
                    restartdelay = value;
                    NotifyPropertyChanged("ReStartDelay");
                }
            }
        }

        /// <summary>
        /// The velocity and time values from here on are unsigned, so they cannot hold a negative
        /// number.
        /// </summary>
        private uint velocity_scan = 8000;
        public uint VScan 
        {
            get 
            {
                return velocity_scan;
            }
            set 
            {
                if (velocity_scan != value)
                {
                    velocity_scan = value;
                    NotifyPropertyChanged("VScan");
                }
            }
        }

        private uint velocity_jog = 5000;
        public uint VJOG 
        {
            get 
            {
                return velocity_jog;
            }
            set
            {
                if (velocity_jog != value)
                {
                    velocity_jog = value;
                    NotifyPropertyChanged("VJOG");
                }
            }
        }

        private uint velocity_accuracy = 3000;
        public uint VAccuracy 
        {
            get 
            {
                return velocity_accuracy;
            }
            set 
            {
                if (velocity_accuracy != value)
                {
                    velocity_accuracy = value;
                    NotifyPropertyChanged("VAccuracy");
                }
            }
        }

        private uint sv = 500;
        public uint SVelocity 
        {
            get 
            {
                return sv;
            }
            set 
            {
                if (sv != value)
                {
                    sv = value;
                    NotifyPropertyChanged("SVelocity");
                }
            }
        }

        private uint atime = 200;
        public uint ATime 
        {
            get 
            {
                return atime;
            }
            set 
            {
                if (atime != value)
                {
                    atime = value;
                    NotifyPropertyChanged("ATime");
                }
            }
        }
        private uint dtime = 200;
        public uint DTime 
        {
            get 
            {
                return dtime;
            }
            set 
            {
                if (dtime != value)
                {
                    dtime = value;
                    NotifyPropertyChanged("DTime");
                }
            }
        }

        private uint hv1 = 5000;
        public uint HVelocity1 
        {
            get 
            {
                return hv1;
            }
            set
            {
                if (hv1 != value)
                {
                    hv1 = value;
                    NotifyPropertyChanged("HVelocity1");
                }
            }
        }
        private uint hv2 = 1000;
        public uint HVelocity2 
        {
            get 
            {
                return hv2;
            }
            set 
            {
                if (hv2 != value)
                {
                    hv2 = value;
                    NotifyPropertyChanged("HVelocity2");
                }
            }
        }

        private bool hasProfileSample = false;
        public bool HasProfileSample 
        {
            get 
            {
                return hasProfileSample;
            }
            set 
            {
                if (hasProfileSample != value)
                {
                    hasProfileSample = value;
                    NotifyPropertyChanged("HasProfileSample");
                }
            }
        }

        private bool hashold = false;
        public bool HasHold 
        {
            get 
            {
                return hashold;
            }
            set 
            {
                if (hashold != value)
                {
                    hashold = value;
                    NotifyPropertyChanged("HasHold");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when someone has subscribed. The setters pass their own
        /// property names, which is what data bindings match against.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyname)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        /// <summary>
        /// Builds a snapshot of the current property values and writes it in one SET_PARAMS
        /// request. Nothing local changes here. The properties move only through their setters or
        /// through a later parsed GET_PARAMS payload.
        /// </summary>
        public void Apply()
        {
            OBJ_INTERFACE.INITPARAM_OBJ_INTERFACE.Pack_Params par = new OBJ_INTERFACE.INITPARAM_OBJ_INTERFACE.Pack_Params
            {
                poslength = this.PosLength,
                auto_org_interval = this.AutoOrgInterval,
                adlag = this.ADLag,
                encoder1_mmpp = this.Encoder1_mmpp,
                speed1scale = this.Speed1Scale,
                filmVSrc = this.FilmVSrc,
                filmVThreshold = this.FilmVThreshold,
                encoder2_mmpp = this.Encoder2_mmpp,
                mmOfR = this.MmOfR,
                encoder2_comp = this.Encoder2_comp,
                data_valid_src = this.DataValidSrc,
                autof1f3 = this.AutoF1F3,
                restartDelay = this.ReStartDelay,
                vscan = this.VScan,
                vjog = this.VJOG,
                vaccuracy = this.VAccuracy,
                svelocity = this.SVelocity,
                atime = this.ATime,
                dtime = this.DTime,
                hvelocity1 = this.HVelocity1,
                hvelocity2 = this.HVelocity2,
                hasProfileSample = this.HasProfileSample,
                hasHold = this.HasHold
            };
            // The bytes from ToBytes form the whole request body, and mServerID selects the server
            // object being written.
            CurrObjSys.SetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.INITPARAM_OBJ_INTERFACE.SET_PARAMS, par.ToBytes());
        }

        /// <summary>
        /// Unregisters this object from CurrObjSys using the stored connection, so it relies on
        /// ConnectNotify having supplied one.
        /// </summary>
        public override void Dispose()
        {
            CurrObjSys.ObjRemove(this, mConn);
        }

        /// <summary>
        /// Stores the connection even when it reports not connected, so later calls still have it.
        /// The initial read and the subscription are sent only while IsConnected is true.
        /// </summary>
        public override void ConnectNotify(IFConn from)
        {
            mConn = from;
            if (from.IsConnected)
            {
                // Requests the full parameter set once. The GET_PARAMS case in PushGetValue
                // handles the reply.
                CurrObjSys.GetValueEx(mConn, mServerID, ID, OBJ_INTERFACE.INITPARAM_OBJ_INTERFACE.GET_PARAMS);
                // Subscribes in OnChange mode with a mask of UInt32.MaxValue, meaning every bit is
                // set. PushInfo receives the pushed changes.
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, UInt32.MaxValue, SENSE_CONFIG.OnChange);
            }
        }
        /// <summary>
        /// Handles only GET_PARAMS and ignores any other member id. A payload that fails TryParse
        /// is dropped before any property is touched, so the previous values stay in place.
        /// </summary>
        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case OBJ_INTERFACE.INITPARAM_OBJ_INTERFACE.GET_PARAMS:
                    OBJ_INTERFACE.INITPARAM_OBJ_INTERFACE.Pack_Params par 
                        = new OBJ_INTERFACE.INITPARAM_OBJ_INTERFACE.Pack_Params();
                    if (!par.TryParse(infodata))
                        return;

                    // Values go through the setters rather than the fields, so each changed value
                    // raises PropertyChanged. For example, if only VScan went from 8000 to 9000,
                    // the events would be PosLength (which always notifies) and VScan.
                    PosLength = par.poslength;
                    AutoOrgInterval = par.auto_org_interval;
                    PosOfGrid = par.posOfGrid;
                    ADLag = par.adlag;
                    Encoder1_mmpp = par.encoder1_mmpp;
                    Speed1Scale = par.speed1scale;
                    FilmVSrc = par.filmVSrc;
                    FilmVThreshold = par.filmVThreshold;
                    Encoder2_mmpp = par.encoder2_mmpp;
                    Encoder2_comp = par.encoder2_comp;
                    MmOfR = par.mmOfR;
                    DataValidSrc = par.data_valid_src;
                    AutoF1F3 = par.autof1f3;
                    ReStartDelay = par.restartDelay;
                    VScan = par.vscan;
                    VJOG = par.vjog;
                    VAccuracy = par.vaccuracy;
                    SVelocity = par.svelocity;
                    ATime = par.atime;
                    DTime = par.dtime;
                    HVelocity1 = par.hvelocity1;
                    HVelocity2 = par.hvelocity2;
                    HasProfileSample = par.hasProfileSample;
                    HasHold = par.hasHold;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Pushed notifications reuse the same switch. An info id equal to GET_PARAMS updates the
        /// properties exactly like a read reply, and other ids are ignored.
        /// </summary>
        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            PushGetValue(from, srcid, infoid, infodata);
        }
    }
}
