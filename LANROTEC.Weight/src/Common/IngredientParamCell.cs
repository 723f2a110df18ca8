/*
 * Holds one ingredient's feed parameters as bindable properties: each setter stores the value and
 * raises PropertyChanged with that property's name only when the new value differs from the stored
 * one, so rewriting an unchanged value triggers no refresh.
 */
using System;
using System.ComponentModel;

namespace LANROTEC.Weight.Common {
    /// <summary>
    /// Notifying view model for one ingredient's feed parameters.
    /// </summary>
    public class IngredientParamCell : INotifyPropertyChanged {

        private string number;
        public string Number {
            get => number;
            set {
                // Case differences count as changes here, while two nulls compare equal, so
                // setting null on an already null Number raises nothing.
                if (string.Equals(number, value, StringComparison.Ordinal)) return;
                number = value;
                NotifyPropertyChanged("Number");
            }
        }

        /// <summary>
        /// The feed values below are written by WeighterC's bin bindings (FeedSet_n etc.).
        /// </summary>
        private float feedingDeviation = 0;
        public float FeedingDeviation {
            get { return feedingDeviation; }
            // Float != treats NaN as unequal to itself, so assigning NaN raises the event on every
            // write, even when NaN is already stored.
            set { if (feedingDeviation != value) { feedingDeviation = value; NotifyPropertyChanged("FeedingDeviation"); } }
        }

        private float feedSet = 0;
        public float FeedSet {
            get {
                return feedSet;
            }
            set { if (feedSet != value) { feedSet = value; NotifyPropertyChanged("FeedSet"); } }
        }

        /// <summary>
        /// Fields start at 0, so writing 0 before any other value is an equal value and raises no
        /// event.
        /// </summary>
        private float initTime = 0;
        public float InitTime {
            get {
                return initTime;
            }
            set { if (initTime != value) { initTime = value; NotifyPropertyChanged("InitTime"); } }
        }

        private float minTime = 0;
        public float MinTime {
            get {
                return minTime;
            }
            set { if (minTime != value) { minTime = value; NotifyPropertyChanged("MinTime"); } }
        }

        private float stableTime = 0;
        public float StableTime {
            get {
                return stableTime;
            }
            set { if (stableTime != value) { stableTime = value; NotifyPropertyChanged("StableTime"); } }
        }

        private float binAlarmSet = 0;
        public float BinAlarmSet {
            get {
                return binAlarmSet;
            }
            set { if (binAlarmSet != value) { binAlarmSet = value; NotifyPropertyChanged("BinAlarmSet"); } }
        }
        #region INotifyPropertyChanged

        /// <summary>
        /// Raises nothing while no handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyname) {
            if (PropertyChanged != null) {
                // Bindings match on this name string, so a renamed property needs its literal
                // updated too, or bound views stop refreshing.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
