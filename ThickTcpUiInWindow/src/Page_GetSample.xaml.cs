/*
 * Page for setting sample cells: Init creates three remote services, connects each to the server
 * object system by its ID and binds the page to the sample and init-parameter services. The apply
 * button writes the sample settings back after a password check. The original-AD button reads the
 * forward and backward gauge data, averages both around each enabled sample's position, and stores
 * the mean in that sample. The services are disposed when the page unloads, so Init must run
 * before the page is shown and unloaded.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LANROTEC.Thick.Base.Client;
using System.Net;
using LANROTEC.Thick.Base.IService;
using Misc;
using FObjBase;
using LANROTEC.ControlLibrary;
namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Page_GetSample.xaml 的交互逻辑
    /// </summary>
    public partial class Page_GetSample : Page
    {
        GetSampleService mGetSampleService;
        InitParamService mInitParamService;
        GageInfoService mGageInfoService;
        IPEndPoint serverep;

        public Page_GetSample()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Must be called before the page is displayed; the Unloaded handler and all buttons use
        /// the services created here.
        /// </summary>
        public void Init(IPEndPoint serverep)
        {
            mGetSampleService = new GetSampleService();
            this.serverep = serverep;
            FObjSys.Current.Connect_to_Another_OBJSys(serverep, mGetSampleService.ID);

            mInitParamService = new InitParamService();       
            FObjSys.Current.Connect_to_Another_OBJSys(serverep, mInitParamService.ID);

            mGageInfoService = new GageInfoService();           
            FObjSys.Current.Connect_to_Another_OBJSys(serverep, mGageInfoService.ID);

            // The page binds to the sample service, while grid_null alone binds to the
            // init-parameter service.
            this.DataContext = mGetSampleService;
            this.grid_null.DataContext = mInitParamService;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
          
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
           // Disposes all three services created in Init; the page has to be initialized again
           // before it can be reused.
           mGetSampleService.Dispose();
           mInitParamService.Dispose();
           mGageInfoService.Dispose();
        }



        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            // Changes are sent only after the password window authorizes level1; if authorization
            // fails, nothing happens.
            if (Window_Password.Authorize(WINDOW_PASSWORD_USERLEVEL.level1))
            {
                mGetSampleService.Apply();
                Window_Tip.Show("应用成功", null, TimeSpan.FromSeconds(2));
            }

        }

        private void button_getorgad_Click(object sender, RoutedEventArgs e)
        {
            // Both gauge data arrays are required, because each sample is averaged over the
            // forward and the backward pass.
            if (mGageInfoService.ForwData==null||mGageInfoService.BackwData == null)
            {
                Window_WarningTip.Show("失败", "机架信息 为空", TimeSpan.FromSeconds(2));
                return;
            }
            int[] forw_data = mGageInfoService.ForwData.ToArray();
            int[] backw_data = mGageInfoService.BackwData.ToArray();

            // Steps through every sample but only updates enabled ones. Example: Position 1000,
            // PosOfGrid 10 and Range 50 give temp 100, range 5, and a window from index 95 to 105.
            for (int i = 0; i < mGetSampleService.Samples.Count(); i++)
			{
              if (mGetSampleService.Samples[i].Enable)
              {
                  //get samplecell org ad
                  int temp = mGetSampleService.Samples[i].Position / mGageInfoService.PosOfGrid;
                  int range = (mGetSampleService.Range / mGageInfoService.PosOfGrid);
                  int index1 = temp - range;
                  int index2 = temp + range;
                  // Any window outside the arrays stops the whole loop at once, so samples already
                  // processed keep their new OrgAD while later ones stay unchanged.
                  if (index1 <0 || index1 >= forw_data.Length ||
                      index1 > backw_data.Length)
                  {
                      Window_WarningTip.Show("失败", "位置出错", TimeSpan.FromSeconds(2));
                      return;
                  }
                  if (index2 < 0 || index2 >= forw_data.Length ||
                      index2 > backw_data.Length)
                  {
                      Window_WarningTip.Show("失败", "位置出错", TimeSpan.FromSeconds(2));
                      return;
                  }


                  // Averages each pass over the same window; if either result is an invalid value,
                  // the loop stops in the same way.
                  int avg1 = MyMath.Avg(forw_data,index1,index2);
                  int avg2 = MyMath.Avg(backw_data,index1,index2);

                  if (!MyBase.ISVALIDATA(avg1) || !MyBase.ISVALIDATA(avg2))
                  {
                      Window_WarningTip.Show("失败", "位置出错", TimeSpan.FromSeconds(2));
                      return;
                  }
                  // Example: a forward average of 2000 and a backward average of 2100 store an
                  // OrgAD of 2050.
                  mGetSampleService.Samples[i].OrgAD = (avg1 + avg2) / 2;//保存较少的误差波动

              }
			}
            Window_Tip.Show("设置完成", null, TimeSpan.FromSeconds(2));

        }

        private void button_gageinfo_Click(object sender, RoutedEventArgs e)
        {
            // Opens the gauge info page with the same server endpoint, so it connects to the same
            // server.
            Page_GageInfo p = new Page_GageInfo();
            p.Init(serverep);
            this.NavigationService.Navigate(p);
        }

     
    }
}
