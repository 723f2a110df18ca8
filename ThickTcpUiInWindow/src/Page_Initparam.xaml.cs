/*
 * Init-parameter settings page: Init creates an init-parameter service, connects it to the server
 * object system by its ID and uses it as the page's data context. The apply button writes the
 * edited values back only after level1 password authorization. The Unloaded handler disposes the
 * service, so Init must be called before the page is shown.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using LANROTEC.ControlLibrary;
using LANROTEC.Thick.Base.Client;
using FObjBase;
namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Page_Initparam.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Initparam : Page
    {
        InitParamService mInitParamService;

        public Page_Initparam()
        {
            InitializeComponent();
        }
        public void Init(IPEndPoint serverep)
        {
            mInitParamService = new InitParamService();         
            FObjSys.Current.Connect_to_Another_OBJSys(serverep, mInitParamService.ID);

            // The whole page binds to the service, so edits go straight into it until Apply sends
            // them.
            this.DataContext = mInitParamService;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            if (Window_Password.Authorize(WINDOW_PASSWORD_USERLEVEL.level1))
            {
                mInitParamService.Apply();
                Window_Tip.Show("应用成功", null, TimeSpan.FromSeconds(2));
            }

        }

        private void Page_UnLoaded(object sender, RoutedEventArgs e)
        {
            // Disposes the service created in Init; the page has to be initialized again before it
            // can be reused.
            mInitParamService.Dispose();
        }



    }




}
