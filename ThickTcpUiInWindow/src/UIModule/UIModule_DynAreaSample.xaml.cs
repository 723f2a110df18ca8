/*
 * A sample-status tile and the module that creates it. Each DynAreaSample takes the gage from the
 * application properties and binds to one GetSampleService shared by all tiles; a click opens
 * Page_GetSample through the NavigationService stored in the application properties.
 */
using LANROTEC.Thick.Base.Client;
using LANROTEC.UI.Module;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ThickTcpUiInWindow;

namespace ThickTcpUiInWindow.UIModule
{
    /// <summary>
    /// DynAreaSample.xaml 的交互逻辑
    /// </summary>
    public partial class DynAreaSample : UserControl
    {
        private TDGage gage;

        public DynAreaSample()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Static, so only the first Init creates the service and connects it to the server; later
        /// tiles bind to that same instance.
        /// </summary>
        private static GetSampleService mGetSampleService = null;
        public void Init(int id)
        {
            gage = Application.Current.Properties["Gage"] as TDGage;
            if (mGetSampleService == null)
            {
                mGetSampleService = new GetSampleService();
                FObjBase.FObjSys.Current.Connect_to_Another_OBJSys(gage.mSysParam.ServerIPEP, new uint[] { mGetSampleService.ID });
            }

            this.DataContext = mGetSampleService;
        }



        private void Border_Sample_Click(object sender, RoutedEventArgs e)
        {
            Page_GetSample page1 = new Page_GetSample();

            page1.Init(gage.mSysParam.ServerIPEP);
            (Application.Current.Properties["NavigationService"] as NavigationService).Navigate(page1);
        }
    }

    public class UIModule_DynAreaSample : IUIModule
    {
        public string Title
        {
            get { return "样品状态"; }
        }

        /// <summary>
        /// Creates a new tile on each call; Init must run so gage is set before any click.
        /// </summary>
        public FrameworkElement GetComponent(int id)
        {
            DynAreaSample ctl = new DynAreaSample();
            ctl.Init(id);
            return ctl;
        }

        public FrameworkElement GetThumbnail(int id)
        {
            return new System.Windows.Controls.Grid();
        }

        public void MatchParam(int[] IDs)
        {

        }
    }
}
