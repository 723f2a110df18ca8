/*
 * Dialog of manual controls for both winders. Each button acts as a momentary switch, true while
 * held and false on release, for turnover inching, film cutting, turnover origin and pressure-arm
 * offset on Items[0] and Items[1].
 */
using LANROTEC.ControlLibrary;
using LANROTEC.Winder.Client;
using Misc;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace LANROTEC.Winder.UI.Client.UIModule
{
    /// <summary>
    /// Window_Manual.xaml 的交互逻辑
    /// </summary>
    public partial class Window_Manual : WindowBigClose
    {
        WinderSystemServiceClient winderSystem;
        public Window_Manual()
        {
            InitializeComponent();
            winderSystem = TDGage.Current.mWinderSystem;
            // The buttons ending in 0 drive Items[0]; those ending in 1 drive Items[1] with the
            // same four property names.
            ResetAction.SetResetAction(button_turn0, winderSystem.Items[0], "TurnoverInching");
            ResetAction.SetResetAction(button_cut0, winderSystem.Items[0], "CuttingFilm");
            ResetAction.SetResetAction(button_org0, winderSystem.Items[0], "TurnoverOrg");
            ResetAction.SetResetAction(button_arm0, winderSystem.Items[0], "PressureArmOffset");

            ResetAction.SetResetAction(button_turn1, winderSystem.Items[1], "TurnoverInching");
            ResetAction.SetResetAction(button_cut1, winderSystem.Items[1], "CuttingFilm");
            ResetAction.SetResetAction(button_org1, winderSystem.Items[1], "TurnoverOrg");
            ResetAction.SetResetAction(button_arm1, winderSystem.Items[1], "PressureArmOffset");

        }
    }
}
