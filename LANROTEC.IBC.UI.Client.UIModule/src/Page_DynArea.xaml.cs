/*
 * Shows the IBC item's live state and a rotating warning message taken from the shared
 * warning-history buffer window held by TDGage. Init, which UIModule_DynArea calls right after
 * construction, sets the data contexts, creates a SetPLCUpdatePlan for five item properties, and
 * attaches handlers that all lead into updateError. updateError chooses the text: a disconnection
 * message when the client is not connected, otherwise the warning at reason_list_index. A
 * three-second timer steps that index backwards through the list. DynAreaViewModelParams carries
 * the message and flag that grid_error binds to.
 */
namespace LANROTEC.IBC.UI.Client.UIModule
{
    using LANROTEC.IBC.Client;
    using LANROTEC.OBJComponents.Client;
    using LANROTEC.OBJComponents.Common;
    using FObjBase;
    using Misc;
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using System.Windows.Threading;

    /// <summary>
    /// Page_DynArea
    /// </summary>
    public partial class Page_DynArea : Page
    {
        /// <summary>
        /// Mark passed with this page to PollModule when the warning refresh is scheduled.
        /// </summary>
        const int MARKNO_UPDATEERROR = 1;
        IBCSystemClient iBCSystemClient;
        BufferWindow<LanrotecData_WarningHistory>
            mWindow;
        /// <summary>
        /// Data context of grid_error; written only by updateError.
        /// </summary>
        DynAreaViewModelParams  props = new DynAreaViewModelParams();

        public Page_DynArea()
        {
            InitializeComponent();
        }

        DispatcherTimer timer_error;
        /// <summary>
        /// Index of the warning currently shown; -1 means none, and updateError clamps it into
        /// range before use.
        /// </summary>
        int reason_list_index = -1;
        SetPLCUpdatePlan setPlan;

        /// <summary>
        /// init data
        /// </summary>
        /// <param name="id"></param>
        public void Init(int id)
        {
            iBCSystemClient = TDGage.Current.mIBCSystemService;
            mWindow = TDGage.Current.mWarningReasonWindow;

            timer_error = new DispatcherTimer();
            timer_error.Interval =TimeSpan.FromSeconds( 3);
            // Steps back one warning every three seconds. Going below zero wraps to Count, which
            // updateError clamps to Count - 1, so with three warnings the shown index runs 2, 1,
            // 0, 2.
            timer_error.Tick += (s, e) =>
            {
                reason_list_index--;
                if (reason_list_index < 0)
                    reason_list_index = mWindow.Record.Count();
                updateError();
            };

            // A change to the warning list jumps back to the newest entry, the last one in Record.
            mWindow.Record.CollectionChanged += Record_CollectionChanged;
            grid_ibc.DataContext = iBCSystemClient.Item;
            grid_error.DataContext = props;
            setPlan = new SetPLCUpdatePlan(iBCSystemClient.PLCos, iBCSystemClient.Item, new string[] { "FilmWidth", "IsInletAirOn", "InletAirFreq","IsOutletAirOn","OutletAirFreq" });

            // A change in connection state refreshes the message straight away.
            iBCSystemClient.PropertyChanged+=(s,e)=>{
                if (e.PropertyName=="IsConnected")
                {
                    updateError();
                }
            };
            // Sets the first message before any event arrives.
            updateError();
        }

        /// <summary>
        /// update view as record changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Record_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The refresh is handed to PollModule instead of running inside the collection-change
            // event, and it resets the index to the last warning first.
            PollModule.Current.Poll_JustOnce(new PollModule.PollHandler(() =>
            {
                reason_list_index = mWindow.Record.Count() - 1;
                updateError();
            }), this, MARKNO_UPDATEERROR);
        }

        /// <summary>
        /// update current error message
        /// </summary>
        void updateError()
        {
            // Connection loss takes priority over any recorded warning and stops the rotation.
            if (!iBCSystemClient.IsConnected)
            {
                props.Error = "IBC服务器连接断开";
                props.IsError = true;
                reason_list_index = -1;
                timer_error.Stop();
            }
            else
                if (mWindow.Record.Count> 0)//if has any error
                {
                    // Keeps the index inside the list when the list has shrunk or the timer has
                    // wrapped it to Count.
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
                    // With no warnings the message is cleared and the rotation stops.
                    props.IsError = false;
                    props.Error = "";
                    reason_list_index = -1;
                    timer_error.Stop();
                }
        }

        /// <summary>
        /// navigate to page_errortable page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Opens Page_ErrorTable; nothing happens if no NavigationService is stored in the
            // application properties.
            NavigationService ns = System.Windows.Application.Current.Properties["NavigationService"] as NavigationService;
            if (ns != null)
            {
                Page_ErrorTable pet = new Page_ErrorTable();
                ns.Navigate(pet);
            }
        }
    }

    /// <summary>
    /// dynarea view model
    /// </summary>
    public class DynAreaViewModelParams : INotifyPropertyChanged
    {
        private bool isError;
        /// <summary>
        /// if current error
        /// </summary>
        public bool IsError
        {
            get
            {
                return isError;
            }

            set
            {
                if (isError == value)
                    return;
                isError = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsError"));
            }
        }

        private string error;
        /// <summary>
        /// current error message
        /// </summary>
        public string Error
        {
            get
            {
                return error;
            }

            set
            {
                // string.Equals treats two nulls as equal, so only a real change raises
                // PropertyChanged.
                if (string.Equals(error, value))
                    return;
                error = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Error"));
            }
        }

        #region  INotifyPropertyChanged       
                
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
                handler(this, eventArgs);
        }
        #endregion
    }
}
