/*
 * Persisted settings for a fixed-point trend graph: history length in points, sampling interval,
 * moving-average window size, and two display flags. Each setter raises a change notification only
 * when the value differs, so redundant writes do not refresh bindings. CopyTo pushes every value,
 * including ID, through the destination's setters, so the destination notifies its own listeners.
 * GetSavePropertyNames appends these five names to the base class's list.
 */
using System.Collections.Generic;
using System.Linq;

namespace ThickTcpUiInWindow.UIModule
{
   public class FixGraphItemParam:UIModuleParam
    {
        /// <summary>
        /// Defaults are 120 points, 1000 interval and a window of 3. FixGraphManager clamps Len to
        /// 100..100000, Interval to 1..3000 and Mix to 1..100 on every data event, so out-of-range
        /// values set here are corrected there.
        /// </summary>
        private int len = 120;
        public int Len
        {
            get { return len; }
            set
            {
                if (len != value)
                {
                    len = value;
                    NotifyPropertyChanged("Len");
                }
            }
        }

        /// <summary>
        /// FixGraphManager multiplies an Interval below 10 by 1.28 to get milliseconds, so 5 means
        /// 6.4 ms. Values of 10 and above are used as plain milliseconds.
        /// </summary>
        private int interval = 1000;
        public int Interval
        {
            get { return interval; }
            set
            {
                if (interval != value)
                {
                    interval = value;
                    NotifyPropertyChanged("Interval");
                }
            }
        }

        private int mix = 3;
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

        public void CopyTo(FixGraphItemParam dest)
        {
            dest.ID = ID;
            dest.Len = Len;
            dest.Interval = Interval;
            dest.Mix = Mix;
            dest.IsAutoTarget = IsAutoTarget;
            dest.IsPercent = IsPercent;
        }

        /// <summary>
        /// A new property that must be saved has to be added to this array too; the base names stay
        /// first in the result.
        /// </summary>
        public override string[] GetSavePropertyNames()
        {
            List<string> mList = new List<string>(base.GetSavePropertyNames());
            mList.AddRange(new string[] { "Len", "Interval", "Mix", "IsAutoTarget", "IsPercent" });

            return mList.ToArray();
        }
    }
}
