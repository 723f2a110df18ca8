/*
 * A dialog that edits one frequency value in steps of 0.1, binding to itself through DataContext.
 * OK sets DialogResult, so the window must be opened with ShowDialog.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.Weight.Client;
using LANROTEC.Weight.Common;
using LANROTEC.Weight.UI.Client.Control;
using System.Windows;
using System.Windows.Controls;

namespace LANROTEC.Weight.UI.Client
{
    /// <summary>
    /// Window_Frequency.xaml 的交互逻辑
    /// </summary>
    public partial class Window_Frequency : WindowBigClose, System.ComponentModel.INotifyPropertyChanged
    {
        private double frequencySet = 0;
        public double FrequencySet
        {
            get { return frequencySet; }
            set
            {
                // Raising the event only on a real change avoids needless binding updates.
                if (frequencySet != value)
                {
                    frequencySet = value;
                    NotifyPropertyChanged("FrequencySet");
                }
            }
        }

        public Window_Frequency()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void button_minus_Click(object sender, RoutedEventArgs e)
        {
            // The check stops the value from going below zero.
            if (FrequencySet >= 0.1)
            {
                FrequencySet -= 0.1;
            }
        }

        private void button_plus_Click(object sender, RoutedEventArgs e)
        {
            // The check comes before the add, so the value can end up to 0.1 above 100.
            if (FrequencySet < 100)
                FrequencySet += 0.1;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult also ends the modal loop, and ShowDialog then returns true to
            // the caller.
            DialogResult = true;
            this.Close();
        }
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyname));
            }

        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
