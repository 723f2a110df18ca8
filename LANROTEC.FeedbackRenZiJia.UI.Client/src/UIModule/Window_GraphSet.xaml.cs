/*
 * Settings window whose DataContext is the shared SysParam.Current instance once it has loaded.
 * One button saves that instance and the other closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using LANROTEC.ControlLibrary;
using LANROTEC.UI.Module;

namespace LANROTEC.FeedbackRenZiJia.UI.Client.UIModule
{
    /// <summary>
    /// Window_GraphSet.xaml 的交互逻辑
    /// </summary>
    public partial class Window_GraphSet : WindowBigClose
    {
        public Window_GraphSet()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // This persists whatever the bindings have written into the shared SysParam.Current
            // object.
            SysParam.Current.Save();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The DataContext is set when the window loads, so its bindings show the shared
            // parameters.
            DataContext = SysParam.Current;
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
