/*
 * A user control exposing Ratio, Total, ColorText and ColorUnit as dependency properties. The
 * constructor loads the XAML and then makes the arc_value element's DataContext the control
 * itself, so that element's XAML bindings resolve against these properties. The Ratio, ColorText
 * and ColorUnit setters ignore equal values, store through SetValue and then raise
 * PropertyChanged. Total has only a getter, so it keeps its default of 1.0 unless something calls
 * SetValue on TotalProperty.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LANROTEC.Weight.UI.Client.Control
{
    /// <summary>
    /// Interaction logic for PercentRing2.xaml
    /// </summary>
    public partial class PercentRing2 : UserControl, INotifyPropertyChanged
    {
        public PercentRing2()
        {
            InitializeComponent();
            // Draw must come after InitializeComponent, because arc_value is only created while
            // the XAML loads.
            Draw();
        }

        /// <summary>
        /// Ratio defaults to 0.3. The change callback is empty, so a new value takes effect only
        /// through the bindings that read it.
        /// </summary>
        public static readonly DependencyProperty RatioProperty =
            DependencyProperty.Register("Ratio", typeof(double), typeof(PercentRing2), new PropertyMetadata(0.3, (d, e) =>
                {
                }));

        public double Ratio
        {
            get { return (double)GetValue(RatioProperty); }
            set
            {
                // XAML and bindings write through SetValue directly and skip this setter, so
                // PropertyChanged is raised only when code assigns through this property.
                if (Ratio == value)
                    return;
                SetValue(RatioProperty, value);
                NotifyPropertyChanged("Ratio");
            }
        }
        public static readonly DependencyProperty TotalProperty =
            DependencyProperty.Register("Total", typeof(double), typeof(PercentRing2), new PropertyMetadata(1.0));

        public double Total
        {
            get { return (double)GetValue(TotalProperty); }
        }

        public static readonly DependencyProperty ColorTextProperty =
                DependencyProperty.Register("ColorText", typeof(Brush), typeof(PercentRing2), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(70, 70, 70))));
        public Brush ColorText
        {
            get { return (Brush)GetValue(ColorTextProperty); }
            set
            {
                if (ColorText == value)
                    return;
                SetValue(ColorTextProperty, value);
                NotifyPropertyChanged("ColorText");
            }
        }

        public static readonly DependencyProperty ColorUnitProperty =
            DependencyProperty.Register("ColorUnit", typeof(Brush), typeof(PercentRing2), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(70, 70, 70))));

        public Brush ColorUnit
        {
            get { return (Brush)GetValue(ColorUnitProperty); }
            set
            {
                if (ColorUnit == value)
                    return;
                SetValue(ColorUnitProperty, value);
                NotifyPropertyChanged("ColorUnit");
            }
        }

        private void Draw()
        {
            this.arc_value.DataContext = this;
        }

        #region INotifyPropertyChanged 成员

        /// <summary>
        /// The event is raised only when at least one handler is attached, and it is raised with
        /// this control as the sender.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
