/*
 * Holds the settings for the IBC control graph: buffer window size, whether the Y axes scale
 * automatically, the film width and D axis ranges, and the D target. Each setter raises
 * PropertyChanged only when the value actually changes, and IBCCtrlGraphModelView listens to these
 * notifications to recompute its axis limits and binds WindowSize to its buffer's Size.
 * GetSavePropertyNames supplies the property names for ISaveToXml.
 */
namespace LANROTEC.IBC.UI.Client.UIModule
{
    using Misc;
    using System;
    using System.ComponentModel;    

    public class IBCCtrlGraphParams : INotifyPropertyChanged, ISaveToXml
    {
        #region INotifyPropertyChanged        

        /// <summary>
        /// Default of 1000 records per window; with ValuesCap at 200 the graph then shows every
        /// fifth record.
        /// </summary>
        private int windowSize = 1000;
        public int WindowSize
        {
            get
            {
                return windowSize;
            }

            set
            {
                if (windowSize == value)
                    return;
                windowSize = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("WindowSize"));
            }
        }

        private bool isAxisYRangeAuto;
        public bool IsAxisYRangeAuto
        {
            get
            {
                return isAxisYRangeAuto;
            }

            set
            {
                if (isAxisYRangeAuto == value)
                    return;
                isAxisYRangeAuto = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsAxisYRangeAuto"));
            }
        }

        /// <summary>
        /// Half-width of the manual film width axis around the bound target, so the default span is
        /// target - 20 to target + 20.
        /// </summary>
        private int filmwidthAxisYRange = 20;
        public int FilmWidthAxisYRange
        {
            get
            {
                return filmwidthAxisYRange;
            }

            set
            {
                if (filmwidthAxisYRange == value)
                    return;
                filmwidthAxisYRange = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("FilmWidthAxisYRange"));
            }
        }

        private int dRange = 10;
        /// <summary>
        /// D's Range
        /// </summary>
        public int DAxisYRange
        {
            get
            {
                return dRange;
            }

            set
            {
                if (dRange == value)
                    return;
                dRange = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("DAxisYRange"));
            }
        }

        /// <summary>
        /// Unlike the film width target, which is bound from the client item, the D target is a
        /// stored setting.
        /// </summary>
        private int dTarget = 0;
        /// <summary>
        /// D's Target
        /// </summary>
        public int DAxisYTarget
        {
            get
            {
                return dTarget;
            }

            set
            {
                if (dTarget == value)
                    return;
                dTarget = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("DAxisYTarget"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;        

        #endregion

        /// <summary>
        /// Each string matches one property name above exactly; together they cover all five
        /// settings.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[] { "WindowSize", "FilmWidthAxisYRange","IsAxisYRangeAuto","DAxisYRange","DAxisYTarget" };
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
    }
}
