/*
 * Dialog that fills a BoltCreateInfo with defaults taken from the init parameters and binds it to
 * the form. Each apply button then asks BoltCreateInfo to generate a bolt map through a different
 * CreateAutoMap overload. A result other than 正常 shows an error box and keeps the window open.
 * Success calls Apply on the map service and closes.
 */
using LANROTEC.Thick.Base.IService;
using System.Windows;
using LANROTEC.Thick.Base.Client;



namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Window_BoltCreate.xaml 的交互逻辑
    /// </summary>
    public partial class Window_BoltCreate : Window
    {
        private BoltCreateInfo mBoltCreateInfo;
        public IInitParamService mInitParam;
        public IBoltMapService mBoltMap;

        public Window_BoltCreate()
        {
            InitializeComponent();
            mBoltCreateInfo = new BoltCreateInfo();
        }

        /// <summary>
        /// get current bolt map using IBoltMapService
        /// get init param using IInitParamService
        /// </summary>
        /// <param name="boltmap"></param>
        /// <param name="initparam"></param>
        public void Init(IBoltMapService boltmap, IInitParamService initparam)
        {
            // Init must run before the window loads, because Window_Loaded binds grid_null to
            // mInitParam and the buttons use mBoltMap. BoltWidth is 10 divided by Encoder1_mmpp,
            // truncated, so 0.5 gives 20. Setting BoltInterval equal to the width leaves no gap.
            mBoltMap = boltmap;
            mInitParam = initparam;
            // 包含螺栓的长度
            mBoltCreateInfo.PosLength = mInitParam.PosLength;
            // 暂时固定为0
            mBoltCreateInfo.BoltNo1st = 0;
            // 螺栓宽度 10mm
            mBoltCreateInfo.BoltWidth = (int)(10 / mInitParam.Encoder1_mmpp);
            // 无间隔
            mBoltCreateInfo.BoltInterval = mBoltCreateInfo.BoltWidth;
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = mBoltCreateInfo;
            grid_null.DataContext = mInitParam;
           
        }

        /// <summary>
        /// This overload takes the length, width and first number only. Button 02 adds
        /// BoltInterval, and button 03 passes Custom instead.
        /// </summary>
        private void button_apply01_Click(object sender, RoutedEventArgs e)
        {

            BoltCreateInfo.CreateAutoMapReturn res = mBoltCreateInfo.CreateAutoMap(mBoltMap, mBoltCreateInfo.PosLength, mBoltCreateInfo.BoltWidth, mBoltCreateInfo.BoltNo1st);

            // The map is applied only on 正常. Otherwise the dialog stays open so the inputs can be
            // changed.
            if (res != BoltCreateInfo.CreateAutoMapReturn.正常)
            {
                MessageBox.Show("参数异常", "警告", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

          

            // 显示界面数据
            mBoltMap.Apply();
            this.Close();
        }

        private void button_apply02_Click(object sender, RoutedEventArgs e)
        {
            BoltCreateInfo.CreateAutoMapReturn res = mBoltCreateInfo.CreateAutoMap(mBoltMap, mBoltCreateInfo.PosLength, mBoltCreateInfo.BoltWidth, mBoltCreateInfo.BoltNo1st, mBoltCreateInfo.BoltInterval);

            if (res != BoltCreateInfo.CreateAutoMapReturn.正常)
            {
                MessageBox.Show("参数异常", "警告", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

           

            // 显示界面数据
           mBoltMap.Apply();
            this.Close();
        }

        private void button_apply03_Click(object sender, RoutedEventArgs e)
        {
            BoltCreateInfo.CreateAutoMapReturn res = mBoltCreateInfo.CreateAutoMap(mBoltMap, mBoltCreateInfo.PosLength, mBoltCreateInfo.BoltWidth,  mBoltCreateInfo.Custom);

            if (res != BoltCreateInfo.CreateAutoMapReturn.正常)
            {
                MessageBox.Show("参数异常", "警告", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }



            // 显示界面数据
            mBoltMap.Apply();
            this.Close();
        }
    }
}
