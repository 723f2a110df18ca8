/*
 * Holds one ingredient row's display state for WPF data binding: a brush, a number label, a light
 * flag and six float mix values. Each setter compares the new value with the stored one. Only when
 * they differ does it store the value and raise PropertyChanged with the property's name, so bound
 * views refresh without redundant updates.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace LANROTEC.Weight.Common {
    public class IngredientCell : INotifyPropertyChanged {

        private Brush color;
        public Brush Color {
            get => color;
            set {
                // object.Equals handles a null old or new brush without throwing, and the event
                // fires only when that comparison reports a difference.
                if (Equals(color, value)) return;
                color = value;
                NotifyPropertyChanged("Color");
            }
        }

        private string number;
        public string Number {
            get => number;
            set {
                // The comparison is ordinal, so changing "a" to "A" raises the event, while
                // setting null over null does not.
                if (string.Equals(number, value, StringComparison.Ordinal)) return;
                number = value;
                NotifyPropertyChanged("Number");
            }
        }

        private bool mixLight;
        public bool MixLight {
            get { return mixLight; }
            set {
                if (mixLight != value) {
                    mixLight = value;
                    NotifyPropertyChanged("MixLight");
                }
            }
        }

        /// <summary>
        /// The Mix values below are written by WeighterC's bin bindings (MixPSet_n etc.).
        /// </summary>
        private float mixPSet = 0;
        public float MixPSet {
            get { return mixPSet; }
            // The float setters use !=, so assigning NaN raises the event every time because NaN
            // never equals itself, while 0 and -0 count as equal.
            set { if (mixPSet != value) { mixPSet = value; NotifyPropertyChanged("MixPSet"); } }
        }

        private float mixPDisp = 0;
        public float MixPDisp {
            get { return mixPDisp; }
            set { if (mixPDisp != value) { mixPDisp = value; NotifyPropertyChanged("MixPDisp"); } }
        }
        private float mixCumPercent = 0;
        public float MixCumPercent {
            get { return mixCumPercent; }
            set { if (mixCumPercent != value) { mixCumPercent = value; NotifyPropertyChanged("MixCumPercent"); } }
        }

        private float mixset;
        public float MixSet {
            get {
                return mixset;
            }
            set { if (mixset != value) { mixset = value; NotifyPropertyChanged("MixSet"); } }
        }

        private float mixdisp;
        public float MixDisp {
            get {
                return mixdisp;
            }
            set { if (mixdisp != value) { mixdisp = value; NotifyPropertyChanged("MixDisp"); } }
        }

        private float mixcum;
        public float MixCum {
            get {
                return mixcum;
            }
            set { if (mixcum != value) { mixcum = value; NotifyPropertyChanged("MixCum"); } }
        }
        #region INotifyPropertyChanged

        /// <summary>
        /// The name passed must match the property name exactly, because bindings react to that
        /// string, and a misspelled literal leaves bound controls stale. Nothing is raised when no
        /// handler is attached.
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
