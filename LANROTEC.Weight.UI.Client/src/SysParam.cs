/*
 * Holds the client's settings in a lazily created singleton that is saved to an XML file through
 * SaveToXmlHepler. The property list comes from GetSavePropertyNames. The constructor applies a
 * default server endpoint, loads the file and writes the defaults if loading fails. After that,
 * only changes to BinCnts and WindowSize are saved automatically. Bin counts are stored as JSON
 * text and decoded on every read.
 */
using System;
using System.IO;
using Misc;
using System.Diagnostics;
using System.ComponentModel;
using System.Net;
using LANROTEC.Weight.UI.Client.UIModule;
using Newtonsoft.Json;

namespace LANROTEC.Weight.UI.Client
{
    public class SysParam : ISaveToXml, INotifyPropertyChanged
    {

        private static SysParam current;
        /// <summary>
        /// The first access builds the instance, which reads or creates the settings file.
        /// </summary>
        public static SysParam Current
        {
            get
            {
                if (current == null)
                {
                    current = new SysParam();
                }
                return current;
            }
        }
        static SysParam()
        {
            // The static constructor runs before any instance exists, so this registration is in
            // place before the first Load.
            Misc.SaveToXmlHepler.Regist(typeof(FlowGraphParams));
        }
        #region 系统参数设置
        IPEndPoint _ServerEP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IPEndPoint ServerEP
        {
            get { return _ServerEP; }
            set
            {
                if (Equals(_ServerEP, value)) return;
                _ServerEP = value;
                NotifyProperty("ServerEP");
            }
        }
        bool _HasThickness = true;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool HasThickness
        {
            get { return _HasThickness; }
            set
            {
                if (_HasThickness == value) return;
                _HasThickness = value;
                NotifyProperty("HasThickness");
            }
        }

        /// <summary>
        /// The default is three items with four bins each.
        /// </summary>
        string _BinCnts_json = "[4,4,4]";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string BinCnts_json
        {
            get
            {
                return _BinCnts_json;
            }
            set
            {
                if (string.Equals(_BinCnts_json, value, StringComparison.Ordinal)) return;
                _BinCnts_json = value;
                // BinCnts is derived from this text, so both names are raised. The BinCnts
                // notification triggers a Save through the handler.
                NotifyProperty("BinCnts");
                NotifyProperty("BinCnts_json");
            }
        }
        public int[] BinCnts
        {
            get
            {
                // A new array is decoded on every read, so callers never share one array, and
                // malformed JSON makes the read fail.
                return JsonConvert.DeserializeObject<int[]>(BinCnts_json);
            }
            set
            {
                // Arrays are compared by reference here, and the getter always returns a new
                // array. A non-null value therefore always goes on to the JSON setter, which
                // returns early when the text is unchanged.
                if (Equals(BinCnts, value)) return;
                var json = JsonConvert.SerializeObject(value);
                BinCnts_json = json;
                // When the text did change, BinCnts has already been raised inside the JSON
                // setter. This raises it again, so the file is saved twice.
                NotifyProperty("BinCnts");
            }
        }
        int _WindowSize = 30;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int WindowSize
        {
            get { return _WindowSize; }
            set
            {
                if (_WindowSize == value) return;
                _WindowSize = value;
                NotifyProperty("WindowSize");
            }
        }
        public FlowGraphParams GraphParams { get; } = new FlowGraphParams();
        #endregion

        /// <summary>
        /// A relative file name, used by both Load and Save.
        /// </summary>
        public string Path = "weightparam.xml";

        public SysParam()
        {
            // The default is set before Load, so a value from the file overrides it. No handler is
            // attached yet, so this assignment does not save.
            ServerEP = Misc.StringConverter.ToIPEndPoint("127.0.0.1:20005");
            if (!Load())
                Save();
            // The handler is attached only after Load or Save, so loading the file does not write
            // it back.
            PropertyChanged += SysParam_PropertyChanged;
        }

        private void SysParam_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BinCnts")
            {
                Save();
            }
            else if (e.PropertyName == "WindowSize")
            {
                Save();
            }
        }

        public bool Load()
        {
            return SaveToXmlHepler.Load(Path, this);
        }

        public void Save()
        {
            SaveToXmlHepler.Save(Path, this);
        }

        public string[] GetSavePropertyNames()
        {
            // Only these properties are persisted. BinCnts goes through its JSON text, so a new
            // setting must be added here to survive a restart.
            return new[] { "ServerEP", "BinCnts_json", "HasThickness", "GraphParams","WindowSize" };
        }


        protected void NotifyProperty(string propertyname)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
