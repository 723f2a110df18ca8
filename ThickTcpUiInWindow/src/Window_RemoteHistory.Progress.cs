/*
 * Holds how far a read batch has got, as a percent, and raises a change notification for Progress
 * only when a different value is set.
 */
namespace ThickTcpUiInWindow
{
    public partial class Window_RemoteHistory
    {
        private partial class ReadService
        {
            /// <summary>
            /// Percent of the batch's files that are done.
            /// </summary>
            public double Progress
            {
                get { return progress; }
                set
                {
                    // An equal value raises no notification, so repeated reports of the same
                    // percent cause no update.
                    if (progress != value)
                    {
                        progress = value;
                        NotifyPropertyChanged("Progress");
                    }
                }
            }
        }
    }
}
