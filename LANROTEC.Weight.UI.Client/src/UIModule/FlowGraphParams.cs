/*
 * Chart settings shared through SysParam: the buffer window size, whether the Y range is
 * automatic, and the Y half-range. The defaults are 1000, true and 20. Each setter notifies only
 * on change, which lets FlowGraphModelView react to the mode and range and links WindowSize to the
 * buffer size. GetSavePropertyNames lists the properties persisted through ISaveToXml.
 */
using System.ComponentModel;
using Misc;

namespace LANROTEC.Weight.UI.Client.UIModule
{
    public class FlowGraphParams : INotifyPropertyChanged, ISaveToXml
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int WindowSize
        {
            get { return _WindowSize; }
            set
            {
                if (_WindowSize == value) return;
                _WindowSize = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(WindowSize)));
            }
        }
        private int _WindowSize = 1000;

        public bool IsAxisYRangeAuto
        {
            get { return _IsAxisYRangeAuto; }
            set
            {
                if (_IsAxisYRangeAuto == value) return;
                _IsAxisYRangeAuto = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsAxisYRangeAuto)));
            }
        }
        private bool _IsAxisYRangeAuto = true;
        /// <summary>
        /// Half-width of the fixed Y range. The default of 20 gives a 40-unit span around
        /// AxisYTarget.
        /// </summary>
        public int AxisYRange
        {
            get { return _AxisYRange; }
            set
            {
                if (_AxisYRange == value) return;
                _AxisYRange = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AxisYRange)));
            }
        }
        private int _AxisYRange = 20;
        public string[] GetSavePropertyNames()
        {
            // These names are plain strings, so they must match the property names exactly or that
            // setting will not be saved.
            return new string[]
                {
                    "WindowSize"
                    , "AxisYRange"
                    , "IsAxisYRangeAuto"
                };
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
    }
}
