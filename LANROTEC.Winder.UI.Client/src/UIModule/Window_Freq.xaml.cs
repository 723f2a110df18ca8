using LANROTEC.ControlLibrary;
using LANROTEC.Winder.Client;
using System.Windows;

namespace LANROTEC.Winder.UI.Client.UIModule
{
    /// <summary>
    /// Window_Freq.xaml 的交互逻辑: the rotary frequency set, as Window_Velocity does the velocity.
    /// </summary>
    public partial class Window_Freq : WindowBigClose
    {
        WinderSystemServiceClient winderSystem;
        public Window_Freq()
        {
            InitializeComponent();
            winderSystem = TDGage.Current.mWinderSystem;
            DataContext = winderSystem.Accessory;
            // The OK button holds IsRotaryFreqChanged true while pressed, so the PLC takes the set.
            ResetAction.SetResetAction(button_ok, winderSystem.Accessory, "IsRotaryFreqChanged");
        }

        private void button_minus_Click(object sender, RoutedEventArgs e)
        {
            if (winderSystem.Accessory.RotaryFreqSet >= 0.1)
                winderSystem.Accessory.RotaryFreqSet -= 0.1f;
        }

        private void button_plus_Click(object sender, RoutedEventArgs e)
        {
            if (winderSystem.Accessory.RotaryFreqSet < 50)
                winderSystem.Accessory.RotaryFreqSet += 0.1f;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
