/*
 * Main IBC page. Init must run after construction and before any button is used: it fetches the
 * shared IBC client from TDGage.Current, binds grid_ibc to that client's Item, creates a
 * SetPLCUpdatePlan and initializes the control graph. The button handlers change the air frequency
 * setpoints on Item in steps of 0.1, or open the K123 dialog.
 */
using System.Windows.Controls;
using LANROTEC.IBC.Client;
using LANROTEC.ControlLibrary;
using LANROTEC.OBJComponents.Client;

namespace LANROTEC.IBC.UI.Client.UIModule
{
	/// <summary>
	/// IBC主界面
	/// </summary>
    public partial class Page_Main : Page
    {
        IBCSystemClient iBCSystemClient;
        SetPLCUpdatePlan setPlan;

        public Page_Main()
        {
            InitializeComponent();
        }

        public void Init(int id)
        {
            iBCSystemClient = TDGage.Current.mIBCSystemService;
            grid_ibc.DataContext = iBCSystemClient.Item;

            // The listed strings match Item property names, such as InletAirFreqSet, which the
            // buttons below change. The field keeps the plan for the page's lifetime.
            setPlan = new SetPLCUpdatePlan(iBCSystemClient.PLCos,
               iBCSystemClient.Item,
               new[] { "IsIBCAuto", "FilmWidth", "FilmWidthSet", "ErrorCorrection", 
                   "IsInletAirOn", "InletAirFreq", "InletAirFreqSet",
                   "IsOutletAirOn", "OutletAirFreq", "OutletAirFreqSet"});

            ibcCtrlGraph.Init();
        }

        private void button_inletAir_plus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The step is allowed only while the value is below 49.9, so the setpoint can end
            // slightly above it: from 49.85 one click gives 49.95, and then further clicks stop.
            if (iBCSystemClient.Item.InletAirFreqSet < 49.9)
                iBCSystemClient.Item.InletAirFreqSet = iBCSystemClient.Item.InletAirFreqSet + 0.1f;
        }

        private void button_inletAir_minus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The step is allowed only while the value is above 0.1: from 0.15 one click gives
            // 0.05, and further clicks do nothing.
            if (iBCSystemClient.Item.InletAirFreqSet > 0.1)
                iBCSystemClient.Item.InletAirFreqSet = iBCSystemClient.Item.InletAirFreqSet - 0.1f;
        }

        private void button_outletAir_plus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (iBCSystemClient.Item.OutletAirFreqSet < 49.9)
                iBCSystemClient.Item.OutletAirFreqSet = iBCSystemClient.Item.OutletAirFreqSet + 0.1f;
        }

        private void button_outletAir_minus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (iBCSystemClient.Item.OutletAirFreqSet > 0.1)
                iBCSystemClient.Item.OutletAirFreqSet = iBCSystemClient.Item.OutletAirFreqSet - 0.1f;
        }

        private void button_k123_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var win = new Window_K123();
            win.Owner = COMMON.GetWindow(this);
            win.ShowDialog();
        }
    }
}
