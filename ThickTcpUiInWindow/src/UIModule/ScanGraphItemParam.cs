/*
 * Persisted display settings for a scan graph: chart type name, title, BM, moving-average count,
 * Y-axis range percentage and two display flags. Each setter skips notification when the value is
 * unchanged, so redundant writes do not refresh bindings. GetSavePropertyNames appends these seven
 * names after the base class's names.
 */
using Misc;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ThickTcpUiInWindow.UIModule
{
    public class ScanGraphItemParam : UIModuleParam
    {
        /// <summary>
        /// The chart style is a free string defaulting to "Column"; this class does not validate
        /// it.
        /// </summary>
        private string _charttype = "Column";
        public string ChartType
        {
            get { return _charttype; }
            set
            {
                if (this._charttype == value) return;
                this._charttype = value;
                this.NotifyPropertyChanged("ChartType");
            }
        }

        private int bm = 0;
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

        /// <summary>
        /// Defaults to 3.0. Because == on doubles never treats NaN as equal, assigning NaN always
        /// notifies, even when the value is already NaN.
        /// </summary>
        private double _yrangepercent = 3.0;
        public double YRangePercent
        {
            get { return _yrangepercent; }
            set
            {
                if (this._yrangepercent == value) return;
                this._yrangepercent = value;
                this.NotifyPropertyChanged("YRangePercent");
            }
        }

        private string title = "扫描图";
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

        /// <summary>
        /// Defaults to 1, unlike the fixed graph's 3; this class applies no range clamp.
        /// </summary>
        private int mix = 1;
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

        private bool isautotarget = false;
        public bool IsAutoTarget
        {
            get { return isautotarget; }
            set
            {
                if (isautotarget != value)
                {
                    isautotarget = value;
                    NotifyPropertyChanged("IsAutoTarget");
                }
            }
        }

        private bool ispercent = false;
        public bool IsPercent
        {
            get { return ispercent; }
            set
            {
                if (ispercent != value)
                {
                    ispercent = value;
                    NotifyPropertyChanged("IsPercent");
                }
            }
        }
        
        /// <summary>
        /// A property left out of this list is not among the names to save, so new persisted
        /// settings must be added here.
        /// </summary>
        public override string[] GetSavePropertyNames()
        {
            List<string> strList = new List<string>(base.GetSavePropertyNames());
            strList.AddRange(new string[]{
                "Title",
                "ChartType",
                "BM",
                "Mix",
                "YRangePercent",
                "IsAutoTarget",
                "IsPercent",
            });

            return strList.ToArray();
        }
    }
}
