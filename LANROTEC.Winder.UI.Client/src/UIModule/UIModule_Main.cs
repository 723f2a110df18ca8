/*
 * Builds the main winder control page. Init binds the page to the shared winder service client and
 * registers momentary reset buttons for rotary on, rotary origin and each winder's measure reset.
 * It also creates update plans over the accessory and both winder items, naming the properties
 * involved. The click handlers open modal dialogs owned by the page's window. The measure dialog
 * writes its length and pre-warning values back to the winder item only when confirmed with OK.
 */
using LANROTEC.OBJComponents.Client;
using LANROTEC.UI.Module;
using LANROTEC.Winder.Client;
using System.Windows;
using System.Windows.Controls;

namespace LANROTEC.Winder.UI.Client.UIModule
{
    /// <summary>
    /// Module entry that creates a new main page per request and initialises it with the given id.
    /// </summary>
    public class UIModule_Main : IUIModule
    {
        public string Title
        {
            get { return "收卷主界面"; }
        }

        public System.Windows.FrameworkElement GetComponent(int id)
        {
            var page = new Page_Main();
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
    /// Page_Main.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Main : Page
    {
        WinderSystemServiceClient winderSystem;
        SetPLCUpdatePlan setPlan_accessory;
        SetPLCUpdatePlan[] setPlan_winders = new SetPLCUpdatePlan[2];
        public Page_Main()
        {
            InitializeComponent();
        }
        public void Init(int id)
        {
            winderSystem = TDGage.Current.mWinderSystem;
            grid_winder.DataContext = winderSystem;
            // Each of these buttons writes true to the named property while held and false on
            // release.
            ResetAction.SetResetAction(button_ron, winderSystem.Accessory, "RotaryOn");
            ResetAction.SetResetAction(button_rorg, winderSystem.Accessory, "RotaryOrg");
            ResetAction.SetResetAction(button_clear0, winderSystem.Items[0], "MeasureReset");
            ResetAction.SetResetAction(button_clear1, winderSystem.Items[1], "MeasureReset");
            // The accessory plan lists velocity, rotary and traction property names; the winder
            // plans below list measuring, tension and on/manual names for Items[0] and Items[1].
            setPlan_accessory = new SetPLCUpdatePlan(winderSystem.PLCos, winderSystem.Accessory,
                "VelocitySet", "IsVelocityChanged", "Velocity",
                "RotaryFreqSet", "IsRotaryFreqChanged", "RotaryCurrent","RotaryFreq","IsRotaryOn","IsRotaryOrg","IsRotaryForw",
                "IsRotaryBackw","IsRotaryForwLimit","IsRotaryForwTurn","IsRotaryOrgSign","IsRotaryBackwLimit",
                "IsRotaryBackwTurn",
                "Traction1Current","IsTraction1On",
                "IsTraction2Manual","Traction2TensionKgSet","Traction2TensionKg","Traction2Current","IsTraction2Manual","IsTraction2On"
                );
            for (int iWinder = 0; iWinder < 2; iWinder++)
            {
                setPlan_winders[iWinder] = new SetPLCUpdatePlan(winderSystem.PLCos, winderSystem.Items[iWinder],
                    "MeasureLenSet","MeasurePreWarning","MeasureLen","MeasureStop",
                    "TensionKgSet","TensionKg","Current","IsManual","IsOn");
            }
        }

        private void button_v_set_Click(object sender, RoutedEventArgs e)
        {
            var window = new Window_Velocity();
            window.Owner = LANROTEC.ControlLibrary.COMMON.GetWindow(this);
            window.ShowDialog();
        }

        private void button_manual_Click(object sender, RoutedEventArgs e)
        {
            var window = new Window_Manual();
            window.Owner = LANROTEC.ControlLibrary.COMMON.GetWindow(this);
            window.ShowDialog();
        }
        private void button_freq_Click(object sender, RoutedEventArgs e)
        {
            var window = new Window_Freq();
            window.Owner = LANROTEC.ControlLibrary.COMMON.GetWindow(this);
            window.ShowDialog();
        }
        private void button_measure_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // The clicked button's Tag must hold the winder item to edit; other content would make
            // this cast throw.
            var item = (LANROTEC.Winder.Common.WinderInsideOutside)button.Tag;
            var window = new Window_Measure();
            // The float settings are truncated to int for the dialog, so 1500.7 is shown as 1500.
            window.Init((int)item.MeasureLenSet, (int)item.MeasurePreWarning);
            window.Owner = LANROTEC.ControlLibrary.COMMON.GetWindow(this);
            // Values are written back only when the dialog returns true (OK); closing it any other
            // way leaves the item unchanged.
            if (window.ShowDialog() == true)
            {
                item.MeasureLenSet = (float)window.viewmodel.MeasureLenSet;
                item.MeasurePreWarning = (float)window.viewmodel.MeasurePreWarning;
            }
        }

    }
}
