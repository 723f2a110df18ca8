/*
 * Client settings kept in "csysparam.xml": server endpoint, UI language, warning tip path and two
 * on-screen keyboard switches. Each setter raises PropertyChanged only on a real change.
 * SaveToXmlHepler reads and writes the properties whose names GetSavePropertyNames returns.
 */
using System;
using Misc;
using System.Net;
using System.ComponentModel;
using System.Windows;

namespace ThickTcpUiInWindow
{
    /// <summary>
    /// 配置参数，只读
    /// </summary>    
    public class SysParam : INotifyPropertyChanged , ISaveToXml
    {
        /// <summary>
        /// The default endpoint is the local machine on port 20006, used until Load or a setter
        /// changes it.
        /// </summary>
        IPEndPoint serverep = Misc.StringConverter.ToIPEndPoint("127.0.0.1:20006");
        public IPEndPoint ServerIPEP
        {
            get { return serverep; }
            set
            {
                // Equal or identical endpoints return early, and so does a null value, so
                // ServerIPEP is never set to null here.
                if (object.Equals(serverep, value))
                    return;
                if(value==null)
                    return;
                if (!serverep.Equals(value))
                {
                    // Stores a fresh copy of the address and port, so later changes to the
                    // caller's IPEndPoint object do not alter the setting.
                    serverep = new IPEndPoint(value.Address, value.Port);
                    NotifyPropertyChanged("ServerIPEP");
                }
            }
        }
        string _language="zh-CN";
        public  string Language
        {
            get { return _language; }
            set
            {
                // The ordinal comparison makes a change in case, such as "zh-cn" versus "zh-CN",
                // count as a new value.
                if (string.Equals(_language, value, StringComparison.Ordinal))
                    return;
                // A null or empty value is ignored, so Language keeps a nonempty culture name.
                if (!string.IsNullOrEmpty(value))
                {
                    _language = value;
                    NotifyPropertyChanged("Language");
                }
            }
        }

        string warningTipPath;
        public string WarningTipPath
        {
            get { return warningTipPath; }
            set 
            {
                // Unlike Language, this setter accepts null or empty paths.
                if (warningTipPath != value)
                {
                    warningTipPath = value;
                    NotifyPropertyChanged("WarningTipPath");
                }
            }
        }



        bool haveosk = false;
        /// <summary>
        /// Declared virtual, so a subclass can override the switch.
        /// </summary>
        public virtual bool HaveOSK
        {
            get { return haveosk; }
            set
            {
                if (haveosk != value)
                {
                    haveosk = value;
                    NotifyPropertyChanged("HaveOSK");
                }
            }
        }

        bool haveosk_mouse = false;
        public virtual bool HaveOSK_mouse
        {
            get { return haveosk_mouse; }
            set
            {
                if (haveosk_mouse!= value)
                {
                    haveosk_mouse = value;
                    NotifyPropertyChanged("HaveOSK_mouse");
                }
            }
        }

        

        

        protected bool ignore=false;
        public SysParam()
        {
            
        }
        public  void Load()
        {
            // The flag is true while the file is loaded and false again once SaveToXmlHepler.Load
            // returns.
            ignore = true;  
            SaveToXmlHepler.Load("csysparam.xml", this);
            ignore = false;
        }
        public  void Save()
        {
            SaveToXmlHepler.Save("csysparam.xml", this);
        }
       


        protected void NotifyPropertyChanged(String propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
  
        /// <summary>
        /// SaveToXmlHepler persists these names. Any new setting has to be added here to be saved
        /// and loaded, and a subclass can override the method to add its own.
        /// </summary>
        public virtual string[] GetSavePropertyNames()
        {
            return new string[]{ "ServerIPEP","Language","WarningTipPath",
                                 "HaveOSK","HaveOSK_mouse"};
        }
    }

  
}
