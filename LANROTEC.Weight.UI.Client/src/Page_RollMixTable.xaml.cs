/*
 * Shows one weighter's roll-mix records as a paged table, built like the mix table but on the
 * roll-mix buffer object. Init must be called after construction: it locates the weighter in the
 * weight-system client's Items, opens a buffer client on WEIGHTS_OBJ_ROLLMIX_ID for that position,
 * and wraps it in a BufferWindow whose size follows SysParam.WindowSize. It then connects that ID
 * to the server and adds ingredient columns. Leaving through the back button disposes both the
 * client and the window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LANROTEC.OBJComponents.Client;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;
using System.Windows.Navigation;
using LANROTEC.Weight.Common;
using LANROTEC.Weight.Client;
using LANROTEC.ControlLibrary;
using LANROTEC.Weight.OBJ_INTERFACE;




namespace LANROTEC.Weight.UI.Client
{
    /// <summary>
    /// Page_RollMixTable.xaml 的交互逻辑
    /// </summary>
    public partial class Page_RollMixTable : Page
    {
        WeightSystemClient mWeighterCsService;
        WeighterC mWeighter;
        BufferServiceClient<LanrotecData_Mix> mBufferServiceClient;
        BufferWindow<LanrotecData_Mix> mWindow;

        /// <summary>
        /// Only loads the XAML; the fields stay null until Init runs, so every button handler
        /// depends on Init having been called.
        /// </summary>
        public Page_RollMixTable()
        {
            InitializeComponent();

        }

        public void Init(WeighterC w)
        {
            mWeighter = w;
            mWeighterCsService = TDGage.Current.mWeighterCsService;
            SysParam sysParam = SysParam.Current;

            // The weighter's index selects the roll-mix object; for example, the first weighter
            // (index 0) uses WEIGHTS_OBJ_ROLLMIX_ID(0).
            int index = mWeighterCsService.Items.IndexOf(w);

            this.mBufferServiceClient = new BufferServiceClient<Common.LanrotecData_Mix>(OBJ_INTERFACE.OBJ_INTERFACE.WEIGHTS_OBJ_ROLLMIX_ID(index));
            this.mWindow = new BufferWindow<LanrotecData_Mix>(this.mBufferServiceClient, SysParam.Current.WindowSize);
            Misc.BindingOperations.SetBinding(SysParam.Current, "WindowSize", mWindow, "Size", Misc.BindingOperations.BindingMode.OneWay);
            // Connects only this buffer client's ID to the server's object system at ServerEP.
            FObjBase.FObjSys.Current.Connect_to_Another_OBJSys(sysParam.ServerEP, new uint[] { this.mBufferServiceClient.ID });

            InitDataGrid();
            grid_window.DataContext = this.mWindow;
        }

        /// <summary>
        /// Adds a kg column bound to Items[i].Disp and a % column bound to Items[i].PDisp for each
        /// ingredient, both formatted to one decimal. For example, 2 ingredients give 4 new columns
        /// appended after the existing ones: kg, %, kg, %.
        /// </summary>
        void InitDataGrid()
        {
            var grid = this.gridFlows;
            for (int i = 0; i < mWeighter.Ingredients.Count(); i++)
            {
                DataGridTextColumn col1 = new DataGridTextColumn();
                col1.Binding = new Binding("Items[" + i.ToString() + "].Disp") { StringFormat = "{0:F1}" };//进行小数点格式化
                // The header reads ∑, the ingredient number and #, then the unit; FindResource
                // throws if a style key cannot be found.
                col1.Header = new StackPanel// 自定义表头内容
                {
                    Orientation = Orientation.Horizontal,
                    Children = 
                    {
                        new TextBlock{Text="∑"+mWeighter.Ingredients[i].Number+"#",Style=this.FindResource("TextBlockStyle_FieldHeader") as Style },
                        new TextBlock{Text="kg",Margin=new Thickness(10,0,10,0),Style=this.FindResource("TextBlockStyle_FieldContent_mm") as Style}
                    }
                };
                this.gridFlows.Columns.Add(col1);

                DataGridTextColumn col1_p = new DataGridTextColumn();
                col1_p.Binding = new Binding("Items[" + i.ToString() + "].PDisp") { StringFormat = "{0:F1}" };//进行小数点格式化
                col1_p.Header = new StackPanel// 自定义表头内容
                {
                    Orientation = Orientation.Horizontal,
                    Children = 
                    {
                        new TextBlock{Text="∑"+mWeighter.Ingredients[i].Number+"#",Style=this.FindResource("TextBlockStyle_FieldHeader") as Style },
                        new TextBlock{Text="%",Margin=new Thickness(10,0,10,0),Style=this.FindResource("TextBlockStyle_FieldContent_mm") as Style}
                    }
                };
                this.gridFlows.Columns.Add(col1_p);


            }
        }



        void button_back_Click(object sender, RoutedEventArgs e)
        {
            // Leaves the page before disposing the buffer client and the window that Init created.
            NavigationService.GoBack();
            mBufferServiceClient.Dispose();
            mWindow.Dispose();
        }

        void button_clear_click(object sender, RoutedEventArgs e)
        {
            if (MyMessageBox.Show("确定是否清空全部历史数据?") == true)
            {
                mBufferServiceClient.Reset();
                Window_Tip.Show("成功", "清除完毕!", TimeSpan.FromSeconds(2));
            }
        }
        void button_prepage_Click(object sender, RoutedEventArgs e)
        {
            mWindow.MovePrePage();
        }

        void button_nextpage_Click(object sender, RoutedEventArgs e)
        {
            mWindow.MoveNextPage();
        }
        void button_newest_Click(object sender, RoutedEventArgs e)
        {
            mWindow.MoveNewest();
        }


    }
}
