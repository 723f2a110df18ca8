/*
 * Dialog for adjusting the accessory's velocity setting in steps of 0.1 and bound directly to the
 * accessory object. Its OK button also acts as a momentary switch on IsVelocityChanged.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.Winder.Client;
using Misc;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LANROTEC.Winder.UI.Client.UIModule
{
    /// <summary>
    /// Window_Velocity.xaml 的交互逻辑
    /// </summary>
    public partial class Window_Velocity : WindowBigClose
    {
        WinderSystemServiceClient winderSystem;
        public Window_Velocity()
        {
            InitializeComponent();
            winderSystem = TDGage.Current.mWinderSystem;
            DataContext = winderSystem.Accessory;
            // Pressing OK writes IsVelocityChanged true and releasing writes false through the
            // preview events; after that, the Click handler closes the dialog.
            ResetAction.SetResetAction(button_ok, winderSystem.Accessory, "IsVelocityChanged");
        }

        private void button_minus_Click(object sender, RoutedEventArgs e)
        {
            // The setting is decreased only while it is at least 0.1.
            if (winderSystem.Accessory.VelocitySet >= 0.1)
            {
                winderSystem.Accessory.VelocitySet -= 0.1f;
            }
        }

        private void button_plus_Click(object sender, RoutedEventArgs e)
        {
            // The step is applied only while the setting is below 200, so stepping stops once it
            // reaches 200.
            if (winderSystem.Accessory.VelocitySet < 200)
                winderSystem.Accessory.VelocitySet += 0.1f;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
