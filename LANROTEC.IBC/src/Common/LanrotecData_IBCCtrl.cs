/*
 * One timestamped sample of film width and inlet and outlet air frequencies, kept in the history
 * buffer and turned into comma-separated text. GetHeader gives the column titles, ToString writes
 * a row in the same column order, and TryParse reads such a row back. Property setters raise
 * change events only when the value differs.
 */
using LANROTEC.Thick.RemoteHistory;
using System;
using System.Globalization;
using System.ComponentModel;
using System.Diagnostics;

namespace LANROTEC.IBC.Common
{
    public class LanrotecData_IBCCtrl : ILanrotecData, INotifyPropertyChanged
    {
        #region Property
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DateTime _Time;
        public DateTime Time
        {
            get { return _Time; }
            set
            {
                if (DateTime.Equals(_Time, value))
                    return;
                _Time = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Time"));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        float _FilmWidth;
        public float FilmWidth
        {
            get { return _FilmWidth; }
            set
            {
                if (_FilmWidth == value)
                    return;
                _FilmWidth = value;
                OnPropertyChanged(new PropertyChangedEventArgs("FilmWidth"));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        float _InletAirFreq;
        /// <summary>
        /// A change here also raises DFreq, because DFreq is computed from this value and has no
        /// setter of its own.
        /// </summary>
        public float InletAirFreq
        {
            get { return _InletAirFreq; }
            set
            {
                if (_InletAirFreq == value)
                    return;
                _InletAirFreq = value;
                OnPropertyChanged(new PropertyChangedEventArgs("DFreq"));
                OnPropertyChanged(new PropertyChangedEventArgs("InletAirFreq"));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        float _OutletAirFreq;
        /// <summary>
        /// Like InletAirFreq, this also raises DFreq, so listeners refresh the difference whenever
        /// either input changes.
        /// </summary>
        public float OutletAirFreq
        {
            get { return _OutletAirFreq; }
            set
            {
                if (_OutletAirFreq == value)
                    return;
                _OutletAirFreq = value;
                OnPropertyChanged(new PropertyChangedEventArgs("DFreq"));
                OnPropertyChanged(new PropertyChangedEventArgs("OutletAirFreq"));
            }
        }

        #endregion
        #region Property_NoChanged
        /// <summary>
        /// Difference between inlet and outlet frequency, computed on every read and never stored.
        /// For example, 45.0 inlet and 40.5 outlet gives 4.5.
        /// </summary>
        public float DFreq
        {
            get
            {
                return InletAirFreq - OutletAirFreq;
            }
        }

        #endregion

        /// <summary>
        /// Four columns in the same order that ToString writes and TryParse reads: time, film width
        /// in mm, inlet frequency, outlet frequency.
        /// </summary>
        public string GetHeader()
        {
            string tmp = "时间";
            tmp += ",折径(mm)";
            tmp += ",进风频率";
            tmp += ",出风频率";
            return tmp;
        }

        /// <summary>
        /// The time uses the current culture, while the floats use invariant culture with one
        /// decimal place. A row might look like "&lt;time&gt;,1250.0,45.0,40.5", with no comma
        /// inside any number.
        /// </summary>
        public override string ToString()
        {
            string tmp = this.Time.ToString();
            tmp += "," + this.FilmWidth.ToString("F1", CultureInfo.InvariantCulture);
            tmp += "," + this.InletAirFreq.ToString("F1", CultureInfo.InvariantCulture);
            tmp += "," + this.OutletAirFreq.ToString("F1", CultureInfo.InvariantCulture);
            return tmp;
        }
        /// <summary>
        /// The header is checked only for having at least four fields, and its titles are not
        /// compared. Fields are read by position and any extra fields are ignored. Values are
        /// assigned as each one parses, so a failure partway leaves the earlier fields already set.
        /// The time is parsed in the current culture, matching how ToString writes it.
        /// </summary>
        public bool TryParse(string header_str, string str)
        {
            var hs = header_str.Split(',');
            if (hs.Length < 4) return false;

            string[] ss = str.Split(',');
            if (ss.Length < 4) return false;
            int idx = 0;


            DateTime time;
            if (!DateTime.TryParse(ss[idx], out time))
                return false;
            this.Time = time;
            idx++;

            float fil;
            if (!float.TryParse(ss[idx], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fil))
                return false;
            this.FilmWidth = fil;
            idx++;

            if (!float.TryParse(ss[idx], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fil))
                return false;
            this.InletAirFreq = fil;
            idx++;

            if (!float.TryParse(ss[idx], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fil))
                return false;
            this.OutletAirFreq = fil;
            idx++;


            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var changed = this.PropertyChanged;
            if (changed != null)
                changed(this, eventArgs);
        }
        #endregion
    }
}
