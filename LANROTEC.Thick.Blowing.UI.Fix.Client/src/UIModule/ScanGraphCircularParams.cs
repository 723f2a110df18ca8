/*
 * Defines the stored settings of a circular scan chart and the collection that holds them. Each
 * property setter raises change notification only when the value actually differs.
 * GetSavePropertyNames appends this class's six property names to the names the base class
 * returns. ScanGraphCircularParams is created lazily on first access and loaded from
 * layout/scangraphcircular.xml, relative to the working directory.
 */
using System.Collections.Generic;

using System.Linq;

using System.IO;
using System.Xml.Serialization;

using Misc;
using ThickTcpUiInWindow.UIModule;
namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UIModule
{
    public class ScanGraphCircularParam : UIModuleParam
    {
        string title = "环形扫描图";
        public string Title
        {
            get { return title; }
            set
            {
                if (title != value)
                {
                    title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        int mix = 1;
        public int Mix
        {
            get { return mix; }
            set
            {
                if (mix != value)
                {
                    mix = value;
                    NotifyPropertyChanged("Mix");
                }
            }
        }

        /// <summary>
        /// Defaults to -1. It is linked to the chart's data frame, and the configuration window
        /// steps it by one per click.
        /// </summary>
        int bm = -1;
        public int BM
        {
            get { return bm; }
            set
            {
                if (bm != value)
                {
                    bm = value;
                    NotifyPropertyChanged("BM");
                }
            }
        }
        int boltNoWithManual1st = 1;
        public int BoltNoWithManual1st
        {
            get { return boltNoWithManual1st; }
            set
            {
                if (boltNoWithManual1st != value)
                {
                    boltNoWithManual1st = value;
                    NotifyPropertyChanged("BoltNoWithManual1st");
                }
            }
        }

        int manualCnt = 8;
        /// <summary>
        /// 人工检测数量
        /// </summary>
        public int ManualCnt
        {
            get { return manualCnt; }
            set
            {
                if (manualCnt != value)
                {
                    manualCnt = value;
                    NotifyPropertyChanged("ManualCnt");
                }
            }
        }

        bool mPIsRight = true;
        public bool MPIsRight
        {
            get { return mPIsRight; }
            set
            {
                if (mPIsRight != value)
                {
                    mPIsRight = value;
                    NotifyPropertyChanged("MPIsRight");
                }
            }
        }





        public override string[] GetSavePropertyNames()
        {
            // The base names are copied first, so they keep their order and this class's names
            // follow them.
            List<string> lst = new List<string>(base.GetSavePropertyNames());
            lst.AddRange(new string[] { "Title", "BM", "Mix", "BoltNoWithManual1st","ManualCnt","MPIsRight" });
            return lst.ToArray();
        }
    }

    public class ScanGraphCircularParams : UIModuleParams<ScanGraphCircularParam>
    {
        static ScanGraphCircularParams current = null;
        /// <summary>
        /// The static constructor registers the type with SaveToXmlHepler before any instance or
        /// Current is used.
        /// </summary>
        static ScanGraphCircularParams()
        {
            Misc.SaveToXmlHepler.Regist(typeof(ScanGraphCircularParams));
        }
        public ScanGraphCircularParams()
        {
            string sPath = System.IO.Path.Combine(@"layout", @"scangraphcircular.xml");
            this.FilePath = sPath;
        }

        public static ScanGraphCircularParams Current
        {
            get
            {
                // The first access creates the instance and calls Load; later accesses return that
                // same object, so every chart and dialog shares its items.
                if (current == null)
                {
                    current = new ScanGraphCircularParams();
                    current.Load();
                }
                return current;
            }
        }
    }



}
