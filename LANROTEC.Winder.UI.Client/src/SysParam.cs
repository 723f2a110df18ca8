/*
 * Holds the client's server endpoint in one lazily created shared instance, saved to an XML file
 * through SaveToXmlHepler. The constructor sets a default endpoint, then tries Load, and writes
 * the defaults with Save when Load fails. Only ServerEP is listed for saving.
 */
using System.ComponentModel;
using System.Net;
using Misc;

namespace LANROTEC.Winder.UI.Client
{
    /// <summary>
    /// Settings of the winder client, saved to winderparam.xml: the server address.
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

        IPEndPoint serverEP;
        public IPEndPoint ServerEP
        {
            get { return serverEP; }
            set
            {
                // Equals on IPEndPoint compares address and port, so assigning the same endpoint
                // raises no PropertyChanged.
                if (Equals(serverEP, value)) return;
                serverEP = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, PropertyChangedParams.ServerEP);
            }
        }

        public string Path = "winderparam.xml";

        public SysParam()
        {
            // The default is set before Load, so a missing or unreadable file still leaves a
            // usable endpoint.
            ServerEP = Misc.StringConverter.ToIPEndPoint("127.0.0.1:20004");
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
            return new[] { "ServerEP" };
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
