/*
 * The view model behind the error banner. IsError and Error raise PropertyChanged only when their
 * value really changes, and Page_DynArea sets both from its updateError method.
 */
using System;
using System.ComponentModel;     //INotifyPropertyChanged
using LANROTEC.OBJComponents.Common;
using LANROTEC.Weight.Client;
using LANROTEC.Weight.Common;

namespace LANROTEC.Weight.UI.Client.UIModule
{
    /// <summary>
    /// 界面数据绑定：错误信息显示。
    /// </summary>
    public class DynAreaViewModelParams : INotifyPropertyChanged
    {
        /// <summary>
        /// 是否有错误发生。
        /// </summary>
        private bool _isError;
        public bool IsError
        {
            get { return _isError; }
            set
            {
                // Assigning the same flag again raises no event, so bound UI does not refresh
                // needlessly.
                if (_isError != value)
                {
                    _isError = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsError"));
                }
            }
        }
        /// <summary>
        /// 错误说明
        /// </summary>
        private string _error;
        public string Error
        {
            get { return _error; }
            set
            {
                // The comparison is ordinal, so a change in letter case counts as a new message
                // and raises the event.
                if (!System.String.Equals(_error, value,
                    StringComparison.Ordinal))
                {
                    _error = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Error"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only if a handler is attached, with this view model as the sender.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, eventArgs);  
            }
        }
    }
}
