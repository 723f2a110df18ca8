/*
 * A bindable row describing one weighing item in the flow chart. Each setter raises
 * PropertyChanged only when the value actually changes. Visibility doubles as the selection flag:
 * SelectABC makes exactly one entry Visible, and UpdateAxisYTarget centres the Y axis on the first
 * Visible entry. Value holds that item's latest flow. Index is the item's position in each flow
 * record's Items list.
 */
using System.ComponentModel;

using System.Windows;
using System.Windows.Media;


namespace LANROTEC.Weight.UI.Client.UIModule
{
    public class FlowGraphModelView_Item : INotifyPropertyChanged
    {
        public string Title
        {
            get { return _Title; }
            set
            {
                // Uses an ordinal comparison, so titles that differ only in case or culture still
                // count as a change.
                if (string.Equals(_Title, value, System.StringComparison.Ordinal)) return;
                _Title = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Title)));
            }
        }
        private string _Title;
        public Brush Fill
        {
            get { return _Fill; }
            set
            {
                if (Equals(_Fill, value)) return;
                _Fill = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Fill)));
            }
        }
        private Brush _Fill;
        public Visibility Visibility
        {
            get { return _Visibility; }
            set
            {
                if (_Visibility == value) return;
                _Visibility = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Visibility)));
            }
        }
        private Visibility _Visibility;
        public double Value
        {
            get { return _Value; }
            set
            {
                if (_Value == value) return;
                _Value = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Value)));
            }
        }
        private double _Value;

        /// <summary>
        /// Set once in BindingSeries to the loop position. The per-item mapper uses it to read
        /// value.Items[Index].Flow.
        /// </summary>
        public int Index
        {
            get { return _Index; }
            set
            {
                if (_Index == value) return;
                _Index = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Index)));
            }
        }
        private int _Index;



        public event PropertyChangedEventHandler PropertyChanged;

	    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
	    {
	        PropertyChangedEventHandler handler = PropertyChanged;
	        if (handler != null) handler(this, eventArgs);
	    }
    }

}
