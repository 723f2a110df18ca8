/*
 * Holds the client settings as one instance, created on the first use of Current. The constructor
 * sets the default server endpoint, lets ibcparam.xml override it, and writes the file when
 * loading fails. Only ServerEP and GraphParams are persisted.
 */
using System.ComponentModel;
using System.Net;
using Misc;

namespace LANROTEC.IBC.UI.Client.UIModule
{
    /// <summary>
    /// Settings of the IBC client, saved to ibcparam.xml: the server address and the graph
    /// settings.
    /// </summary>
    public class SysParam : ISaveToXml, INotifyPropertyChanged
    {
        private static SysParam current;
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

        IPEndPoint _ServerEP;
        public IPEndPoint ServerEP
        {
            get { return _ServerEP; }
            set
            {
                // object.Equals copes with null on either side, and IPEndPoint equality compares
                // address and port, so setting the same endpoint again raises no PropertyChanged.
                if (Equals(_ServerEP, value)) return;
                _ServerEP = value;
                NotifyProperty("ServerEP");
            }
        }

        public IBCCtrlGraphParams GraphParams { get; } = new IBCCtrlGraphParams();

        /// <summary>
        /// The path is relative, so it resolves against the current working directory. The field
        /// initializer runs before the constructor body, so Load already sees this path.
        /// </summary>
        public string Path = "ibcparam.xml";

        public SysParam()
        {
            ServerEP = Misc.StringConverter.ToIPEndPoint("127.0.0.1:20003");
            if (!Load())
                Save();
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
            return new[] { "ServerEP", "GraphParams" };
        }

        protected void NotifyProperty(string propertyname)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
