/*
 * A dialog whose stackpanel_show binds to SysParam.Current.GraphParams and whose stackpanel_sys
 * binds to the shared weight client. The OK button saves SysParam.Current and closes with a
 * DialogResult of true.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.Weight.Client;
using LANROTEC.Weight.Common;
using System.Windows;

namespace LANROTEC.Weight.UI.Client.UIModule
{
    /// <summary>
    /// Window_GraphSet.xaml 的交互逻辑
    /// </summary>
    public partial class Window_GraphSet : WindowBigClose
    {
        private WeightSystemClient weightSystemClient;
        public Window_GraphSet()
        {
            InitializeComponent();
            // Bindings are set up in the constructor, so the window is ready to show as soon as it
            // is created.
            Init();
        }

        public void Init()
        {
            weightSystemClient = TDGage.Current.mWeighterCsService;
            this.stackpanel_show.DataContext = SysParam.Current.GraphParams;
            this.stackpanel_sys.DataContext = weightSystemClient;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // Only the OK path calls Save. Closing the window any other way does not save.
            SysParam.Current.Save();
            DialogResult = true;
            this.Close();
        }
    }
}
