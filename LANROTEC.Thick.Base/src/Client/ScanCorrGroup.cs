/*
 * Holds one group's client-side copy of an average value and two integer lists. Each change is
 * raised through PropertyChanged so a bound view can refresh. ScanCorrService writes into it when
 * packets arrive.
 */
using System.Collections.Generic;
using System.ComponentModel;
using FObjBase;
using LANROTEC.Thick.Base.IService;

namespace LANROTEC.Thick.Base.Client
{
    public class ScanCorrGroup : IScanCorrGroup, INotifyPropertyChanged
    {
        private int _avgad = -1;
        public int AvgAD
        {
            get { return _avgad; }
            set
            {
                // There is no equality check, unlike the service's properties, so every assignment
                // raises the event even when the value is unchanged; -1 stays until the first
                // update.
                _avgad = value;
                NotifyPropertyChanged("AvgAD");
            }
        }

        private List<int> forwdatas = new List<int>();
        public List<int> ForwDatas
        {
            get { return forwdatas; }
        }
        public void UpdateForwDatas(List<int> data)
        {
            // The same list instance is cleared and refilled, so holders of the ForwDatas
            // reference see the new contents. A null argument makes AddRange throw after Clear,
            // leaving the list empty.
            ForwDatas.Clear();
            ForwDatas.AddRange(data);
            this.NotifyPropertyChanged("ForwDatas");
        }

        public void UpdateBackwDatas(List<int> data)
        {
            BackwDatas.Clear();
            BackwDatas.AddRange(data);
            this.NotifyPropertyChanged("BackwDatas");
        }


        private List<int> backwdatas = new List<int>();
        public List<int> BackwDatas
        {
            get { return backwdatas; }
        }


        protected void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
