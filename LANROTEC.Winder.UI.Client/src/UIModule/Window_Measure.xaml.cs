/*
 * Dialog for editing a winder's measure length setting and pre-warning as integers. The caller
 * runs Init with the current values, then shows the dialog, then reads viewmodel after ShowDialog
 * returns true from OK.
 */
using LANROTEC.ControlLibrary;
using Misc;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
namespace LANROTEC.Winder.UI.Client.UIModule
{
    /// <summary>
    /// View model for the dialog; the setters raise PropertyChanged only when the value actually
    /// changes.
    /// </summary>
    public class WindowMeasureViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        int measureLenSet;
        public int MeasureLenSet
        {
            get { return measureLenSet; }
            set
            {
                if (measureLenSet == value)
                    return;
                measureLenSet = value;
                InvokePropertyChanged(PropertyChangedParams.MeasureLenSet);
            }
        }
        int measurePreWarning;
        public int MeasurePreWarning
        {
            get { return measurePreWarning; }
            set
            {
                if (measurePreWarning == value)
                    return;
                measurePreWarning = value;
                InvokePropertyChanged(PropertyChangedParams.MeasurePreWarning);
            }
        }
        protected void InvokePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, eventArgs);
        }
    }
    /// <summary>
    /// Window_Measure.xaml 的交互逻辑
    /// </summary>
    public partial class Window_Measure : WindowBigClose
    {
        public WindowMeasureViewModel viewmodel = new WindowMeasureViewModel();
        public Window_Measure()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The values are set before DataContext is assigned, so the bindings read the initial
        /// values when they attach.
        /// </summary>
        public void Init(int measureLenSet,int measurePreWarning)
        {
            viewmodel.MeasureLenSet = measureLenSet;
            viewmodel.MeasurePreWarning = measurePreWarning;
            DataContext = viewmodel;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true is what makes the caller's ShowDialog return true and
            // accept the edited values.
            DialogResult = true;
            Close();
        }
    }
}
