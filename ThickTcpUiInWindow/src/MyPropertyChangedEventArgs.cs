using System.ComponentModel;

namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Shared change-event args of LoadingProgress.
    /// </summary>
    static class MyPropertyChangedEventArgs
    {
        /// <summary>
        /// The name string must match the property name that bindings listen for, so a renamed
        /// property needs its string changed too.
        /// </summary>
        public static readonly PropertyChangedEventArgs Progress = new PropertyChangedEventArgs("Progress");
        public static readonly PropertyChangedEventArgs MaxValue = new PropertyChangedEventArgs("MaxValue");
    }
}
