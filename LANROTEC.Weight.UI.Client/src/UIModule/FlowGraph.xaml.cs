/*
 * Code-behind for the flow chart view, forwarding each button click to a FlowGraphModelView or
 * opening a related window or page. Init must run before any button handler that uses
 * flowGraphModelView, because that field stays null until Init creates it. Init also sets the data
 * contexts of the two grids.
 */
using System.Windows;
using System.Windows.Navigation;

namespace LANROTEC.Weight.UI.Client.UIModule
{
    /// <summary>
    /// FlowGraph.xaml 的交互逻辑
    /// </summary>
    public partial class FlowGraph
    {

        /// <summary>
        /// Created in Init. Every handler except button_info, button_abc and button_table
        /// dereferences it.
        /// </summary>
        private FlowGraphModelView flowGraphModelView;
        public FlowGraph()
        {
            InitializeComponent();
        }

        public void Init(int id)
        {
            // InitData must follow construction, because it creates the bufferWindow that the next
            // lines expose as a data context.
            flowGraphModelView = new FlowGraphModelView();
            flowGraphModelView.InitData();

            this.grid_modelview.DataContext=flowGraphModelView;
            this.grid_bufferwindow.DataContext = flowGraphModelView.bufferWindow;



        }

        private void button_info_Click(object sender,RoutedEventArgs e)
        {
            var getwindow = new Window_GraphSet();
            // Setting the owner to the hosting window keeps the settings dialog modal over this
            // view.
            getwindow.Owner =LANROTEC.ControlLibrary.COMMON.GetWindow(this);
            getwindow.ShowDialog();
        }

        private void button_newest_Click(object sender,RoutedEventArgs e)
        {
            flowGraphModelView.Newest();
        }

        private void button_pre_Click(object sender,RoutedEventArgs e)
        {
            flowGraphModelView.Pre();
        }

        private void button_next_Click(object sender,RoutedEventArgs e)
        {
            flowGraphModelView.Next();
        }

        private void button_abc_Click(object sender,RoutedEventArgs e)
        {
            // The button's Tag carries the chart series it controls. A button without a LineSeries
            // tag does nothing.
            var tag = ((System.Windows.Controls.Button)sender).Tag as LiveCharts.Wpf.LineSeries;
            if (tag == null) return;
            // When the series is hidden, it takes this control's own Visibility rather than a
            // fixed Visible.
            if (tag.Visibility == Visibility.Visible) tag.Visibility = Visibility.Hidden;
            else tag.Visibility = this.Visibility;
        }

        private void button_table_Click(object sender,RoutedEventArgs e)
        {
            // The navigation service comes from the application properties under the key
            // "NavigationService". If that entry is absent or of another type, the click is
            // ignored.
            var navigationService = Application.Current.Properties["NavigationService"] as NavigationService;
            if (navigationService != null)
            {
                var page_table = new Page_FlowTable();
                page_table.Init();
                navigationService.Navigate(page_table);
            }
        }

        private void button_select_Click(object sender,RoutedEventArgs e)
        {
            // The button's Tag is the FlowGraphModelView_Item to show alone.
            flowGraphModelView.SelectABC(((System.Windows.Controls.Button)sender).Tag as FlowGraphModelView_Item);
        }

        private void button_selectall_Click(object sender,RoutedEventArgs e)
        {
            flowGraphModelView.SelectAll();
        }
    }
}
