/*
 * Settings dialog that binds stackpanel_show to SysParam.Current.GraphParams and stackpanel_sys to
 * the IBC client's CtrlListData. Only OK calls SysParam.Current.Save, sets DialogResult and
 * closes. Setting DialogResult requires that the window was opened with ShowDialog.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.IBC.Common;

namespace LANROTEC.IBC.UI.Client.UIModule
{
	/// <summary>
	/// Window_GraphSet.xaml 的交互逻辑
	/// </summary>
    public partial class Window_GraphSet : WindowBigClose
    {
        private IBCCtrlGraphParams graphParams;
        private IBCCtrlListData listData;

        public Window_GraphSet()
        {
            InitializeComponent();
            Init();
        }

        public void Init()
        {
            stackpanel_show.DataContext = SysParam.Current.GraphParams;
            stackpanel_sys.DataContext = TDGage.Current.mIBCSystemService.CtrlListData;
        }

        private void button_ok_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SysParam.Current.Save();
            DialogResult = true;
            Close();
        }

        
    }
}
