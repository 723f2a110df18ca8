/*
 * Binds the page's stability, feedback and heat-buffer areas to the shared SysParam.Current and
 * TDGage.Current objects, and shows one error line in grid_error through a DynAreaViewModelParams.
 * updateError picks that line: a disconnect message while the feedback client is not connected,
 * otherwise one warning record chosen by reason_list_index, otherwise nothing. A three-second
 * timer steps the index backward so the records rotate, and a change to the record collection
 * jumps it to the last record through PollModule. Init must run first, since every handler uses
 * the fields it sets.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LANROTEC.FeedbackRenZiJia.Client;
using LANROTEC.OBJComponents;
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.Common;
using System.ComponentModel;
using FObjBase;
using System.Windows.Threading;

namespace LANROTEC.FeedbackRenZiJia.UI.Client.UIModule
{
    /// <summary>
    /// Page_DynArea.xaml 的交互逻辑
    /// </summary>
    public partial class Page_DynArea : System.Windows.Controls.Page
    {
        #region Private

        /// <summary>
        /// The error text and flag bound to grid_error; its setters notify only when a value really
        /// changes.
        /// </summary>
        private DynAreaViewModelParams props = new DynAreaViewModelParams();


        private FeedbackHeatServiceClient mFeedback;
        private HeatBufServiceClient mHeatBuf;
        private BufferWindow<LanrotecData_WarningHistory> mWindow;
        const int MARKNO_UPDATEERROR = 1;
        DispatcherTimer timer_error;
        /// <summary>
        /// Index into mWindow.Record of the description shown, with -1 when none is shown;
        /// updateError clamps it into range before reading.
        /// </summary>
        int reason_list_index = -1;

        #endregion

        #region Constructor
        public Page_DynArea()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Method

        /// <summary>
        /// 初始化。
        /// </summary>
        public void Init(int id)
        {
            SysParam vm = SysParam.Current;
            mFeedback = TDGage.Current.mFeedback;
            mHeatBuf = TDGage.Current.mHeatBuf;

            view_stability.DataContext = vm;

            grid_feedback.DataContext = mFeedback;
            grid_heatbuf.DataContext = mHeatBuf;

            mWindow = TDGage.Current.mWarningReasonWindow;
            timer_error = new DispatcherTimer();
            timer_error.Interval = TimeSpan.FromSeconds(3);
            timer_error.Tick += new EventHandler((s,e)=>
                {
                    // Rotation runs from the last record toward the first, and below zero it wraps
                    // to Count, which updateError clamps to Count - 1. With 3 records the index
                    // goes 2, 1, 0, then 3 clamped to 2.
                    reason_list_index--;
                    if (reason_list_index < 0)
                        reason_list_index = mWindow.Record.Count();
                    updateError();
                });

            mWindow.Record.CollectionChanged += new NotifyCollectionChangedEventHandler(Record_CollectionChanged);

            grid_error.DataContext = props;

            // The line is refreshed only on IsConnected changes, so a disconnect replaces any
            // warning text at once and a reconnect brings the records back.
            mFeedback.PropertyChanged += new PropertyChangedEventHandler((s, e) =>
                {
                    if (e.PropertyName == nameof(mFeedback.IsConnected))
                        updateError();
                });

            // Sets the line for the current state before any event or tick arrives.
            updateError();
        }

        #endregion

        #region Private Method

        void Dispose()
        {
        }

        private void Record_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The action is handed to Poll_JustOnce with this page and MARKNO_UPDATEERROR; it
            // moves the index to the last record so rotation restarts from there.
            PollModule.Current.Poll_JustOnce(()=>
                {
                    reason_list_index = mWindow.Record.Count() - 1  ;
                    updateError();
                }, this,MARKNO_UPDATEERROR);
        }

        private void updateError()
        {
            // A disconnect outranks every record, and the timer stops until a reconnect or a
            // record change calls this method again.
            if (!mFeedback.IsConnected)
            {
                props.Error = "风环服务器连接断开";
                props.IsError = true;
                reason_list_index = -1;
                timer_error.Stop();
            }
            else if (mWindow.Record.Count > 0)
            {
                // The index can leave the range through the tick's wrap or through records being
                // removed. For example, -1 after a reset becomes 0, and Count after a wrap becomes
                // Count - 1.
                if (reason_list_index >= mWindow.Record.Count)
                    reason_list_index = mWindow.Record.Count - 1;
                else if (reason_list_index < 0)
                    reason_list_index = 0;

                props.Error = mWindow.Record[reason_list_index].Description;
                props.IsError = true;

                timer_error.Start();
            }
            else
            {
                // Connected with no records: the flag and text are cleared and rotation stops.
                props.IsError = false;
                props.Error = "";
                reason_list_index = -1;

                timer_error.Stop();
            }
        }

        #endregion

        #region event

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Same lookup as the menu button, here opening a new Page_ErrorTable.
            System.Windows.Navigation.NavigationService service = System.Windows.Application.Current.Properties["NavigationService"] as System.Windows.Navigation.NavigationService;
            if (service != null)
            {
                service.Navigate(new Page_ErrorTable());
                return;
            }
            return;
        }


        #endregion
    }

    #region Inner Class
    public class DynAreaViewModelParams : INotifyPropertyChanged
    {
        private bool isError;
        private string error;

        public bool IsError
        {
            get { return isError; }
            set 
            {
                if (isError == value)
                    return;
                isError = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsError)));
            }
        }

        public string Error 
        {
            get { return error; }
            set 
            {
                // The static string.Equals also copes with null on either side, so clearing an
                // already empty value raises no event.
                if (string.Equals(error,value))
                    return;
                error = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Error)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The local copy keeps the null check and the call on the same delegate even if the
            // last handler detaches in between.
            var vc = PropertyChanged;
            if (vc != null)
                vc(this, eventArgs);
        }
    }
    #endregion
}
