/*
 * Holds setup values with defaults, raises PropertyChanged when they change, and saves them to and
 * loads them from an XML file through SaveToXmlHepler. The file path defaults to initparam.xml.
 * The constructor that takes a path loads at once, while the parameterless one keeps the field
 * defaults until Load is called. GetSavePropertyNames gives the helper the property names to
 * handle, and Apply only saves.
 */
using System;
using System.ComponentModel;

using LANROTEC.Thick.Base.IService;
using Misc;
using LANROTEC.Thick.Base.Common;

using System.Xml.Serialization;

namespace LANROTEC.Thick.Base.Server
{
    public class InitParam : IInitParamService, INotifyPropertyChanged, ISaveToXml
    {
        /// <summary>
        /// Unlike the other setters, this one raises PropertyChanged even when the value is
        /// unchanged.
        /// </summary>
        public int PosLength
        {
            get { return poslen; }
            set
            {
                poslen = value;
                NotifyPropertyChanged("PosLength");
                
            }
        }

        /// <summary>
        /// Not among the names GetSavePropertyNames returns, so it is outside the saved set and
        /// keeps its default unless code sets it.
        /// </summary>
        public int PosOfGrid
        {
            get
            {
                return posofgrid;
            }
            set
            {
                if (posofgrid != value)
                {
                    posofgrid = value;
                    NotifyPropertyChanged("PosOfGrid");
                }
            }
        }

        public int ADLag
        {
            get
            {
                return adlag;
            }
            set
            {
                if (adlag != value)
                {
                    adlag = value;
                    NotifyPropertyChanged("ADLag");
                }
            }
        }

        public int AutoOrgInterval
        {
            get { return autoOriginInterval; }
            set
            {
                if (autoOriginInterval != value)
                {
                    autoOriginInterval = value;
                    NotifyPropertyChanged("AutoOrgInterval");
                }
            }
        }

        public FilmVSRC FilmVSrc
        {
            get { return filmVSrc; }
            set
            {
                if (filmVSrc != value)
                {
                    filmVSrc = value;
                    NotifyPropertyChanged("FilmVSrc");
                }
            }
        }

        public int FilmVThreshold
        {
            get { return filmVThreshold; }
            set
            {
                if (filmVThreshold != value)
                {
                    filmVThreshold = value;
                    NotifyPropertyChanged("FilmVThreshold");
                }
            }
        }

        /// <summary>
        /// Double and float values are compared with exact !=, so any difference at all raises a
        /// notification.
        /// </summary>
        public Double Encoder2_mmpp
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

        public double MmOfR
        {
            get { return mmOfR; }
            set
            {
                if (mmOfR != value)
                {
                    mmOfR = value;
                    NotifyPropertyChanged("MmOfR");
                }
            }
        }

        public Double Encoder1_mmpp
        {
            get { return _encoder1_mmpp; }
            set
            {
                if (_encoder1_mmpp != value)
                {
                    _encoder1_mmpp = value;
                    NotifyPropertyChanged("Encoder1_mmpp");
                }
            }
        }

        /// <summary>
        /// Also left out of GetSavePropertyNames, like PosOfGrid.
        /// </summary>
        public Double Speed1Scale
        {
            get { return speed1Scale; }
            set
            {
                if (speed1Scale != value)
                {
                    speed1Scale = value;
                    NotifyPropertyChanged("Speed1Scale");
                }
            }
        }

        /// <summary>
        /// Setting a value here only stores it and notifies; nothing in this class passes it to a
        /// drive.
        /// </summary>
        public UInt32 VScan
        {
            get { return velocity_scan; }
            set
            {
                if (velocity_scan != value)
                {
                    velocity_scan = value;
                    NotifyPropertyChanged("VScan");
                }
            }
        }

        public UInt32 VJOG
        {
            get { return velocity_jog; }
            set
            {
                if (velocity_jog != value)
                {
                    velocity_jog = value;
                    NotifyPropertyChanged("VJOG");
                }
            }
        }

        public UInt32 VAccuracy
        {
            get { return velocity_accuracy; }
            set
            {
                if (velocity_accuracy != value)
                {
                    velocity_accuracy = value;
                    NotifyPropertyChanged("VAccuracy");
                }
            }
        }

        public UInt32 SVelocity
        {
            get { return sv; }
            set
            {
                if (sv != value)
                {
                    sv = value;
                    NotifyPropertyChanged("SVelocity");
                }
            }
        }

        public UInt32 ATime
        {
            get { return atime; }
            set
            {
                if (atime != value)
                {
                    atime = value;
                    NotifyPropertyChanged("ATime");
                }
            }
        }

        public UInt32 DTime
        {
            get { return dtime; }
            set
            {
                if (dtime != value)
                {
                    dtime = value;
                    NotifyPropertyChanged("DTime");
                }
            }
        }

        public UInt32 HVelocity1
        {
            get { return hv1; }
            set
            {
                if (hv1 != value)
                {
                    hv1 = value;
                    NotifyPropertyChanged("HVelocity1");
                }
            }
        }

