/*
 * Holds two editable coefficients, A and B, as a binding source for the helper dialogs. Each
 * assignment raises PropertyChanged, so bound controls refresh when code sets them.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace ThickTcpUiInWindow
{
    public class ABHelper:INotifyPropertyChanged
    {
        double x1, y1, x2, y2;
        public double X1 { get { return x1; } }
        public double Y1 { get { return y1; } }
        public double X2 { get { return x2; } }
        public double Y2 { get { return y2; } }


        double a, b;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public double A { get { return a; } set { a = value; NotifyPropertyChanged("A"); } }
        public double B { get { return b; } set { b = value; NotifyPropertyChanged("B"); } }

        private void NotifyPropertyChanged(String propertyname)
     {
            // Raise the PropertyChanged event.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
   
}
