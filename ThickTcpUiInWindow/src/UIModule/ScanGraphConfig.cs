/*
 * A settings window for a scan graph that binds straight to the given ScanGraphItemParam, so edits
 * apply at once with no copy. Its parameter panel binds to the shared ScanGraphParams store, which
 * the save button persists. Two buttons step BM down and up by one.
 */
using System.Windows;
using System.Windows.Controls;
using Misc;
using LANROTEC.ControlLibrary;

namespace ThickTcpUiInWindow.UIModule
{
    public partial class ScanGraphConfig : WindowBigClose
    {
        public ScanGraphConfig()
        {
            InitializeComponent();
        }

        private ScanGraphItemParam graphparam_scan = null;

        public void Init(ScanGraphItemParam graphparam_scan)
        {
            this.graphparam_scan = graphparam_scan;

            this.DataContext = graphparam_scan;

            stackpanel_params.DataContext = ScanGraphParams.Current; 
        }

        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            ScanGraphParams.Current.Save();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            graphparam_scan.BM--;
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            graphparam_scan.BM++;
        }

        
    }



}
