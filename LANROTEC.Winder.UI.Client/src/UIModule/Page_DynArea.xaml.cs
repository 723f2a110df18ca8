/*
 * Builds the winder status page and its error banner. Init wires the page to the shared winder
 * service client and the warning-history buffer. One routine, updateError, decides what the banner
 * shows: a disconnection message first, otherwise one warning record, otherwise nothing. It is
 * re-run on connection changes, on record changes, and on a 3-second timer that steps through the
 * records. All these paths share reason_list_index, which updateError clamps into range before
 * reading a record.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.Common;
using LANROTEC.UI.Module;
using LANROTEC.Winder.Client;
using Misc;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.ComponentModel;
using System.Windows.Threading;
using FObjBase;

namespace LANROTEC.Winder.UI.Client.UIModule
{
    /// <summary>
    /// View model for the error banner; each setter returns early on an unchanged value, so
    /// PropertyChanged is raised only on real changes.
    /// </summary>
    public class DynAreaViewModelParams : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        bool isError;
        public bool IsError
        {
            get { return isError; }
            set
            {
                if (isError == value)
                    return;
                isError = value;
                InvokePropertyChanged(PropertyChangedParams.IsError);
            }
        }
        string error;
        public string Error
        {
            get { return error; }
            set
            {
                if (string.Equals(error, value))
                    return;
                error = value;
                InvokePropertyChanged(PropertyChangedParams.Error);
            }
        }
        protected void InvokePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, eventArgs);
        }
    }
    /// <summary>
    /// Module entry that creates and initialises a new status page for each requested id; no
    /// thumbnail content is provided.
    /// </summary>
    public class UIModule_DynArea : IUIModule
    {
        public string Title
        {
            get { return "收卷状态"; }
        }

        public System.Windows.FrameworkElement GetComponent(int id)
        {
            var page = new Page_DynArea();
            page.Init(id);
            return page;
        }

        public System.Windows.FrameworkElement GetThumbnail(int id)
        {
            return new Grid();
        }

        public void MatchParam(int[] IDs)
        {
        }
    }
    /// <summary>
    /// Page_DynArea.xaml 的交互逻辑
    /// </summary>
    public partial class Page_DynArea : Page
    {
        private WinderSystemServiceClient winderSystem;
        private DynAreaViewModelParams props = new DynAreaViewModelParams();
        private SetPLCUpdatePlan setPlan_accessory;
        /// <summary>
        /// Update plans for the accessory and the two winder items (indexes 0 and 1), kept in
        /// fields for the page's lifetime.
        /// </summary>
        private SetPLCUpdatePlan[] setPlan_winders = new SetPLCUpdatePlan[2];
        private BufferWindow<LanrotecData_WarningHistory> mWindow;
        private DispatcherTimer timer_error;
        public Page_DynArea()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Index into the warning records currently shown; -1 means none is selected.
        /// </summary>
        private int reason_list_index = -1;
        private const int MARKNO_UPDATEERROR = 1;
        public void Init(int id)
        {
            winderSystem = TDGage.Current.mWinderSystem;
            mWindow = TDGage.Current.mWarningReasonWindow;
            timer_error = new DispatcherTimer();
            timer_error.Interval = TimeSpan.FromSeconds(3);
            // Each tick steps to the previous record. Below zero it wraps to Count, which
            // updateError clamps to Count - 1. With 3 records the index shows 2, 1, 0, then 2
            // again.
            timer_error.Tick += (s, e) =>
            {
                reason_list_index--;
                if (reason_list_index < 0)
                    reason_list_index = mWindow.Record.Count();
                updateError();
            };
            // Any change to the warning records triggers a refresh; the handler is attached before
            // the first updateError call at the end of Init.
            mWindow.Record.CollectionChanged += Record_CollectionChanged;
            grid_winder.DataContext = winderSystem;
            grid_error.DataContext = props;
            setPlan_accessory = new SetPLCUpdatePlan(winderSystem.PLCos, winderSystem.Accessory, "Velocity");
            for (int iWinder = 0; iWinder < 2; iWinder++)
            {
                setPlan_winders[iWinder] = new SetPLCUpdatePlan(winderSystem.PLCos, winderSystem.Items[iWinder],
                    "MeasureLen", "MeasurePreWarning");
            }
            // Only the IsConnected change matters here, so a lost or restored connection updates
            // the banner at once.
            winderSystem.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsConnected")
                {
                    updateError();
                }
            };
            updateError();
        }

        private void Record_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The refresh is queued through PollModule with this page and MARKNO_UPDATEERROR, and
            // it jumps to the newest record (Count - 1) before updating.
            PollModule.Current.Poll_JustOnce(() =>
                {
                    reason_list_index = mWindow.Record.Count() - 1;
                    updateError();
                }, this, MARKNO_UPDATEERROR);
        }

        private void updateError()
        {
            // Disconnection takes priority over warnings. It also resets the index and stops the
            // cycling timer, so the message stays fixed.
            if (!winderSystem.IsConnected)
            {
                props.Error = "收卷服务器连接断开";
                props.IsError = true;
                reason_list_index = -1;
                timer_error.Stop();
            }
            else if (mWindow.Record.Count > 0)
            {
                // The index can arrive out of range from the timer wrap or from records being
                // removed; clamping keeps the lookup inside 0..Count-1.
                if (reason_list_index >= mWindow.Record.Count)
                    reason_list_index = mWindow.Record.Count - 1;
                else if (reason_list_index < 0)
                    reason_list_index = 0;
                props.Error = mWindow.Record[reason_list_index].Description;
                props.IsError = true;
                // The timer runs only while there are records to cycle through.
                timer_error.Start();
            }
            else
            {
                // No connection problem and no records: the banner is cleared and the cycle index
                // reset.
                props.IsError = false;
                props.Error = "";
                reason_list_index = -1;
                timer_error.Stop();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Navigation depends on a NavigationService stored in the application properties; if
            // it is absent, the click does nothing.
            var service = Application.Current.Properties["NavigationService"] as NavigationService;
            if (service != null)
            {
                var page = new Page_ErrorTable();
                service.Navigate(page);
            }
        }
    }
}