        public UInt32 HVelocity2
        {
            get { return hv2; }
            set
            {
                if (hv2 != value)
                {
                    hv2 = value;
                    NotifyPropertyChanged("HVelocity2");
                }
            }
        }

        public DATAVALIDSRC DataValidSrc
        {
            get { return dataValidSrc; }
            set
            {
                if (dataValidSrc != value)
                {
                    dataValidSrc = value;
                    NotifyPropertyChanged("DataValidSrc");
                }
            }
        }

        /// <summary>
        /// Notifies only on a real change, like the other bool settings below.
        /// </summary>
        public bool AutoF1F3
        {
            get { return autof1f3; }
            set
            {
                if (autof1f3 != value)
                {
                    autof1f3 = value;
                    NotifyPropertyChanged("AutoF1F3");
                }
            }
        }

        public int ReStartDelay
        {
            get { return restartdelay; }
            set
            {
                if (restartdelay != value)
                {
                    restartdelay = value;
                    NotifyPropertyChanged("ReStartDelay");
                }
            }
        }


        public bool HasProfileSample
        {
            get { return hasProfileSample; }
            set
            {
                if (hasProfileSample != value)
                {
                    hasProfileSample = value;
                    NotifyPropertyChanged("HasProfileSample");
                }
            }
        }

        public bool HasHold
        {
            get { return hashold; }
            set
            {
                if (hashold != value)
                {
                    hashold = value;
                    NotifyPropertyChanged("HasHold");
                }
            }
        }


        /// <summary>
        /// Field initializers run before the constructor body, so in the path constructor any value
        /// that Load reads from the file replaces these defaults.
        /// </summary>
        private int poslen = 8900;
        private int posofgrid = 10;
        private int adlag = 0;
        private int autoOriginInterval = 10;
        private FilmVSRC filmVSrc = FilmVSRC.ROUND;
        private int filmVThreshold = 5;

        private Double _encoder2_mmpp = 0.1;
        private float _encoder2_comp = 1f;
        /// <summary>
        /// 314f and 1f are float literals widened to double on assignment.
        /// </summary>
        private Double mmOfR = 314f;
        private Double _encoder1_mmpp = 0.1;
        private Double speed1Scale = 1f;
        private UInt32 velocity_scan = 8000;
        private UInt32 velocity_jog = 5000;
        private UInt32 velocity_accuracy = 3000;
        private UInt32 sv = 500;
        private UInt32 atime = 200;
        private UInt32 dtime = 200;
        private UInt32 hv1 = 5000;
        private UInt32 hv2 = 1000;
        private DATAVALIDSRC dataValidSrc = DATAVALIDSRC.VALID;
        private bool autof1f3 = false;      // Õý£¯·´¾ùÉ¨Ãè Ä¬ÈÏ¹Ø±Õ
        private int restartdelay = 5;       // ÖØÐÂ¿ªÊ¼²âÁ¿µÄÑÓÊ± Ä¬ÈÏ5s
        private bool hasProfileSample = false;
        private bool hashold = true;

        /// <summary>
        /// A relative file name, used unless the path constructor receives a non-empty path.
        /// </summary>
        string param_path = "initparam.xml";

        public InitParam()
        {

        }

        /// <summary>
        /// A null or empty path keeps initparam.xml. Load's result is discarded, so the constructor
        /// gives no sign whether the file was read.
        /// </summary>
        public InitParam(string param_path)
        {
            if (!string.IsNullOrEmpty(param_path))
                this.param_path = param_path;

            Load();
        }

        /// <summary>
        /// Fills this object from param_path; the bool comes straight from SaveToXmlHepler.
        /// </summary>
        public bool Load()
        {
            return SaveToXmlHepler.Load(param_path, this);
        }

        /// <summary>
        /// Writes the current values to param_path and returns the helper's bool result.
        /// </summary>
        public bool Save()
        {
            return SaveToXmlHepler.Save(param_path, this);
        }

        /// <summary>
        /// Handlers run on the thread that set the property, before the setter returns.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Returns 22 names, each equal to a property of this class; PosOfGrid and Speed1Scale are
        /// the two properties not listed. Renaming a property without updating its string here
        /// drops it from this list.
        /// </summary>
        public string[] GetSavePropertyNames()
        {

            return new string[] { "PosLength", "AutoOrgInterval", "VScan", "VJOG", "VAccuracy", "SVelocity", "ATime", 
                "DTime", "HVelocity1", "HVelocity2", "Encoder1_mmpp", "FilmVSrc", "FilmVThreshold", "Encoder2_mmpp", "Encoder2_comp",
            "MmOfR","DataValidSrc","AutoF1F3","ReStartDelay","HasProfileSample","HasHold",
            "ADLag"
            };
            
        }

        /// <summary>
        /// Applying means only writing the values to the file; it does not reload them or notify
        /// anyone.
        /// </summary>
        public void Apply()
        {
            Save();
        }
    }
}
