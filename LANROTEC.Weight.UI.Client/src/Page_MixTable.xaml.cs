/*
 * Shows one weighter's mix records as a paged table. Init must be called after construction: it
 * finds the weighter's position in the weight-system client's Items, opens a buffer client on the
 * mix object with that position's ID, and wraps it in a BufferWindow sized by SysParam.WindowSize.
 * It then connects that object ID to the server endpoint and adds columns for each ingredient. The
 * back button leaves the page and disposes both objects Init created.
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
    /// Page_MixTable.xaml 的交互逻辑
    /// </summary>
    public partial class Page_MixTable : Page
    {
        WeightSystemClient mWeighterCsService;
        WeighterC mWeighter;
        BufferServiceClient<LanrotecData_Mix> mBufferServiceClient;
        BufferWindow<LanrotecData_Mix> mWindow;

        /// <summary>
        /// Builds only the XAML; nothing is bound until Init supplies a weighter, so the button
        /// handlers would hit null fields before that.
        /// </summary>
        public Page_MixTable()
        {
            InitializeComponent();

        }

        public void Init(WeighterC w)
        {
            mWeighter = w;
            mWeighterCsService = TDGage.Current.mWeighterCsService;
            SysParam sysParam = SysParam.Current;

            // The weighter's position in Items picks which mix buffer object to open; for example,
            // the third weighter (index 2) gets WEIGHTS_OBJ_MIX_ID(2).
            int index = mWeighterCsService.Items.IndexOf(w);

            this.mBufferServiceClient = new BufferServiceClient<Common.LanrotecData_Mix>(OBJ_INTERFACE.OBJ_INTERFACE.WEIGHTS_OBJ_MIX_ID(index));
            this.mWindow = new BufferWindow<LanrotecData_Mix>(this.mBufferServiceClient, SysParam.Current.WindowSize);
            Misc.BindingOperations.SetBinding(SysParam.Current, "WindowSize", mWindow, "Size", Misc.BindingOperations.BindingMode.OneWay);

            // Connects this buffer client's ID, and only that one, to the server's object system
            // at ServerEP.
            FObjBase.FObjSys.Current.Connect_to_Another_OBJSys(sysParam.ServerEP, new uint[] { this.mBufferServiceClient.ID });

            InitDataGrid();
            grid_window.DataContext = this.mWindow;
        }

        /// <summary>
        /// Appends two columns per ingredient after any columns already in the grid: the
        /// accumulated weight in kg bound to Items[i].Disp and its percentage bound to
        /// Items[i].PDisp, both shown with one decimal. With 3 ingredients, 6 columns are added in
        /// the order kg, %, kg, %, kg, %.
        /// </summary>
        void InitDataGrid()
        {
            var grid = this.gridFlows;
            for (int i = 0; i < mWeighter.Ingredients.Count(); i++)
            {
                DataGridTextColumn col1 = new DataGridTextColumn();
                col1.Binding = new Binding("Items[" + i.ToString() + "].Disp") { StringFormat = "{0:F1}" };//进行小数点格式化
                // The header reads ∑, the ingredient number and #, then the unit; FindResource
                // throws if either style key is missing.
                col1.Header = new StackPanel// 自定义表头内容
                {
                    Orientation = Orientation.Horizontal,
                    Children = 
                    {
                        new TextBlock{Text="∑"+mWeighter.Ingredients[i].Number+"#",Style=this.FindResource("TextBlockStyle_FieldHeader") as Style },
                        new TextBlock{Text="kg",Margin=new Thickness(10,0,10,0),Style=this.FindResource("TextBlockStyle_FieldContent_mm") as Style}
                    }
                };
                grid.Columns.Add(col1);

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
                grid.Columns.Add(col1_p);


            }
        }



        void button_back_Click(object sender, RoutedEventArgs e)
        {
            // Navigates away first, then disposes the buffer client and the window created in
            // Init.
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
