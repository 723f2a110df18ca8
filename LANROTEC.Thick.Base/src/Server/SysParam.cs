/*
 * Holds the server's listen endpoint, the motion board endpoint, its CRC flag and grid smoothing,
 * and stores them in an XML file through SaveToXmlHepler. The class listens to its own
 * PropertyChanged and saves at once when one of the three device settings changes, except while
 * Load runs. LocalEP is written to the file, but a change to it alone does not trigger a save.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.ComponentModel;
using Misc;

namespace LANROTEC.Thick.Base.Server
{
    public class SysParam : INotifyPropertyChanged,ISaveToXml
    {
        /// <summary>
        /// These defaults stay in place when nothing is loaded.
        /// </summary>
        IPEndPoint m_IPEP_server = Misc.StringConverter.ToIPEndPoint("127.0.0.1:20006");
        public IPEndPoint LocalEP
        {
            get { return m_IPEP_server; }
            // Raises a change on every set, even for an equal value, and accepts null; it is not
            // in the auto-save list, so Save must be called to keep it.
            set
            {
                m_IPEP_server = value;
                NotifyPropertyChanged("LocalEP"); 
            }
        }



        IPEndPoint m_IPEP_quavivo7_device = Misc.StringConverter.ToIPEndPoint("192.168.250.10:20006");
        public IPEndPoint QUAVIVO7EP
        {
            get
            {
                return m_IPEP_quavivo7_device;
            }
            set
            {
                // A null value is ignored, so this endpoint is never null. Equals compares address
                // and port, so an equal endpoint raises nothing and saves nothing.
                if(value == null) return;
                if (!m_IPEP_quavivo7_device.Equals(value))
                {
                    // A new IPEndPoint is stored rather than the caller's object, so later changes
                    // to that object's Address or Port do not alter this setting.
                    m_IPEP_quavivo7_device = new IPEndPoint(value.Address, value.Port);
                    NotifyPropertyChanged("QUAVIVO7EP"); 
                }
            }
        }

        bool quavivo7_hascrc = false;
        public bool QUAVIVO7_HasCRC
        {
            get
            {
                return quavivo7_hascrc;
            }
            set
            {
                if (quavivo7_hascrc != value)
                {
                    quavivo7_hascrc = value;
                    NotifyPropertyChanged("QUAVIVO7_HasCRC");
                }
            }
        }
        int quavivo7_grid_smooth = 0;
        public int QUAVIVO7_GridSmooth
        {
            get
            {
                return quavivo7_grid_smooth;
            }
            set
            {
                if (quavivo7_grid_smooth != value)
                {
                    quavivo7_grid_smooth = value;
                    NotifyPropertyChanged("QUAVIVO7_GridSmooth");
                }
            }
        }

        /// <summary>
        /// 参数文件保存位置
        /// </summary>
        string param_path = @"sysparam.xml";

        /// <summary>
        /// Keeps the defaults and the default file name; nothing is loaded.
        /// </summary>
        public SysParam()
        {
            PropertyChanged += new PropertyChangedEventHandler(SysParam_PropertyChanged);
        }

        /// <summary>
        /// A null or empty path keeps sysparam.xml. Load runs before the save handler is attached,
        /// so reading the file does not write it back.
        /// </summary>
        public SysParam(string param_path)
        {
            if (!string.IsNullOrEmpty(param_path))
                this.param_path = param_path;
            Load();
            PropertyChanged += new PropertyChangedEventHandler(SysParam_PropertyChanged);
        }
        bool isLoading = false;
        void SysParam_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Load sets isLoading, so values the helper applies during a later Load do not each
            // save the file.
            if (isLoading) return;
            if (e.PropertyName == "QUAVIVO7EP" || e.PropertyName == "QUAVIVO7_HasCRC"
                || e.PropertyName == "QUAVIVO7_GridSmooth"
                )
            {// 直接保存
                Save();
            }
        }
        /// <summary>
        /// 加载本地参数文件
        /// </summary>
        public bool Load()
        {
            isLoading = true;
            bool ret = SaveToXmlHepler.Load(param_path, this);
            isLoading = false;
            return ret;
        }

        /// <summary>
        /// 保存参数到本地参数文件
        /// </summary>
        public void Save()
        {
            SaveToXmlHepler.Save(param_path, this);
        }

        #region<INotifyPropertyChanged>NotifyPropertyChanged 接口实现
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }
        #endregion

        #region<ISaveToXml接口实现>
        public string[] GetSavePropertyNames()
        {
            // !!!NOTICE!!!
            // 输出的xml要符合FLY.Thick.Models.SysParam中的数据类型,目前属于FLY.Admin和FLY.OperCenter共用的 LANROTEC.Thick.Models.SysParam 
            return new string[] {
                "LocalEP",
                "QUAVIVO7EP",
                "QUAVIVO7_HasCRC",
                "QUAVIVO7_GridSmooth",
            };
        }

        #endregion


    }
}
