/*
 * Modal editor for one ScanGraphCircularParam: Init binds the window to the item, two buttons step
 * BM, and save writes the shared collection.
 */
using System.Windows;
using LANROTEC.ControlLibrary;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UIModule
{
    public partial class ScanGraphCircularConfig : WindowBigClose
    {
        ScanGraphCircularParam graphparam_scan;
        public ScanGraphCircularConfig()
        {
            InitializeComponent();

        }
        public void Init(ScanGraphCircularParam graphparam_scan)
        {
            this.graphparam_scan = graphparam_scan;
            this.DataContext = graphparam_scan;
        }


        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            // Writes all of ScanGraphCircularParams.Current, so every circular chart item is
            // saved, not only this one.
            ScanGraphCircularParams.Current.Save();

        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // No bounds are checked, so the default BM of -1 steps to -2.
            graphparam_scan.BM--;
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            graphparam_scan.BM++;
        }

        


    }
}
