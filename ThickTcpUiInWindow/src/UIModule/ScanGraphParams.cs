/*
 * Keeps the list of scan graph items together with four display options shared by every scan
 * graph, saved to one XML file. The shared options raise change notifications only when their
 * value differs, which lets pages bound to Current refresh together. Current creates and loads a
 * single instance on first use, and GetSavePropertyNames extends the base list so the shared
 * options are written along with the items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using Misc;

namespace ThickTcpUiInWindow.UIModule
{
    /// <summary>
    /// Holds all scan graph items plus display options shared by every scan graph, stored in
    /// layout/scangraph.xml.
    /// </summary>
    public class ScanGraphParams : UIModuleParams<ScanGraphItemParam>
    {
        /// <summary>
        /// Cached instance behind Current; null until first access.
        /// </summary>
        private static ScanGraphParams current = null;
        
        /// <summary>
        /// All shared options start at these defaults until Load replaces them from the file.
        /// </summary>
        private bool isreverserd = false;
        public bool IsReversed
        {
            get { return isreverserd; }
            set
            {
                if (isreverserd != value)
                {
                    isreverserd = value;
                    NotifyPropertyChanged("IsReversed");
                }
            }
        }

        private bool lrisvisable = false;
        public bool LRIsVisable
        {
            get { return lrisvisable; }
            set
            {
                if (lrisvisable != value)
                {
                    lrisvisable = value;
                    NotifyPropertyChanged("LRIsVisable");
                }
            }
        }

        private bool lrisreverserd = false;
        public bool LRIsReversed
        {
            get { return lrisreverserd; }
            set
            {
                if (lrisreverserd != value)
                {
                    lrisreverserd = value;
                    NotifyPropertyChanged("LRIsReversed");
                }
            }
        }

        /// <summary>
        /// Defaults to 10 when the file has no value for it.
        /// </summary>
        private int xInterval = 10;
        public int XInterval
        {
            get { return xInterval; }
            set
            {
                if (xInterval != value)
                {
                    xInterval = value;
                    NotifyPropertyChanged("XInterval");
                }
            }
        }

        /// <summary>
        /// Runs once before the type is first used, so the type is registered with SaveToXmlHepler
        /// before any instance is loaded or saved.
        /// </summary>
        static ScanGraphParams()
        {
            Misc.SaveToXmlHepler.Regist(typeof(ScanGraphParams));
        }

        public ScanGraphParams()
        {
            // A relative path, so the file is resolved against the current working directory.
            FilePath = Path.Combine("layout", "scangraph.xml");
        }

        /// <summary>
        /// Lazily created and loaded once; not guarded against concurrent first access.
        /// </summary>
        static public ScanGraphParams Current
        {
            get
            {
                if (current == null)
                {
                    current = new ScanGraphParams();
                    // Load runs only on this first access; later reads return the same instance
                    // without reloading.
                    current.Load();
                }
                return current;
            }
        }

        /// <summary>
        /// New shared properties must be added here to be saved in the XML file.
        /// </summary>
        public override string[] GetSavePropertyNames()
        {
            // The base class names come first, then the four shared options are appended.
            List<string> mList = new List<string>(base.GetSavePropertyNames());
            mList.AddRange(new string[] { 
                "IsReversed" , 
                "LRIsVisable" , 
                "LRIsReversed" , 
                "XInterval"
            });
            return mList.ToArray();
        }
    }
}
