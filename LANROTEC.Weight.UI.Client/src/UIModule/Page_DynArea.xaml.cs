/*
 * Shows the weighing connection state and rotates through warning descriptions. Init takes the
 * shared weight client and warning buffer, wires a 3-second timer, the buffer's change event and
 * the client's IsConnected change, binds the grids, and ends with updateError. updateError decides
 * what is shown. A lost connection takes priority. Otherwise the record at the clamped
 * reason_list_index is shown and the timer keeps stepping. With no records the banner is cleared.
 * Init must run before anything else, because every field it assigns starts out null.
 */
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.Common;
using LANROTEC.Weight.Client;
using LANROTEC.Weight.Common;
using FObjBase;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LANROTEC.Weight.UI.Client.UIModule
{
    /// <summary>
    /// Page_DynArea.xaml 的交互逻辑
    /// </summary>
    public partial class Page_DynArea : Page
    {
        /// <summary>
        /// This mark is passed to PollModule.Poll_JustOnce together with this page for the deferred
        /// error refresh.
        /// </summary>
        private const int MARKNO_UPDATEERROR = 1;

        private DynAreaViewModelParams props = new DynAreaViewModelParams();

        private WeightSystemClient mWeighterCsService;
        private BufferWindow<LanrotecData_WarningHistory> mWindow;
        private System.Windows.Threading.DispatcherTimer timer_error;
        /// <summary>
        /// A value of -1 means no record is currently selected. updateError clamps any value into
        /// range before indexing.
        /// </summary>
        private int reason_list_index = -1;
        private SetPLCUpdatePlan setPlan;

        public Page_DynArea()
        {
            InitializeComponent();
        }

        public void Init(int id)
        {
            mWeighterCsService = TDGage.Current.mWeighterCsService;
            mWindow = TDGage.Current.mWarningReasonWindow;
            {
                timer_error = new System.Windows.Threading.DispatcherTimer();
                timer_error.Interval = TimeSpan.FromSeconds(3);
                // Each tick steps one record back. Below zero it wraps to Count, and updateError
                // then clamps that to Count-1. For example, with 3 records the shown indices cycle
                // 2, 1, 0, 2.
                timer_error.Tick += (s, e) =>
                {
                    //---更新界面错误信息
                    //---刷着刷着，顶到头了，就显示最后几条了
                    reason_list_index -= 1;
                    if(reason_list_index < 0)
                    {
                        reason_list_index = mWindow.Record.Count();
                    }
                    updateError();
                };
            }
            {//---监听窗口，一当有新错误插入，则立即更新错误界面显示
                mWindow.Record.CollectionChanged += Record_CollectionChanged;
            }

            grid_weighter.DataContext = mWeighterCsService;
            grid_error.DataContext = props;
            {
                // Builds a SetPLCUpdatePlan over the client's PLCos and Accessory, naming the
                // Thickness and RimCharge properties.
                setPlan = new SetPLCUpdatePlan(mWeighterCsService.PLCos, mWeighterCsService.Accessory, "Thickness", "RimCharge");
            }
            {
                // Only IsConnected changes trigger a refresh, so the disconnect message appears or
                // clears at once.
                mWeighterCsService.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "IsConnected")
                    {
                        updateError();
                    }
                };
            }
            updateError();
        }

        private void Record_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The refresh runs through PollModule instead of directly inside the collection event.
            // It jumps to the last record so a newly added warning is shown.
            PollModule.Current.Poll_JustOnce(new PollModule.PollHandler(() =>
            {
                //---更新界面错误信息
                reason_list_index = mWindow.Record.Count() - 1;
                updateError();
            }), this, MARKNO_UPDATEERROR);
        }

        private void updateError()
        {
            // The disconnect message overrides any warnings. It resets the index and stops the
            // rotation until the connection returns.
            if (!mWeighterCsService.IsConnected)
            {
                props.Error = "称重服务器连接断开";
                props.IsError = true;

                reason_list_index = -1;
                timer_error.Stop();
            }
            else if (mWindow.Record.Count > 0)
            {
                // Clamps the index into 0 to Count-1. This absorbs the Count value set by the
                // timer wrap and the -1 used for no selection.
                if (!(reason_list_index < mWindow.Record.Count))
                    reason_list_index = mWindow.Record.Count - 1;
                else if (reason_list_index < 0)
                    reason_list_index = 0;

                props.Error = mWindow.Record[reason_list_index].Description;
                props.IsError = true;
                timer_error.Start();
            }
            else
            {
                props.IsError = false;
                props.Error = "";
                reason_list_index = -1;
                timer_error.Stop();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Navigation happens only if a NavigationService has been stored under that key in the
            // application properties.
            NavigationService mNavigator1 = Application.Current.Properties[@"NavigationService"] as
                System.Windows.Navigation.NavigationService;
            if (mNavigator1 != null)
            {
                Page_ErrorTable next = new Page_ErrorTable();
                mNavigator1.Navigate(next);
            }
        }
    }
}
