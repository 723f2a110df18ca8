/*
 * Settings for how the control history is recorded, with a change notification whenever a value
 * really changes. IBCSystem saves this object to XML, binds Size to the history buffer's capacity,
 * and reads Interval on each poll to decide whether to take a sample.
 */
using System.Diagnostics;

namespace LANROTEC.IBC.Common
{
    public class IBCCtrlListData : System.ComponentModel.INotifyPropertyChanged
    {
        #region Property
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _Size;
        /// <summary>
        /// Bound in IBCSystem to CtrlList.Capacity, so setting it resizes the history buffer.
        /// </summary>
        public int Size
        {
            get { return _Size; }
            set
            {
                if (_Size == value)
                    return;
                _Size = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Size"));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _Interval;
        /// <summary>
        /// Seconds that OnPoll waits between samples, compared against a stopwatch. With a 1-second
        /// poll and the default of 2, a record is added about every second poll.
        /// </summary>
        public int Interval
        {
            get { return _Interval; }
            set
            {
                if (_Interval == value)
                    return;
                _Interval = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Interval"));
            }
        }
        #endregion

        /// <summary>
        /// These defaults are replaced by any values later loaded from ibcsystem.xml.
        /// </summary>
        public IBCCtrlListData()
        {
            Size = 10000;
            Interval = 2;
        }



        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            var changed = this.PropertyChanged;
            if (changed != null)
                changed(this, eventArgs);
        }
        #endregion
    }
}
