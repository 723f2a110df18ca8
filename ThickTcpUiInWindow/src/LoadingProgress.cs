/*
 * Holds a progress count and its maximum for data binding, raising PropertyChanged whenever either
 * value changes so that bound controls refresh. The two properties are independent: neither setter
 * clamps Progress to MaxValue or checks the order between them.
 */
using System;
using System.ComponentModel;
namespace ThickTcpUiInWindow
{
    public class LoadingProgress:INotifyPropertyChanged
    {


        int progress = 0;
        public int Progress
        {
            get { return progress; }
            set
            {
                // Setting the same value again raises no event, which keeps bound views from
                // refreshing for nothing.
                if (progress == value) return;
                progress = value;
                NotifyPropertyChanged(MyPropertyChangedEventArgs.Progress);
            }
        }

        /// <summary>
        /// Defaults to 100, so a fresh instance reports 0 of 100.
        /// </summary>
        int maxvalue = 100;
        public int MaxValue
        {
            get { return maxvalue; }
            set
            {
                if (maxvalue == value) return;
                maxvalue = value;
                NotifyPropertyChanged(MyPropertyChangedEventArgs.MaxValue);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke.
            var handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
 

    }
}
