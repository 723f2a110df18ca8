/*
 * Parameter holder that declares no properties, only the PropertyChanged event and the helper that
 * raises it.
 */
using System.ComponentModel;

namespace LANROTEC.Winder.Common
{
    /// <summary>
    /// 收卷系统参数
    /// </summary>
    public class WinderSystemParams : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        public WinderSystemParams()
        {
        }
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, eventArgs);
        }
    }
}
