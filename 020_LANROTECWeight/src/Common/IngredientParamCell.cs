using System;
using System.ComponentModel;

namespace LANROTEC.Weight.Common {
    /// <summary>
    /// Notifying view model for one ingredient's feed parameters. Only Number can be set and
    /// notify.
    /// </summary>
    public class IngredientParamCell : INotifyPropertyChanged {

        private string number;
        public string Number {
            get => number;
            set {
                if (string.Equals(number, value, StringComparison.Ordinal)) return;
                number = value;
                NotifyPropertyChanged("Number");
            }
        }

        /// <summary>
        /// The feed values below have no setter and are not assigned in this class, so they stay at
        /// 0.
        /// </summary>
        private float feedingDeviation = 0;
        public float FeedingDeviation {
            get { return feedingDeviation; }
        }

        private float feedSet = 0;
        public float FeedSet {
            get {
                return feedSet;
            }
        }

        private float initTime = 0;
        public float InitTime {
            get {
                return initTime;
            }
        }

        private float minTime = 0;
        public float MinTime {
            get {
                return minTime;
            }
        }

        private float stableTime = 0;
        public float StableTime {
            get {
                return stableTime;
            }
        }

        private float binAlarmSet = 0;
        public float BinAlarmSet {
            get {
                return binAlarmSet;
            }
        }
        #region INotifyPropertyChanged

        /// <summary>
        /// Raises nothing while no handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyname) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
