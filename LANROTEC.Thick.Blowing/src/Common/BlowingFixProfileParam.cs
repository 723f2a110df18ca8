using LANROTEC.Thick.Blowing.OBJ_INTERFACE;
using System;
using System.ComponentModel;

using System.Diagnostics;

namespace LANROTEC.Thick.Blowing.Common
{
#if STALE_COPY // an older MeasureMode; MeasureMode.cs holds the one GM_BlowingFix uses (Normal, Bag)
    public enum MeasureMode
    { 
        Edge = 0,
        Interface = 1
    }
#endif
    /// <summary>
    /// Profile settings for the fixed-frame gauge. Every setter returns early on an equal value, so
    /// PropertyChanged fires only on a real change.
    /// </summary>
    public class BlowingFixProfileParam : INotifyPropertyChanged
    {
        /// <summary>
        /// Hides the backing fields from the debugger so only the properties show.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _PName = "test_pname";
        public string PName
        {
            get => _PName;
            set
            {
                // Ordinal comparison: case and culture matter, and null is handled without
                // throwing.
                if (string.Equals(_PName, value, StringComparison.Ordinal))
                    return;
                _PName = value;
                NotifyPropertyChanged(new PropertyChangedEventArgs(nameof(PName)));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _Target = 3000;
        public int Target
        {
            get => _Target;
            set
            {
                if (_Target == value)
                    return;
                _Target = value;
                NotifyPropertyChanged(new PropertyChangedEventArgs(nameof(Target)));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _Alarm = 100;
        public int Alarm
        {
            get => _Alarm;
            set
            {
                if (_Alarm == value)
                    return;
                _Alarm = value;
                NotifyPropertyChanged(new PropertyChangedEventArgs(nameof(Alarm)));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Comp = 1.0d;
        public double Comp
        {
            get => _Comp;
            set
            {
                // Plain == on a double: NaN never equals itself, so setting NaN raises the event
                // every time.
                if (_Comp == value)
                    return;
                _Comp = value;
                NotifyPropertyChanged(new PropertyChangedEventArgs(nameof(Comp)));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MeasureMode _MMode = MeasureMode.Edge;
        public MeasureMode MMode
        {
            get => _MMode;
            set
            {
                if (_MMode == value)
                    return;
                _MMode = value;
                NotifyPropertyChanged(new PropertyChangedEventArgs(nameof(MMode)));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _FilmWidth = 1180;
        public int FilmWidth
        {
            get => _FilmWidth;
            set
            {
                if (_FilmWidth == value)
                    return;
                _FilmWidth = value;
                NotifyPropertyChanged(new PropertyChangedEventArgs(nameof(FilmWidth)));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _FilmPosH = 70;
        public int FilmPosH
        {
            get => _FilmPosH;
            set
            {
                if (_FilmPosH == value)
                    return;
                _FilmPosH = value;
                NotifyPropertyChanged(new PropertyChangedEventArgs(nameof(FilmPosH)));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _BagFold0 = 405;
        public int BagFold0
        {
            get => _BagFold0;
            set
            {
                if (_BagFold0 == value)
                    return;
                _BagFold0 = value;
                NotifyPropertyChanged(new PropertyChangedEventArgs(nameof(BagFold0)));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _BagFold1 = 415;
        public int BagFold1
        {
            get => _BagFold1;
            set
            {
                if (_BagFold1 == value)
                    return;
                _BagFold1 = value;
                NotifyPropertyChanged(new PropertyChangedEventArgs(nameof(BagFold1)));
            }
        }

        #region INotifyPropertyChanged Support
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local so one removed on another thread between the check and
        /// the call cannot cause a NullReferenceException.
        /// </summary>
        protected void NotifyPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var propertyChanged = PropertyChanged;
            if (null != propertyChanged)
                propertyChanged(this, eventArgs);
        }
        #endregion
    }

}
