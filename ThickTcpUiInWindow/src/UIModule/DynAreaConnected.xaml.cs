/*
 * A panel whose view binds to the dynamic-area data of the gage kept in the application properties
 * under "Gage". Clicking its border opens a modal dialog for the gage's server endpoint.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using LANROTEC.Thick.BulkDataModule;
using LANROTEC.ControlLibrary;

namespace ThickTcpUiInWindow.UIModule
{
    public partial class DynAreaConnected : UserControl
    {
        TDGage gage ;

        public DynAreaConnected()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Init must run before any click, because the click handler reads the gage field that only
        /// Init sets.
        /// </summary>
        public void Init(int id)
        {
            gage = Application.Current.Properties["Gage"] as TDGage;
            this.DataContext = gage.mDynAreaService.mDynArea;

        }

        private void Border_QuaviVo_Click(object sender, RoutedEventArgs e)
        {
            Window_QuaviVoAccess win = new Window_QuaviVoAccess();
            win.Init(gage.mSysParam.ServerIPEP);
            win.ShowDialog();
        }

    }
}
